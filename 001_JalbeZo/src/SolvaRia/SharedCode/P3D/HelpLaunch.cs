/*
 * Opens the product's PDF manual with the default viewer, taking it from a Help folder one level
 * above the assembly's own folder. Does nothing if the file is missing.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SolvaRia.SharedCode.P3D
{
    public class HelpLaunch
    {
        public static void DisplayTopic(string topic = "")
        {
            string assemblyPath = Assembly.GetExecutingAssembly().Location;
            // Two GetParent steps: first the assembly's folder, then its parent, so
            // <root>\bin\x.dll gives <root>\Help.
            string helpFolder = Path.Combine(Directory.GetParent(Directory.GetParent(assemblyPath).FullName).FullName, "Help");

            string helpPath = Path.Combine(helpFolder, "SolidRevive.pdf");

            if (File.Exists(helpPath))
            {   
                Process.Start(new ProcessStartInfo(helpPath) { UseShellExecute = true });
            }
        }
    }
}
