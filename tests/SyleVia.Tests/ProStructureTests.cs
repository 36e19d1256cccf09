/*
 * Checks SR_ProStructure on a steel drawing. The command is run through a ConsoleHost backed by a
 * local UsageService, and each run's saved drawing, debited units, usage records and log text are
 * captured in a Run. An underpaid run, a run whose log cannot be found and the _NL variant must
 * all leave the drawing untouched and uncharged. A paid run must replace each listed KS_ entity
 * with a group holding a solid and a PVDummy block, and debit 12 units once. That paid run is made
 * lazily and shared by several tests. Separate tests read a log file directly, parse a plate's
 * catalog lines, and check each solid's placing matrix.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FenteRix;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// ProStructureDrawing.json: one each of KS_SHAPE (1A1), KS_BOLT (1A2), KS_PLATE (1A3, on a
    /// tilted coordinate system printed to four places), KS_ARCSHAPE (1A4), KS_BENDSHAPE (1A5,
    /// tilted; both with a whole-number insert offset), a KS_PLATE whose listing is missing (1A6)
    /// and a line (1A7). The cost rule counts 12.
    /// </summary>
    public class ProStructureTests
    {
        /// <summary>
        /// Read once; each conversion writes its own copy, so this text stays the untouched source
        /// for comparison.
        /// </summary>
        static readonly string Source = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProStructureDrawing.json"));
        /// <summary>
        /// The 12-unit conversion runs only on first use of Value, and every test reading it sees
        /// that same result.
        /// </summary>
        static readonly Lazy<Run> Paid = new Lazy<Run>(() => Convert(12, "SR_ProStructure"));

        /// <summary>
        /// Debited is what the service consumed from KEY1, Usage its recorded requests, and Log
        /// every file in the SolidRevive log folder, concatenated.
        /// </summary>
        class Run { public JObject Dwg; public int Debited; public JObject[] Usage; public string Log; }

        /// <summary>Runs the lines on the drawing with units given, then QSAVE.</summary>
        static Run Convert(int units, params string[] lines)
        {
            var host = new ConsoleHost();
            using (var usage = new UsageService())
            {
                host.UsageUrl = usage.BaseUrl;
                host.AppFile("Settings/LicenseKeyFile.txt", "KEY1");
                host.AppFile("Scripts/TimeKey.txt", "0123456789");
                usage.GiveUnits("KEY1", units);
                string drawing = host.Drawing("steel.json", Source);
                // "<dir>" in a command becomes the host folder, so paths point inside it; QSAVE
                // always comes last.
                host.Run(drawing, lines.Select(l => l.Replace("<dir>", host.Folder)).Concat(new[] { "QSAVE" }).ToArray());
                // The newest JSON in the folder is taken as the saved drawing, because SAVEAS may
                // have renamed it from steel.json.
                string saved = Directory.GetFiles(host.Folder, "*.json").OrderBy(File.GetLastWriteTimeUtc).Last();
                string log = string.Concat(Directory.GetFiles(Path.Combine(host.AppData, "SolidRevive", "Log")).Select(File.ReadAllText));
                return new Run { Dwg = JObject.Parse(File.ReadAllText(saved)), Debited = usage.Consumed("KEY1"), Usage = usage.Log.ToArray(), Log = log };
            }
        }

        /// <summary>
        /// Parses a comma-separated list with invariant culture, so "0.8529" reads the same under
        /// any current culture.
        /// </summary>
        static double[] Nums(string s) => s.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
        /// <summary>
        /// Class-prefix match: "KS_" takes every KS class, while "AcDb3dSolid" takes only solids.
        /// </summary>
        static JToken[] Of(JObject dwg, string cls) => dwg["entities"].Where(e => ((string)e["class"]).StartsWith(cls)).ToArray();

        /// <summary>
        /// A refused run keeps all six KS_ entities in handle order plus the line, adds no groups,
        /// debits nothing and sends no usage record.
        /// </summary>
        static void Unchanged(Run run)
        {
            Assert.Equal(new[] { "1A1", "1A2", "1A3", "1A4", "1A5", "1A6" }, Of(run.Dwg, "KS_").Select(e => (string)e["handle"]));
            Assert.Equal(7, run.Dwg["entities"].Count());
            Assert.Empty(run.Dwg["groups"] ?? new JArray());
            Assert.Equal(0, run.Debited);
            Assert.Empty(run.Usage);
        }

        [Fact]
        public void SR_ProStructure_GroupsEachListedEntityAndCharges_RefusedUnpaidOrWithoutLog()
        {
            // 11 units is one short of the 12 the cost rule counts, so the command must refuse.
            var unpaid = Convert(11, "SR_ProStructure");
            Unchanged(unpaid);
            // The log path is pointed at the host folder and the drawing is saved under a new name
            // before the command runs; the run must then fail to find its log and change nothing.
            var noLog = Convert(12, "LOGFILEPATH \"<dir>\"", "LOGFILEMODE 1", "SAVEAS \"<dir>/renamed.json\"", "SR_ProStructure");
            Unchanged(noLog);
            Assert.Contains("Log file not found", noLog.Log);

            JObject dwg = Paid.Value.Dwg;
            // 1A6 has no listing, so it stays as it was and is not grouped.
            Assert.Equal(new[] { "1A6" }, Of(dwg, "KS_").Select(e => (string)e["handle"]));
            Assert.Single(Of(dwg, "AcDbLine"));
            var groups = dwg["groups"].ToArray();
            // Group names are SR_, eight upper-case letters or digits, an underscore and the
            // source handle, and they appear in source order.
            Assert.Equal(new[] { "1A1", "1A2", "1A3", "1A4", "1A5" }, groups.Select(g => Regex.Match((string)g["name"], "^SR_[A-Z0-9]{8}_(.+)$").Groups[1].Value));
            foreach (JToken g in groups)
            {
                var members = g["members"].Select(h => dwg["entities"].Single(e => (string)e["handle"] == (string)h)).ToArray();
                // Taking the third underscore-separated part yields the handle, since neither the
                // eight-character part nor the handles contain an underscore.
                string source = ((string)g["name"]).Split('_')[2];
                // The solid's layer is the source entity's layer with an SR_ prefix.
                Assert.Equal("SR_" + JObject.Parse(Source)["entities"].Single(e => (string)e["handle"] == source)["layer"], (string)members.Single(m => (string)m["class"] == "AcDb3dSolid")["layer"]);
                JToken dummy = members.Single(m => (string)m["block"] == "PVDummy");
                // The PVDummy carries PSProps as the second element of its first xdata entry, and
                // each of its attributes sits at the block's own position.
                Assert.Equal("PSProps", (string)dummy["xdata"][0][1]);
                Assert.All(dummy["attributes"], a => Assert.Equal(dummy["position"].ToString(), a["position"].ToString()));
            }
            Assert.Equal(5 + 5 + 2, dwg["entities"].Count()); // a solid and a PVDummy each, 1A6, the line
            string profiles = string.Join(";", Of(dwg, "AcDb3dSolid").Select(s => s["ops"].ToString()));
            Assert.Contains("LWPOLYLINE((-37.5,-200,0),(37.5,-200,0),(37.5,0,0),(-37.5,0,0),closed)", profiles); // 1A4 moved by InsertY -100
            Assert.Contains("LWPOLYLINE((-37.5,-100,0),(62.5,-100,0),(62.5,0,0),(-37.5,0,0),closed)", profiles); // 1A5 moved by 12.5, -50
            // The paid run debits exactly 12 units, through one usage record with that count and
            // the SolidConvert operation.
            Assert.Equal(12, Paid.Value.Debited);
            Assert.Equal(12, (int)Paid.Value.Usage.Single()["NoOfUnits"]);
            Assert.Equal("SolidConvert", (string)Paid.Value.Usage.Single()["OpName"]);
        }

        /// <summary>The listing is dot-decimal: run under a comma-decimal culture, every solid is made as under the invariant one.</summary>
        [Fact]
        public void SR_ProStructure_ReadsTheListingAlikeUnderACommaDecimalCulture()
        {
            // The ops of the shared invariant-culture run are the reference, compared in order.
            string[] expected = Of(Paid.Value.Dwg, "AcDb3dSolid").Select(s => s["ops"].ToString()).ToArray();
            string old = Environment.GetEnvironmentVariable("LC_ALL");
            // The previous value is kept and restored in finally; restoring null removes the
            // variable again.
            Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
            try
            {
                Assert.Equal(expected, Of(Convert(12, "SR_ProStructure").Dwg, "AcDb3dSolid").Select(s => s["ops"].ToString()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("LC_ALL", old);
            }
        }

        [Fact]
        public void SR_ProStructure_NL_IsRefusedByTheLicence()
        {
            // Even with 100 units, well above the cost, the _NL command must leave everything
            // unchanged.
            var run = Convert(100, "SR_ProStructure_NL");
            Unchanged(run);
        }

        [Fact]
        public void LogIsReadByHandleBetweenItsStartAndEndLines()
        {
            string log = Path.GetTempFileName();
            // The lowercase 2a must come back as key 2A, and "noise" between blocks is ignored. 2B
            // appears twice, and the later block wins, giving "new". 2C is opened but never
            // closed, so it yields no key.
            File.WriteAllText(log, "Command: SR_ProStructure\nEntity Start 2a\nKS_BOLT  Layer: \"0\"\nBoltlen=60\nEntity End 2a\nnoise\nEntity Start 2B\nold\nEntity End 2B\n" +
                "Entity Start 2C\nEntity Start 2B\nnew\nEntity End 2B\n");
            var data = LoadKSData.ReadFileAndExtractData(log);

            Assert.Equal(new[] { "2A", "2B" }, data.Keys.OrderBy(k => k));
            // Carriage returns are stripped so the comparison holds under either line-ending
            // style.
            Assert.Equal("KS_BOLT  Layer: \"0\"\nBoltlen=60\n", data["2A"].CompData.Replace("\r", ""));
            Assert.Equal("new\n", data["2B"].CompData.Replace("\r", ""));
        }

        [Fact]
        public void PlateCatalogPropertiesAreItsLabelledLines()
        {
            // Entity 2 is the plate 1A3. A "GroupFamilyclass" line is appended to check that it
            // does not override Familyclass.
            string plate = string.Join("\n", JObject.Parse(Source)["entities"][2]["list"]) + "\nGroupFamilyclass =Walls";
            var props = new KS_CatalogProps(plate);

            Assert.Equal("200x12.5x400", props.PartName);
            var list = props.ToCompPropsCollection().GetCompPropsByAppName("PSProps");
            // Exactly these four PSProps come out, in this order, and Familyclass stays Plates.
            Assert.Equal(new[] { "PartName=200x12.5x400", "PositionNumber=P7", "Familyclass=Plates", "Displayclass=Plates" }, list.Select(p => p.Name + "=" + p.Value));
        }

        /// <summary>The solid's placing transform (its last) maps X and Y onto the listed axes and the origin onto the listed point.</summary>
        [Theory]
        [InlineData("1A1", "0,1,0", "0,0,1", "164,4000,5798.5")]
        [InlineData("1A2", "0,-1,0", "0,0,1", "2013.95,427.3,2785")]
        [InlineData("1A3", "0.8529,0.4924,0.1736", "-0.5,0.866,0", "1000,2000,500")]
        [InlineData("1A4", "1,0,0", "0,1,0", "2000,0,3000")]
        [InlineData("1A5", "0.866,0,0.5", "-0.0868,0.9848,0.1504", "5000,0,0")]
        public void EachClassIsPlacedByItsCoordinateSystem(string handle, string x, string y, string origin)
        {
            JObject dwg = Paid.Value.Dwg;
            var ids = dwg["groups"].Single(g => ((string)g["name"]).EndsWith("_" + handle))["members"].Select(h => (string)h);
            JToken solid = Of(dwg, "AcDb3dSolid").Single(e => ids.Contains((string)e["handle"]));
            string ops = string.Join(";", solid["ops"]);
            // The last TransformBy is the placing one, and adding 13 skips "TransformBy([". The
            // bracket holds a row-major matrix whose column 0 is the X axis, column 1 the Y axis
            // and column 3 the origin.
            double[] m = Nums(ops.Substring(ops.LastIndexOf("TransformBy([") + 13).Split(']')[0]), vx = Nums(x), vy = Nums(y), o = Nums(origin);
            for (int i = 0; i < 3; i++)
            {
                // The listed axes are normalised first, since they are printed to four places (the
                // 1A3 X axis is only about unit length), and are compared to 3 places. The origin
                // must match to 6 places.
                Assert.Equal(vx[i] / Math.Sqrt(vx.Sum(c => c * c)), m[4 * i], 3);
                Assert.Equal(vy[i] / Math.Sqrt(vy.Sum(c => c * c)), m[4 * i + 1], 3);
                Assert.Equal(o[i], m[4 * i + 3], 6);
            }
        }
    }
}
