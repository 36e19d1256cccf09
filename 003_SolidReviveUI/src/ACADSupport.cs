using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using MoldExportUI.ViewModel;
using SolvaRia.SharedCode;

namespace SolidReviveUI
{
    /// <summary>
    /// Runs AutoCAD's core console (the path saved for the CAD version in frmCadPaths) on a drawing
    /// with a script written to SolidRevivePath.SCRFilePath, and gives back what the console printed.
    /// </summary>
    public static class ACADSupport
    {
        /// <summary>
        /// Copies the source drawing to its target and converts the copy: SR_AutoPLANT for
        /// "Piping", SR_ProStructure for "Structural", both for "All" (the _NL commands when the
        /// node licence is valid), then QSAVE.
        /// </summary>
        public static string ProcessDwgFileViaConsole_ForConversion(FiletoConvert fileInfo, bool nodeLicence, string client)
        {
            File.Copy(fileInfo.SourceFile, fileInfo.TargetFile, true);
            var commands = new List<string>();
            if (fileInfo.DataType != "Structural")
                commands.Add(nodeLicence ? "SR_AutoPLANT_NL" : "SR_AutoPLANT");
            if (fileInfo.DataType != "Piping")
                commands.Add(nodeLicence ? "SR_ProStructure_NL" : "SR_ProStructure");
            commands.Add("QSAVE");
            return RunConsole(fileInfo.CadKey, fileInfo.TargetFile, "FenteRix.dll", commands.ToArray());
        }

        /// <summary>
        /// Runs SRCostCalculatorBatch on the drawing (not saved) and reads the .cost file it wrote;
        /// null when there is none.
        /// </summary>
        public static CostManager ProcessDwgFileViaConsole_ForCost(string dwg, string cadKey, out string text)
        {
            var costFile = Path.Combine(SolidRevivePath.CostFolder, Path.GetFileNameWithoutExtension(dwg) + ".cost");
            text = RunConsole(cadKey, dwg, "FenteRix.dll", "SRCostCalculatorBatch");
            return File.Exists(costFile) ? new CostManager(dwg, costFile) : null;
        }

        public static string RunConsole_ToRegisterSRPallete(string cadKey)
        {
            return RunConsole(cadKey, SolidRevivePath.TempDWGPath, "JalbeZo.dll", "SR_Register_APExportApp");
        }

        public static string RunConsole_ToUnRegisterSRPallete(string cadKey)
        {
            return RunConsole(cadKey, SolidRevivePath.TempDWGPath, "JalbeZo.dll", "SR_Unregister_APExportApp");
        }

        /// <summary>
        /// Writes the script (NETLOAD of the plug-in, then the commands) and runs
        /// "&lt;console&gt; /i &lt;drawing&gt; /s &lt;script&gt;"; off Windows the console is started through mono.
        /// </summary>
        private static string RunConsole(string cadKey, string drawing, string plugin, params string[] commands)
        {
            var console = CADSettingsManager.GetCADPath(cadKey);
            Directory.CreateDirectory(Path.Combine(SolidRevivePath.Local, "Scripts"));
            File.WriteAllLines(SolidRevivePath.SCRFilePath, new[] { "SECURELOAD 0", "NETLOAD \"" + CADSettingsManager.GetCADPluginPath(plugin, cadKey) + "\"" });
            File.AppendAllLines(SolidRevivePath.SCRFilePath, commands);
            var arguments = $"/i \"{drawing}\" /s \"{SolidRevivePath.SCRFilePath}\"";
            var mono = Environment.OSVersion.Platform == PlatformID.Unix;
            var start = new ProcessStartInfo(mono ? "mono" : console, mono ? $"\"{console}\" {arguments}" : arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
