using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// AutoPlantDrawing.json: piping groups AT_P1..AT_P5 (pipe, elbow, reducer, flange, valve of a
    /// box and a cylinder), equipment AT_E1 (dome, cylinder), nozzle AT_N1, AT_X1 holding only a
    /// line, and a loose sphere and cylinder on layer MISC. The conversion costs 19 units.
    /// </summary>
    public class AutoPlantTests
    {
        static readonly string Source = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoPlantDrawing.json"));

        static JObject Convert(string command, bool deleteOld, int units, out UsageService usage)
        {
            var host = new ConsoleHost();
            usage = new UsageService();
            host.UsageUrl = usage.BaseUrl;
            host.AppFile("Settings/LicenseKeyFile.txt", "KEY1");
            host.AppFile("System/SR_Settings.json", "{\"AutoPLANTLevel\":\"Level2\",\"DeleteOld\":" + (deleteOld ? "true" : "false") + "}");
            host.AppFile("Scripts/TimeKey.txt", "0123456789");
            if (units > 0)
                usage.GiveUnits("KEY1", units);
            string drawing = host.Drawing("plant.json", Source);
            host.Run(drawing, command, "QSAVE");
            return JObject.Parse(File.ReadAllText(drawing));
        }

        static string[] Groups(JObject dwg) => dwg["groups"].Select(g => (string)g["name"]).OrderBy(n => n).ToArray();
        static JToken[] OnLayer(JObject dwg, string cls, string layer) => dwg["entities"].Where(e => (string)e["class"] == cls && (string)e["layer"] == layer).ToArray();
        static int Count(JObject dwg, string cls) => dwg["entities"].Count(e => (string)e["class"] == cls);

        [Fact]
        public void SR_AutoPLANT_WithUnitsConvertsGroupsAndLooseEntitiesAndCharges()
        {
            JObject dwg = Convert("SR_AutoPLANT", true, 100, out UsageService usage);
            using (usage)
            {
                Assert.Equal(new[] { "AT_X1", "SR_E1", "SR_N1", "SR_P1", "SR_P2", "SR_P3", "SR_P4", "SR_P5" }, Groups(dwg));
                Assert.Equal(6, OnLayer(dwg, "AcDb3dSolid", "SR_PIPE").Length);
                Assert.Equal(3, OnLayer(dwg, "AcDb3dSolid", "SR_EQP").Length);
                Assert.Equal(2, OnLayer(dwg, "AcDb3dSolid", "SR_MISC").Length);
                Assert.Equal(0, dwg["entities"].Count(e => ((string)e["class"]).StartsWith("AT_")));
                // Level2 keeps each group's data on a PVDummy block reference
                var dummies = dwg["entities"].Where(e => (string)e["block"] == "PVDummy").ToArray();
                Assert.Equal(7, dummies.Length);
                Assert.Contains(dummies, d => d["xdata"].ToString().Contains("GATE VALVE"));
                Assert.Equal(19, usage.Consumed("KEY1"));
                Assert.Equal("SolidConvert", (string)usage.Log.Single()["OpName"]);
                Assert.Equal(19, (int)usage.Log.Single()["NoOfUnits"]);
            }
        }

        [Fact]
        public void SR_APtoIFC_WritesOneElementPerAutoPlantGroupAndLeavesTheDrawing()
        {
            var host = new ConsoleHost();
            string drawing = host.Drawing("plant.json", Source);
            host.Run(drawing, "SR_APtoIFC", "QSAVE");

            string ifc = File.ReadAllText(Path.Combine(host.AppData, "SyleVia", "IFC", "plant.ifc"));
            Assert.Equal(3, ifc.Split('\n').Count(l => l.Contains("=IFCPIPESEGMENT(")));
            Assert.Single(ifc.Split('\n'), l => l.Contains("=IFCVALVE('") && l.Contains("'GATE VALVE'"));
            Assert.Single(ifc.Split('\n'), l => l.Contains("=IFCFASTENER('") && l.Contains("'WELD NECK FLANGE'"));
            Assert.Equal(2, ifc.Split('\n').Count(l => l.Contains("=IFCPIPEFITTING(")));
            Assert.Equal(9, ifc.Split('\n').Count(l => l.Contains("=IFCSTYLEDITEM(")));
            Assert.Contains("'AT_EQP.LOCPT',$,IFCTEXT('Point3D (x=5000, y=0, z=0)')", ifc);
            JObject dwg = JObject.Parse(File.ReadAllText(drawing));
            Assert.Equal(11, dwg["entities"].Count(e => ((string)e["class"]).StartsWith("AT_")));
            Assert.Equal(0, Count(dwg, "AcDb3dSolid"));
        }

        [Fact]
        public void SR_AutoPLANT_KeepsOldGroupsWithoutDeleteOldAndConvertsGroupedPrimitivesOnce()
        {
            JObject dwg = Convert("SR_AutoPLANT", false, 19, out UsageService usage);
            using (usage)
            {
                Assert.Equal(15, Groups(dwg).Length);
                Assert.Equal(9, dwg["entities"].Count(e => ((string)e["class"]).StartsWith("AT_")));
                Assert.Equal(6, OnLayer(dwg, "AcDb3dSolid", "SR_PIPE").Length);
                Assert.Equal(2, OnLayer(dwg, "AcDb3dSolid", "SR_MISC").Length);
                Assert.Equal(19, usage.Consumed("KEY1"));
            }
        }

        [Fact]
        public void SR_AutoPLANT_UnpaidIsRefusedAndLeavesTheDrawing()
        {
            JObject dwg = Convert("SR_AutoPLANT", true, 18, out UsageService usage);
            using (usage)
            {
                Assert.Equal(11, dwg["entities"].Count(e => ((string)e["class"]).StartsWith("AT_")));
                Assert.Equal(0, Count(dwg, "AcDb3dSolid"));
                Assert.Equal(8, Groups(dwg).Length);
                Assert.Equal(0, usage.Consumed("KEY1"));
                Assert.Empty(usage.Log);
            }
        }

        [Fact]
        public void SR_AutoPLANT_NL_IsRefusedByTheLicence()
        {
            JObject dwg = Convert("SR_AutoPLANT_NL", true, 100, out UsageService usage);
            usage.Dispose();

            Assert.Equal(11, dwg["entities"].Count(e => ((string)e["class"]).StartsWith("AT_")));
            Assert.Equal(0, Count(dwg, "AcDb3dSolid"));
        }
    }
}
