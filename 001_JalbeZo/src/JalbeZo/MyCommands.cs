/// AutoCAD SDK Commands
///
/// This file includes the implementation of customer commands used for
/// create/interact with palette.
///
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

using FenteRix;

using System.Windows.Controls;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

#pragma warning disable CA1416

namespace JalbeZo
{
    public class MyCommands
    {
        // The CommandMethod attribute can be applied to any public  member
        // function of any public class.
        // The function should take no arguments and return nothing.
        // If the method is an intance member then the enclosing class is
        // intantiated for each document. If the member is a static member then
        // the enclosing class is NOT intantiated.
        //
        // NOTE: CommandMethod has overloads where you can provide helpid and
        // context menu.

        // Show the Palette
        private static CustomPaletteSet palette = null; // we have no reason to ever dispose of this

        /// <summary>
        /// One palette set is created on the first call and reused afterwards; later calls only
        /// make it visible again. MyPlugin also calls this after it registers the properties.
        /// </summary>
        [CommandMethod("SR_ShowPalette")]
        public static void ShowPalette()
        {
            if (palette == null)
                palette = new CustomPaletteSet();
            palette.Visible = true;
        }

        /// <summary>
        /// Instance method, so, as noted above, the class is instantiated for each document.
        /// </summary>
        [CommandMethod("SR_DeleteProxy")]
        public void SR_DeleteProxy()
        {
            ProxyClean.searchAndEraseProxy();
        }

        /// <summary>
        /// Writes the current user's load entry for this add-in; SR_Unregister_APExportApp removes
        /// it.
        /// </summary>
        [CommandMethod("SR_Register_APExportApp")]
        public static void SR_Register_APExportApp()
        {
            SRRegisterApp.RegisterApp();
        }
        [CommandMethod("SR_Unregister_APExportApp")]
        public static void SR_Unregister_APExportApp()
        {
            SRRegisterApp.UnregisterApp();
        }
    }
}
