/*
 * Registers with AutoCAD as an extension application; its load and unload hooks do nothing.
 */
using Autodesk.AutoCAD.Runtime;

namespace FenteRix
{
    public class MyPlugin : IExtensionApplication
    {
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }
    }
}
