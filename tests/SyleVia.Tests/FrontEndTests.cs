/*
 * Drives the desktop front end's jobs (CAD settings, palette registration, conversion, cost
 * estimate and licence lookup) by calling its logic classes directly in this process. The CAD path
 * key ACAD2024 is saved once in the static constructor and points at the accoreconsole executable
 * built for the tests, so every conversion and estimate runs that console. Folder builds a fresh
 * source tree and its _Upgrade target for each call, and WithKey swaps the unit key file around a
 * job and then restores KEY1. Usage is the process-wide service from InProcess, so units given and
 * consumed here are shared with other test classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MoldExportUI.ViewModel;
using Newtonsoft.Json.Linq;
using SolidReviveUI;
using SolvaRia.SharedCode;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// The desktop front end's jobs through its logic classes, in this process's %APPDATA%
    /// (InProcess.AppData): the CAD path ACAD2024 is the console stand-in, and the plug-ins are
    /// found beside SolvaRia.SharedCode.dll, where the front end's build puts them (this test takes them
    /// through its reference to the front end).
    /// </summary>
    public class FrontEndTests
    {
        /// <summary>
        /// Every FiletoConvert and the saved settings use this key, so the jobs look up the same
        /// console path.
        /// </summary>
        const string CadKey = "ACAD2024";
        /// <summary>
        /// The plug-in reads the unit key from this file, which InProcess.Usage first writes with
        /// KEY1.
        /// </summary>
        static readonly string KeyFile = Path.Combine(InProcess.AppData, "SolidRevive", "Settings", "LicenseKeyFile.txt");
        /// <summary>
        /// Reading Value creates the service and sets SR_USAGE_URL before any client in this class
        /// reads it.
        /// </summary>
        static readonly UsageService Usage = InProcess.Usage.Value;

        static FrontEndTests()
        {
            // This runs before any test, so both conversion and estimate find the console under
            // CadKey.
            CADSettingsManager.SaveCADPath(CadKey, ConsoleHost.Output("stubs/accoreconsole", "accoreconsole.exe"));
        }

        /// <summary>A folder Plant (two drawings and Sub with one), its drawings as ProcessFilesInFolderRecursively lists them.</summary>
        static List<FiletoConvert> Folder(string dataType)
        {
            // A random jobs_ folder gives each call new, unconverted drawings, so one test's
            // conversion never feeds another.
            string source = Path.Combine(InProcess.AppData, "jobs_" + Path.GetRandomFileName(), "Plant");
            Directory.CreateDirectory(Path.Combine(source, "Sub"));
            foreach (string name in new[] { "A.dwg", "B.dwg", "Sub/C.dwg" })
                File.WriteAllText(Path.Combine(source, name), CostCommandTests.Plant);
            // FolderAdd_Click: the target is a sibling named <folder>_Upgrade
            string target = Path.Combine(Path.GetDirectoryName(source), Path.GetFileName(source) + "_Upgrade");
            // The nested function walks the tree depth first and mirrors each subfolder under the
            // target, so Plant/Sub/C.dwg maps to Plant_Upgrade/Sub/C.dwg.
            var files = new List<FiletoConvert>();
            void List(string src, string trg)
            {
                // The target folder is created before any file is listed, so conversion can copy
                // into it.
                Directory.CreateDirectory(trg);
                // Directory.GetFiles has no set order, so the tests sort names before comparing.
                foreach (string dwg in Directory.GetFiles(src, "*.dwg"))
                    files.Add(new FiletoConvert(dwg, Path.Combine(trg, Path.GetFileName(dwg)), CadKey, dataType));
                foreach (string sub in Directory.GetDirectories(src))
                    List(sub, Path.Combine(trg, Path.GetFileName(sub)));
            }
            List(source, target);
            return files;
        }

        /// <summary>Runs the job with the unit key the plug-in reads, then gives the process's key back.</summary>
        static T WithKey<T>(string key, Func<T> job)
        {
            // The key is written before the job runs because the plug-in reads the file at
            // conversion time.
            File.WriteAllText(KeyFile, key);
            try
            {
                return job();
            }
            finally
            {
                // KEY1 is restored even if the job throws, so later tests in the process see the
                // key InProcess set up.
                File.WriteAllText(KeyFile, "KEY1");
            }
        }

        /// <summary>
        /// Group names come from the drawing JSON and are sorted, so comparisons do not depend on
        /// the file's order.
        /// </summary>
        static string[] Groups(string drawing) => JObject.Parse(File.ReadAllText(drawing))["groups"].Select(g => (string)g["name"]).OrderBy(n => n).ToArray();

        [Fact]
        public void CadSettings_OkSavesTheChoices_RAndURegisterAndUnregisterThePalette()
        {
            // A snapshot of the current settings, restored in finally so the other tests keep
            // their CAD path and options.
            CADSettings saved = CADSettingsManager.LoadSettings();
            string home = Environment.GetEnvironmentVariable("HOME");
            // The registry file under the AppData folder, which exists only while HOME points
            // there and the palette is registered.
            string entry = Path.Combine(InProcess.AppData, ".mono/registry/CurrentUser/software/autodesk/autocad/r24.3/acad-7101:409/applications/sr_apexportapp/values.xml");
            try
            {
                // frmCadPaths.SaveSettings on OK with its choices
                var settings = CADSettingsManager.LoadSettings();
                // These values mirror the form's choices; each one is read back from
                // SR_Settings.json below.
                settings.AutoPLANTLevel = "Level2";
                settings.ProStructureLevel = "Level2";
                settings.LayerOption = "Postfix";
                settings.LayerPrePost = "_SR";
                settings.DeleteOld = false;
                settings.IncludeSubFolder = true;
                CADSettingsManager.SaveSettings(settings);
                var json = JObject.Parse(File.ReadAllText(Path.Combine(InProcess.AppData, "SolidRevive", "System", "SR_Settings.json")));
                // The CAD path saved by the static constructor is still present under CadKey, so
                // saving the options keeps it.
                Assert.Equal(new object[] { "Level2", "Level2", "Postfix", "_SR", false, true, ConsoleHost.Output("stubs/accoreconsole", "accoreconsole.exe") },
                    new object[] { (string)json["AutoPLANTLevel"], (string)json["ProStructureLevel"], (string)json["LayerOption"], (string)json["LayerPrePost"], (bool)json["DeleteOld"], (bool)json["IncludeSubFolder"], (string)json[CadKey] });
                // The in-memory Settings reflect the save without a reload.
                Assert.True(CADSettingsManager.Settings.IncludeSubFolder);

                // The console keeps the registry under its home folder
                Environment.SetEnvironmentVariable("HOME", InProcess.AppData);
                // Values are read between registering and unregistering, while the entry still
                // exists.
                string output = ACADSupport.RunConsole_ToRegisterSRPallete(CadKey);
                string values = File.ReadAllText(entry);
                ACADSupport.RunConsole_ToUnRegisterSRPallete(CadKey);

                Assert.Contains("Command: SR_Register_APExportApp", output);
                // The registered application path is JalbeZo.dll beside the test binaries.
                Assert.Contains("type=\"string\">" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JalbeZo.dll") + "</value>", values);
                Assert.False(File.Exists(entry));
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
                CADSettingsManager.SaveSettings(saved);
            }
        }

        [Fact]
        public void Convert_CopiesEachDrawingToItsTargetAndConvertsItThere_UnpaidCopiesStayUnconverted()
        {
            // The paid run gets 100 units under its own key, so its consumption can be measured
            // apart from KEY1.
            var paid = Folder("Piping");
            Usage.GiveUnits("FRONTEND", 100);
            WithKey("FRONTEND", () => paid.Select(f => ACADSupport.ProcessDwgFileViaConsole_ForConversion(f, false, Environment.MachineName)).ToList());
            var unpaid = Folder("Piping");
            // The unpaid key has no units, and its console outputs are kept to show that the
            // command still ran.
            var outputs = WithKey("UNPAID", () => unpaid.Select(f => ACADSupport.ProcessDwgFileViaConsole_ForConversion(f, false, Environment.MachineName)).ToList());

            foreach (var file in paid)
            {
                // Conversion works on the target copy: the source keeps its AT_ group names and
                // the target's groups are renamed SR_.
                Assert.Equal(new[] { "AT_E1", "AT_P1", "AT_P2" }, Groups(file.SourceFile));
                Assert.Equal(new[] { "SR_E1", "SR_P1", "SR_P2" }, Groups(file.TargetFile));
            }
            // Adding 14 skips "Plant_Upgrade/", so the names show that the subfolder layout is
            // mirrored under the target.
            Assert.Equal(new[] { "A.dwg", "B.dwg", "Sub/C.dwg" }, paid.Select(f => f.TargetFile.Substring(f.TargetFile.IndexOf("Plant_Upgrade/") + 14)).OrderBy(n => n));
            Assert.True(Usage.Consumed("FRONTEND") > 0);
            foreach (var file in unpaid)
                Assert.Equal(new[] { "AT_E1", "AT_P1", "AT_P2" }, Groups(file.TargetFile));
            Assert.All(outputs, o => Assert.Contains("Command: SR_AutoPLANT", o));
            // The refusal goes to the log file, not to the console output checked above.
            Assert.Contains("Not enough units available to run the AP conversion job",
                File.ReadAllText(Path.Combine(InProcess.AppData, "SolidRevive", "Log", "C log.txt")));
        }

        [Fact]
        public void Convert_RunsTheDataTypesCommands()
        {
            // Only the lines that echo SR_ commands and QSAVE are kept, and Substring(9) removes
            // "Command: ", so the result lists the commands run in order.
            string Commands(string dataType, bool nodeLicence) => string.Join(" ", ACADSupport.ProcessDwgFileViaConsole_ForConversion(Folder(dataType)[0], nodeLicence, Environment.MachineName)
                .Split('\n').Where(l => l.StartsWith("Command: SR_") || l.StartsWith("Command: QSAVE")).Select(l => l.Substring(9).Trim()));

            // The unpaid key is enough here, since the commands are echoed even when the
            // conversion is refused for lack of units.
            WithKey("UNPAID", () =>
            {
                // "All" runs both conversions, "Structural" and "Piping" run one each, and the
                // node licence switches to the _NL commands; QSAVE always comes last.
                Assert.Equal("SR_AutoPLANT SR_ProStructure QSAVE", Commands("All", false));
                Assert.Equal("SR_ProStructure QSAVE", Commands("Structural", false));
                Assert.Equal("SR_AutoPLANT QSAVE", Commands("Piping", false));
                Assert.Equal("SR_AutoPLANT_NL SR_ProStructure_NL QSAVE", Commands("All", true));
                return 0;
            });
        }

        [Fact]
        public void Estimate_WritesOneRowPerDrawingAndTheTotal()
        {
            // The cost folder is emptied first so that only this run's drawings reach the CSV.
            WindowsSupport.DeleteAllFiles(SolidRevivePath.CostFolder);
            var aggregator = new CostManagerAggregator();
            foreach (var file in Folder("All"))
                aggregator.Add(ACADSupport.ProcessDwgFileViaConsole_ForCost(file.SourceFile, file.CadKey, out string text));
            string csv = aggregator.SaveResultinCSV();

            string[] lines = File.ReadAllLines(csv);
            Assert.Equal(Path.Combine(InProcess.AppData, "SyleVia", "Estimate"), Path.GetDirectoryName(csv));
            // Five lines: the header, one row per drawing (A, B, Sub/C) and the total row.
            Assert.Equal(5, lines.Length);
            Assert.All(lines, l => Assert.Equal(14, l.Split(',').Length));
            Assert.Equal("Drawing,Folder,Piping,Piping Cost,Equipment,Equipment Cost,Nozzle,Nozzle Cost,NoGroup,NoGroup Cost,Structural,Structural Cost,Failed,Total Cost", lines[0]);
            Assert.Equal(new[] { "A.dwg", "B.dwg", "C.dwg" }, lines.Skip(1).Take(3).Select(l => l.Split(',')[0]).OrderBy(n => n));
            // Each Plant row ends with pairs of count and cost per category, then failed 1 and
            // total 15, that is 5 + 4 + 0 + 2 + 4.
            Assert.All(lines.Skip(1).Take(3), l => Assert.EndsWith(",2,5,1,4,0,0,1,2,2,4,1,15", l));
            // The total row holds the sum over the three drawings, 3 × 15 = 45.
            Assert.Equal(",,,,,,,,,,,,Total Count:, 45", lines[4]);
        }

        [Fact]
        public void CostRows_HaveTheHeadersFieldCount()
        {
            string costFile = Path.Combine(InProcess.AppData, "rule.cost");
            File.WriteAllText(costFile, "CompType: Piping, Converted: 3, Failed: 1, Cost: 7.5\nCompType: Structural, Converted: 1, Failed: 0, Cost: 2\n");
            // The drawing path contains a comma on purpose, so the row's Folder field shows how
            // commas are handled.
            var cost = new CostManager("/jobs/a,b/Unit 1.dwg", costFile);

            Assert.Equal(14, CostManager.GetFormmatedHeader(",").TrimEnd('\n').Split(',').Length);
            // The comma in the folder becomes a space, which keeps the row at 14 fields.
            // Categories missing from the .cost file read 0, Failed is 1 + 0 and the total is 7.5
            // + 2 = 9.5.
            Assert.Equal("Unit 1.dwg,/jobs/a b,3,7.5,0,0,0,0,0,0,1,2,1,9.5", cost.GetFormmatedData(","));
            Assert.Equal(9.5, cost.GetTotalCost());
        }

        [Fact]
        public async Task Licensing_ShowsTheSavedKeysInformation_AnUnknownKeyFails()
        {
            // LICENCE1 gets 30 units that nothing consumes, so the key reports 30 available and 0
            // used.
            Usage.GiveUnits("LICENCE1", 30);
            try
            {
                // SRLicensing.ButtonSave_Click stores the key, then asks for its information
                SR_UsageReader.UnitKey = "LICENCE1";
                var info = await SR_UsageReader.GetUnitKeyInformationAsync();
                Assert.Equal(new object[] { "LICENCE1", "Paid", 30, 0 }, new object[] { info.UserName, info.LicenseType, info.UnitAvailable, info.UnitConsumed });

                SR_UsageReader.UnitKey = "NOSUCHKEY";
                // SRLicensing shows "Error: " and the message in the client-name line
                var error = await Assert.ThrowsAnyAsync<Exception>(SR_UsageReader.GetUnitKeyInformationAsync);
                Assert.Equal("HttpRequestException", error.GetType().Name);
                Assert.Contains("404", error.Message);
            }
            finally
            {
                // The reader goes back to KEY1, the key the other tests expect.
                SR_UsageReader.UnitKey = "KEY1";
            }
        }
    }
}
