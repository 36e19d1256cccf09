/*
 * Runs the IFC and PCF export jobs of the palette through IFCExporter, PCFExporter and PXFExporter
 * on copies of the converted palette drawing, each opened as the active document. Output files go
 * to the folders in SyleViaPaths.SRPaths, and their names come from the drawing name, the line
 * number or the PXF file name. The PCF tests call GetLineList before exporting, and WritePcf runs
 * the exporter's private steps by reflection in the order ExportLine runs them. Element lists and
 * PCF blocks are read back from the files and compared with exact expected text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using JalbeZo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// The IFC Export and PCF Export tabs' jobs, run through the logic classes their handlers call,
    /// on the palette drawing converted at Level2 (L-100: 5 components, L-200: 4, equipment SR_E1
    /// with nozzle SR_N1).
    /// </summary>
    public class PaletteExportTests
    {
        /// <summary>
        /// The document's name sets the names of the model-wide IFC files, so each test uses its
        /// own name.
        /// </summary>
        static Document Open(string name) => InProcess.Open(name, InProcess.ConvertedPalette.Value);

        /// <summary>The elements of an IFC file: (entity, name).</summary>
        static List<string> Elements(string file) => Regex.Matches(File.ReadAllText(file), @"=IFC(PIPESEGMENT|PIPEFITTING|VALVE|FASTENER)\('[^']*',\$,'([^']*)'")
            .Cast<Match>().Select(m => m.Groups[1].Value + ":" + m.Groups[2].Value).ToList();

        /// <summary>The PCF blocks (first line the component type) after the header.</summary>
        static List<string[]> Blocks(string file) => File.ReadAllText(file).Replace("\r", "").Split(new[] { "\n\n" }, System.StringSplitOptions.None)
            .Skip(1).Select(b => b.TrimEnd('\n').Split('\n')).ToList();

        /// <summary>
        /// The PCF for a line, or for a PXF file, is named after it in the PCF folder.
        /// </summary>
        static string Pcf(string line) => Path.Combine(SyleViaPaths.SRPaths.PCFFolder, line + ".PCF");

        /// <summary>
        /// Generate PCF past its credit check: ExportLine's steps from CreatePCF to ClosePCF, as it
        /// runs them once CheckAvailUnits passes (that method names a WPF message box, which Mono
        /// can't compile, so ExportLine is followed through the code from there).
        /// </summary>
        static void WritePcf(string line)
        {
            // The steps are private static members, so they are reached by name; renaming any of
            // them breaks these tests.
            const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;
            // The exporter gets a new mapping loader in its private field before any writing step
            // runs.
            typeof(PCFExporter).GetField("mPCFLoader", Private).SetValue(null, new SolvaRia.SharedCode.PCFMappingLoader());
            typeof(PCFExporter).GetMethod("CreatePCF", Private).Invoke(null, new object[] { line });
            // The header takes the line number and the piping spec CS150, which shows up as
            // PIPELINE-REFERENCE and PIPING-SPEC.
            typeof(PCFExporter).GetMethod("WriteHeader", Private).Invoke(null, new object[] { line, "CS150" });
            foreach (FenteRix.SR_CompGroup comp in PCFExporter.GetLineComps(line))
            {
                // WriteComponent takes no arguments and writes whatever component is in this
                // field, so the field is set for each component in line order.
                typeof(PCFExporter).GetField("mCurrComp", Private).SetValue(null, comp);
                typeof(PCFExporter).GetMethod("WriteComponent", Private).Invoke(null, null);
            }
            // The file is closed last; the tests read it only after this returns.
            typeof(PCFExporter).GetMethod("ClosePCF", Private).Invoke(null, null);
        }

        [Fact]
        public void LoadLines_ListsTheTwoLinesOnBothTabs()
        {
            Open("pal_lines.json");
            // The line order is not fixed, so both lists are sorted.
            Assert.Equal(new[] { "L-100", "L-200" }, IFCExporter.GetLineList().OrderBy(l => l));
            Assert.Equal(new[] { "L-100", "L-200" }, PCFExporter.GetLineList().OrderBy(l => l));
        }

        [Fact]
        public void IfcJobs_WriteOneElementPerGroupOfTheModelOfEachLineAndOfTheEquipment()
        {
            Open("pal_ifc.json");
            string folder = SyleViaPaths.SRPaths.IFCFolder;

            // The whole model, each line and the equipment go to separate files: pal_ifc.IFC,
            // L-100.IFC, L-200.IFC and pal_ifc_Equipments.IFC.
            IFCExporter.ExportDWGtoIFC();
            IFCExporter.ExportLinetoIFC("L-100");
            IFCExporter.ExportLinetoIFC("L-200");
            IFCExporter.ExportEquiptoIFC();

            // Piping elements are named by description and group; the line order matches the order
            // of the line's components.
            var l100 = new[] { "PIPESEGMENT:PIPE AT_P1", "PIPEFITTING:ELBOW AT_P2", "FASTENER:WELD NECK FLANGE AT_P3", "FASTENER:GASKET AT_P4", "VALVE:GATE VALVE AT_P5" };
            var l200 = new[] { "PIPESEGMENT:PIPE AT_Q1", "PIPEFITTING:TEE AT_Q2", "PIPEFITTING:CONCENTRIC REDUCER AT_Q3", "FASTENER:BUTTWELD AT_Q4" };
            Assert.Equal(l100, Elements(Path.Combine(folder, "L-100.IFC")));
            Assert.Equal(l200, Elements(Path.Combine(folder, "L-200.IFC")));
            // The equipment element is named by its tag V-101.
            Assert.Equal(new[] { "PIPESEGMENT:V-101" }, Elements(Path.Combine(folder, "pal_ifc_Equipments.IFC")));
            string model = Path.Combine(folder, "pal_ifc.IFC");
            // The model file holds every element of the line and equipment files; it is sorted
            // because its order differs.
            Assert.Equal(new[] { "PIPESEGMENT:V-101" }.Concat(l100).Concat(l200).OrderBy(e => e), Elements(model).OrderBy(e => e));
            // The cylinders take the colour of their group (ByLayer: white here).
            Assert.Contains("=IFCCOLOURRGB($,1.,1.,1.);", File.ReadAllText(model));
            Assert.DoesNotContain("=IFCCOLOURRGB($,0.,0.,0.);", File.ReadAllText(model));

            // The tank placed at the origin
            InProcess.Open("pal_origin.json", InProcess.ConvertedPalette.Value.Replace("[1000,\"LOCPT\"],[1010,[5000.0,0.0,0.0]]", "[1000,\"LOCPT\"],[1010,[0.0,0.0,0.0]]"));
            IFCExporter.ExportDWGtoIFC();
            IFCExporter.ExportEquiptoIFC();
            Assert.Equal(new[] { "PIPESEGMENT:V-101" }, Elements(Path.Combine(folder, "pal_origin_Equipments.IFC")));
            Assert.Contains("PIPESEGMENT:V-101", Elements(Path.Combine(folder, "pal_origin.IFC")));
        }

        [Fact]
        public void GeneratePcf_WritesHeaderAndOneBlockPerComponent()
        {
            var usage = InProcess.Usage.Value;
            Open("pal_pcf.json");
            // Clears the exporter's log before the exports.
            PCFExporter.LogInfoReset();
            // Reads the line list of the active document, as every PCF test does before exporting.
            PCFExporter.GetLineList();
            // Consumption before the export, so the unknown line can be shown to charge nothing.
            int consumed = usage.Consumed("KEY1");

            // An unknown line exports and charges nothing.
            PCFExporter.ExportLine("L-999");
            Assert.False(File.Exists(Pcf("L-999")));
            Assert.Equal(consumed, usage.Consumed("KEY1"));

            WritePcf("L-100");
            string[] header = File.ReadAllLines(Pcf("L-100")).Take(8).ToArray();
            // Six unit lines, then the line reference and spec taken from the WritePcf arguments.
            Assert.Equal(new[] { "ISOGEN-FILES  ISOGEN.FLS", "UNITS-BORE  INCH", "UNITS-CO-ORDS  INCH", "UNITS-WEIGHT  LBS", "UNITS-BOLT-LENGTH  INCH",
                "UNITS-BOLT-DIA  INCH", "PIPELINE-REFERENCE L-100", "PIPING-SPEC CS150" }, header);
            List<string[]> blocks = Blocks(Pcf("L-100"));
            // One block per component in line order, and the first line of each block is its PCF
            // type.
            Assert.Equal(new[] { "PIPE", "ELBOW", "FLANGE", "GASKET", "VALVE" }, blocks.Select(b => b[0]));
            Assert.Equal(new[]
            {
                "FLANGE",
                "  END-POINT  1152.4000  152.4000  0.0000  4.0000  BW",
                "  END-POINT  1152.4000  252.4000  0.0000  4.0000  FL",
                "  SKEY  FLWN",
                "  ERECTION-ITEM",
                "  PIPING-SPEC  CS150",
                "  DESCRIPTION  WELD NECK FLANGE AT_P3",
                "  UCI  SR_P3",
            }, blocks[2]);

            // A port without an end condition takes none from the next port.
            const string PortB = "[1001,\"AT_PORT_B\"],[1002,\"{\"],[1000,\"LOC\"],[1010,[1152.4,252.4";
            // Removes the BW end condition that comes just before port B, so that port ends up
            // with none.
            InProcess.Open("pal_pcf_ec.json", InProcess.ConvertedPalette.Value.Replace("[1002,\"{\"],[1000,\"EC\"],[1000,\"BW\"],[1002,\"}\"]," + PortB, PortB));
            PCFExporter.GetLineList();
            WritePcf("L-100");
            // The flange's first end point now has no trailing end condition.
            Assert.Equal("  END-POINT  1152.4000  152.4000  0.0000  4.0000", Blocks(Pcf("L-100"))[2][1]);
        }

        [Fact]
        public void PcfBlock_FollowsTheComponentClass()
        {
            Open("pal_rules.json");
            PCFExporter.GetLineList();
            WritePcf("L-100");
            WritePcf("L-200");

            // Both lines begin with a PIPE block, so L-200's first block is skipped to keep the
            // dictionary keys unique.
            Dictionary<string, string[]> blocks = Blocks(Pcf("L-100")).Concat(Blocks(Pcf("L-200")).Skip(1)).ToDictionary(b => b[0]);
            // End points with bore and end condition: two, three for the tee.
            foreach (var b in blocks.Values)
                Assert.Equal(b[0] == "TEE" ? 3 : 2, b.Count(l => Regex.IsMatch(l, @"^  END-POINT( +-?\d+\.\d{4}){4}  (BW|FL)$")));
            // The centre point is the elbow's fourth line, after its two end points.
            Assert.Equal("  CENTRE-POINT  1152.4000  0.0000  0.0000", blocks["ELBOW"][3]);
            Assert.DoesNotContain(blocks["PIPE"], l => l.Contains("SKEY"));
            // Substring(8) removes the "  SKEY  " prefix, leaving the skey for each type.
            Assert.Equal(new[] { "ELBW", "FLWN", "GASK", "VTFL", "TEBW", "RCBW", "WW" },
                new[] { "ELBOW", "FLANGE", "GASKET", "VALVE", "TEE", "REDUCER-CONCENTRIC", "WELD" }.Select(t => blocks[t].Single(l => l.StartsWith("  SKEY")).Substring(8)));
        }

        [Fact]
        public void DeleteLines_RemovesTheLineGroupsAndTheirEntities()
        {
            Document doc = Open("pal_delete.json");
            PCFExporter.GetLineList();

            // Removes L-100's groups and their entities from the active document.
            PCFExporter.DeleteLine("L-100");

            Assert.Equal(new[] { "L-200" }, PCFExporter.GetLineList());
            string saved = Path.Combine(InProcess.AppData, "pal_deleted.json");
            // The document is saved to a file so that the remaining groups and entities can be
            // read back.
            CommandLine.SaveDocument(doc, saved);
            JObject drawing = JObject.Parse(File.ReadAllText(saved));
            // Only L-200's groups and the equipment and nozzle groups remain.
            Assert.Equal(new[] { "SR_E1", "SR_N1", "SR_Q1", "SR_Q2", "SR_Q3", "SR_Q4" }, drawing["groups"].Select(g => (string)g["name"]));
            Assert.Equal(12, drawing["entities"].Count());
        }

        [Fact]
        public void ImportPxf_WritesThePcfOfThePxfFile()
        {
            Open("pal_pxf.json");
            string pxf = Path.Combine(InProcess.AppData, "small.pxf");
            // Two PXF components; the PCF's spec, line and end points come from their values.
            File.WriteAllLines(pxf, new[]
            {
                "0", "COMP", "2100", "PIPE", "2050", "CS150", "2053", "L-300", "2006", "G1",
                "3000", "0,0,0", "3001", "BW", "3002", "4", "3020", "1000,0,0", "3021", "BW", "3022", "4", "3026", "FL",
                "0", "COMP", "2100", "ELBOW", "2050", "CS150", "2006", "G2", "2040", "4",
                "3000", "1000,0,0", "3001", "BW", "3016", "-1,0,0", "3020", "1100,100,0", "3021", "BW", "3036", "0,1,0",
            });

            // The PCF is named after the PXF file, small.
            PXFExporter.ConverttoPCF(pxf, "");

            string[] pcf = File.ReadAllLines(Pcf("small"));
            // After the six unit lines come the reference and spec from the PXF.
            Assert.Equal(new[] { "PIPELINE-REFERENCE L-300", "PIPING-SPEC CS150" }, pcf.Skip(6).Take(2));
            Assert.Equal(new[]
            {
                "", "PIPE",
                "  END-POINT  0.0000  0.0000  0.0000  4.0000  BW",
                "  END-POINT  1000.0000  0.0000  0.0000  4.0000  FL",
                "  PIPING-SPEC  CS150", "  UCI  G1",
                "", "ELBOW",
                "  END-POINT  1000.0000  0.0000  0.0000  4.0000  BW",
                "  END-POINT  1100.0000  100.0000  0.0000  4.0000  BW",
                "  CENTRE-POINT  1100.0000  0.0000  0.0000",
                "  SKEY  ELBW", "  PIPING-SPEC  CS150", "  UCI  G2",
            }, pcf.Skip(8));
        }

        [Fact]
        public void LineGrouping_PipingByLineNumberEquipmentApartNozzlesAndUnnumberedLeftOut()
        {
            // Builds a block reference with one xdata app and the given data.
            string Block(string h, string app, string data) => $@"{{ ""handle"": ""{h}"", ""class"": ""AcDbBlockReference"", ""block"": ""PVDummy"", ""xdata"": [[1001,""{app}""],{data}] }}";
            // With a line number, the component gets a LINENUMBER entry under AT_PROJCOMP; with
            // null it has none.
            string Comp(string line) => @"[1000,""CLS""],[1000,""PIPE""]" + (line == null ? "" : $@",[1001,""AT_PROJCOMP""],[1000,""LINENUMBER""],[1000,""{line}""]");
            const string Eqp = @"[1000,""LOCPT""],[1010,[1,2,3]]";
            // A1 and A2 differ only in letter case; A7's line number is only under AT_EXTDATA, and
            // A8 has no xdata.
            InProcess.Open("grouping.json", $@"{{ ""entities"": [ {Block("A1", "AT_COMP", Comp("L-1"))}, {Block("A2", "AT_COMP", Comp("l-1"))},
  {Block("A3", "AT_COMP", Comp("L-2"))}, {Block("A4", "AT_COMP", Comp(null))}, {Block("A5", "AT_EQP", Eqp)},
  {Block("A6", "AT_EQP", Eqp + @",[1001,""AT_PORT_NAMES""],[1000,""AT_PORTS""],[1000,""N1""]")},
  {Block("A7", "AT_COMP", Comp(null) + @",[1001,""AT_PROJCOMP""],[1000,""SERVICE""],[1000,""P""],[1001,""AT_EXTDATA""],[1000,""LINENUMBER""],[1000,""L-3""]")},
  {{ ""handle"": ""A8"", ""class"": ""AcDbBlockReference"", ""block"": ""PVDummy"" }} ],
  ""groups"": [ {{ ""name"": ""SR_1"", ""members"": [""A1""] }}, {{ ""name"": ""SR_2"", ""members"": [""A2""] }}, {{ ""name"": ""PV_3"", ""members"": [""A3""] }},
    {{ ""name"": ""SR_4"", ""members"": [""A4""] }}, {{ ""name"": ""SR_5"", ""members"": [""A5""] }}, {{ ""name"": ""SR_6"", ""members"": [""A6""] }},
    {{ ""name"": ""SR_7"", ""members"": [""A7""] }}, {{ ""name"": ""SR_8"", ""members"": [""A8""] }} ] }}");

            // The IFC tab matches line numbers case-insensitively, the PCF tab case-sensitively.
            Assert.Equal(new[] { "L-1", "L-2" }, IFCExporter.GetLineList().OrderBy(l => l));
            // Ordinal sort puts "L-2" before "l-1", because upper-case letters come first.
            Assert.Equal(new[] { "L-1", "L-2", "l-1" }, PCFExporter.GetLineList().OrderBy(l => l, System.StringComparer.Ordinal));
            // A2's "l-1" does not match "L-1", so only SR_1 belongs to that line.
            Assert.Equal(new[] { "SR_1" }, PCFExporter.GetLineComps("L-1").Select(c => c.Name));
        }
    }
}
