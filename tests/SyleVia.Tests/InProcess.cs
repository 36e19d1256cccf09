using System;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Xunit;

// In-process tests share the host's active document and %APPDATA%, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyleVia.Tests
{
    /// <summary>
    /// Runs the plug-ins' logic in this process as the console host runs it: one %APPDATA% for the
    /// process (the shared code keeps its paths once read) holding the plug-in's settings files, and
    /// a drawing opened as the active document.
    /// </summary>
    public static class InProcess
    {
        public static readonly string AppData = Path.Combine(Path.GetTempPath(), "sr_" + Path.GetRandomFileName());

        static InProcess()
        {
            string settings = Path.Combine(AppData, "SolidRevive", "Settings");
            Directory.CreateDirectory(settings);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(ConsoleHost.Output("001_JalbeZo", "Settings/x"))))
                File.Copy(file, Path.Combine(settings, Path.GetFileName(file)));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
        }

        /// <summary>Writes the drawing file and makes it the active document.</summary>
        public static Document Open(string name, string json)
        {
            string drawing = Path.Combine(AppData, name);
            File.WriteAllText(drawing, json);
            return CommandLine.OpenDocument(drawing);
        }

        /// <summary>
        /// One usage stand-in for the process: the client reads SR_USAGE_URL once, so it is set
        /// before the client is first used; the unit key is KEY1. Tests give units as they need.
        /// </summary>
        public static readonly Lazy<UsageService> Usage = new Lazy<UsageService>(() =>
        {
            var usage = new UsageService();
            Environment.SetEnvironmentVariable("SR_USAGE_URL", usage.BaseUrl);
            File.WriteAllText(Path.Combine(AppData, "SolidRevive", "Settings", "LicenseKeyFile.txt"), "KEY1");
            return usage;
        });

        /// <summary>
        /// PaletteDrawing.json (lines L-100: pipe, elbow, flange, gasket, valve; L-200: pipe, tee,
        /// reducer, buttweld; equipment AT_E1 with nozzle AT_N1) converted by SR_AutoPLANT at Level2.
        /// </summary>
        public static readonly Lazy<string> ConvertedPalette = new Lazy<string>(() =>
        {
            var host = new ConsoleHost();
            using (var usage = new UsageService())
            {
                host.UsageUrl = usage.BaseUrl;
                host.AppFile("Settings/LicenseKeyFile.txt", "KEY1");
                host.AppFile("System/SR_Settings.json", "{\"AutoPLANTLevel\":\"Level2\",\"DeleteOld\":true}");
                usage.GiveUnits("KEY1", 100);
                string drawing = host.Drawing("palette.json", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PaletteDrawing.json")));
                host.Run(drawing, "SR_AutoPLANT", "QSAVE");
                return File.ReadAllText(drawing);
            }
        });
    }
}
