/*
 * Replays, step by step, the calls that the palette's button handlers make: picking a group and
 * reading its mapped properties, replacing one or many picked groups with Plant 3D parts,
 * converting equipment, converting and exporting solids, and choosing a part by class in DrawComp.
 * Each test opens an in-process drawing from JSON through Open, which also feeds the command-line
 * prompts from a queue of answers and throws command output away. Helpers read results back
 * through transactions (Groups, Member) or through the test doubles' own fields (m_modelSpace,
 * m_ops, the Pnp links and relations). Every test that draws parts calls StartPlant before
 * DrawComp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PnP3dObjects;
using FenteRix;
using JalbeZo;
using Xunit;
using Group = Autodesk.AutoCAD.DatabaseServices.Group;

namespace SyleVia.Tests
{
    /// <summary>
    /// The I&amp;C tab's jobs and the PCF tab's Convert Equipment. Their handlers name WPF types,
    /// which Mono can't compile, so each test makes its handler's calls in order, on the palette
    /// drawing converted at Level2 (the solid jobs on the AutoPLANT drawing itself).
    /// </summary>
    public class PaletteModelTests
    {
        /// <summary>
        /// The raw AutoPLANT drawing, read from the file beside the test assembly. It is read once,
        /// when the type is initialized, so a missing file fails every test in the class and not
        /// only the solid tests that use it.
        /// </summary>
        static readonly string AutoPlant = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PaletteDrawing.json"));

        /// <summary>Opens the drawing; prompts are answered from the list.</summary>
        static Document Open(string name, string json, params string[] answers)
        {
            // A null json falls back to the lazily converted palette drawing.
            Document doc = InProcess.Open(name, json ?? InProcess.ConvertedPalette.Value);
            // Each prompt takes the next answer in the list, and a prompt past the last answer
            // makes Queue.Dequeue throw InvalidOperationException.
            CommandLine.Input = new Queue<string>(answers).Dequeue;
            CommandLine.Out = TextWriter.Null;
            return doc;
        }

        /// <summary>
        /// Maps every group name in the group dictionary to its entity ids. The transaction is
        /// disposed without a commit, because the method only reads.
        /// </summary>
        static Dictionary<string, ObjectId[]> Groups(Database db)
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
                return ((DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead)).Cast<DBDictionaryEntry>()
                    .ToDictionary(e => e.Key, e => ((Group)tr.GetObject(e.Value, OpenMode.ForRead)).GetAllEntityIds());
        }

        /// <summary>
        /// Hex handle of the named group's first member, which the tests use as the answer to an
        /// entity prompt. It throws KeyNotFoundException once the group has been removed.
        /// </summary>
        static string Member(Database db, string group) => Groups(db)[group][0].Handle.ToString();

        /// <summary>
        /// Only the Part entities in the test double's model space, in their stored order.
        /// </summary>
        static List<Part> Parts(Database db) => db.m_modelSpace.Entities.OfType<Part>().ToList();

        /// <summary>
        /// m_ops records the calls made on the part. They are joined with "; " so that tests can
        /// match a run of calls by substring.
        /// </summary>
        static string Ops(Part part) => string.Join("; ", part.m_ops);

        /// <summary>
        /// Finds the part's row through the handle-to-row link map, then reads each named column in
        /// the order given.
        /// </summary>
        static object[] Row(Database db, Part part, params string[] columns) => columns.Select(c => db.Pnp.GetRow(db.Pnp.m_links[part.Handle.Value])[c]).ToArray();

        /// <summary>The Tags of the line groups the part's row is related to.</summary>
        static string Lines(Database db, Part part) => string.Join(",", db.Pnp.m_relations
            .Where(r => r[0] == "P3dLineGroupPartRelationship" && r[4] == db.Pnp.m_links[part.Handle.Value].ToString())
            .Select(r => db.Pnp.GetRow(int.Parse(r[2]))["Tag"]));

        /// <summary>btnSelection_Click: the picked entity's group, read in a transaction that is aborted.</summary>
        static SR_CompGroup Select(Document doc)
        {
            PromptEntityResult per = doc.Editor.GetEntity(new PromptEntityOptions("\nSelect an AutoCAD entity:"));
            // A failed pick returns null before any transaction is opened.
            if (per.Status != PromptStatus.OK)
                return null;
            using (Transaction trans = doc.TransactionManager.StartTransaction())
            {
                SR_CompGroup grp = SR_CompGroup.GetSRGrp(per.ObjectId, doc.Database, trans);
                // The transaction only reads, so it is aborted, and the group is returned after it
                // ends.
                trans.Abort();
                return grp;
            }
        }

        /// <summary>
        /// Parts are initialized first, then objects with the drawing's nominal-diameter unit.
        /// Tests that don't read the unit from the drawing pass "IN".
        /// </summary>
        static void StartPlant(Database db, string ndUnit)
        {
            Plant3DParts.Initialize();
            Plant3DObjects.Initialize(db, ndUnit);
        }

        [Fact]
        public void Select_GivesTheMappedLineAndAutoPlantPropertiesOfThePickedGroup()
        {
            // An SR_ group holding a block reference without xdata
            Document doc = Open("select.json", InProcess.ConvertedPalette.Value.Replace("\"entities\": [\n", "\"entities\": [{\"handle\":\"FFF0\",\"class\":\"AcDbBlockReference\"},\n")
                .Replace("\"groups\": [\n", "\"groups\": [{\"name\":\"SR_X\",\"members\":[\"FFF0\"]},\n"));
            // The answers, in order, are the valve, the tank, the xdata-less block FFF0 added to
            // SR_X above, and FFFF, which matches no entity. The third and fourth picks are both
            // expected to give null.
            CommandLine.Input = new Queue<string>(new[] { Member(doc.Database, "SR_P5"), Member(doc.Database, "SR_E1"), "FFF0", "FFFF" }).Dequeue;

            // Declarators are evaluated left to right, so valve takes the first answer and tank
            // the second.
            SR_CompGroup valve = Select(doc), tank = Select(doc);
            Assert.Null(Select(doc));

            Assert.Equal(new Dictionary<string, object> { ["LineNumber"] = "L-100", ["Service"] = "PROCESS", ["Spec"] = "CS150", ["NominalDia"] = 4.0, ["Description"] = "GATE VALVE AT_P5" }, valve.P3DProps);
            Assert.Equal(new Dictionary<string, object> { ["Tag"] = "L-100", ["Service"] = "PROCESS" }, valve.P3DLineProps);
            // APProps keeps the raw AutoPLANT data keyed as application.name, with locations held
            // as Point3d.
            Assert.Equal(new object[] { "GATE VALVE", new Point3d(1152.4, 455.4, 0) }, new[] { valve.APProps["AT_COMP.CLS"], valve.APProps["AT_PORT_B.LOC"] });
            Assert.Equal(new Dictionary<string, object> { ["Tag"] = "V-101", ["Description"] = "TANK AT_E1" }, tank.P3DProps);
            // The equipment group is on no line, so its line properties stay empty.
            Assert.Empty(tank.P3DLineProps);
            Assert.Null(Select(doc));
        }

        [Fact]
        public void Replace_DrawsThePickedValveOnItsLineAndRemovesItsGroup()
        {
            Document doc = Open("replace.json", null);
            Database db = doc.Database;
            string solid = Member(db, "SR_P5");
            // From here on, every prompt gets the same solid's handle.
            CommandLine.Input = () => solid;
            SR_CompGroup picked = Select(doc);

            // DrawP3DComp
            StartPlant(db, APDocData.ReadNDUnit());
            // The group and its entities are removed only when a part was drawn and the call
            // reports the new style. Either condition alone leaves the group in place.
            if (Plant3DParts.DrawComp(picked, out bool isNewStyle) != ObjectId.Null & isNewStyle)
                DEC_CADHelper.RemoveGroupWithEntities(db, picked.Name);

            Part valve = Assert.IsType<PipeInlineAsset>(Assert.Single(Parts(db)));
            Assert.Equal(new Point3d(1152.4, 255.4, 0), valve.m_pos);
            // The part's X axis points along +Y and its Y axis along -X.
            Assert.Contains("SetOrientation((0,1,0), (-1,0,0)); SymbolId(", Ops(valve));
            Assert.Contains("Add(\"Part(Type=Valve,Spec=CS150,Name=Valve,ND=4\"", Ops(valve));
            // Size is written with an inch mark, while the spec and line come from the mapped
            // properties.
            Assert.Equal(new object[] { "Valve", "CS150", "4\"", "L-100", "GATE VALVE AT_P5" }, Row(db, valve, "PartFamilyLongDesc", "Spec", "Size", "LineNumber", "Description"));
            Assert.Equal("L-100", Lines(db, valve));
            // Relating a part that is already on a line group replaces that link.
            Plant3DProjObj.CreateLineRelation(valve.Id, picked);
            // A second link would show as "L-100,L-100".
            Assert.Equal("L-100", Lines(db, valve));
            Assert.DoesNotContain("SR_P5", Groups(db).Keys);
            // The solid that was picked is erased together with its group.
            Assert.DoesNotContain(db.m_modelSpace.Entities, e => e.Handle.ToString() == solid);
        }

        [Fact]
        public void ReplaceAssembly_DrawsEachPickedGroupOnceOnItsLineAndKeepsEquipmentGroups()
        {
            // "ALL" answers the selection prompt, and the empty string ends the selection.
            Document doc = Open("assembly.json", null, "ALL", "");
            Database db = doc.Database;

            // btnReplaceAssembly_Click
            StartPlant(db, APDocData.ReadNDUnit());
            // Keyed by group name, so a group is drawn once however many of its members are
            // picked. A Null result is stored as well, which stops later members of that group
            // from being drawn again.
            var drawn = new Dictionary<string, ObjectId>();
            var toDelete = new List<string>();
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (SelectedObject picked in doc.Editor.GetSelection().Value)
                {
                    Group group = SR_CompGroup.GetGroup(picked.ObjectId, db, tr);
                    // Picked entities that belong to no group are skipped.
                    if (group != null && !drawn.ContainsKey(group.Name))
                    {
                        SR_CompGroup srGrp = SR_CompGroup.GetSRGrp(picked.ObjectId, db, tr);
                        drawn.Add(srGrp.Name, Plant3DParts.DrawComp(srGrp, out bool isNewStyle));
                        if (drawn[srGrp.Name] != ObjectId.Null & isNewStyle)
                            toDelete.Add(srGrp.Name);
                    }
                }
                // Removal is put off until every pick has been drawn, so no group's entities are
                // erased while the selection is still being walked.
                toDelete.ForEach(name => DEC_CADHelper.RemoveGroupWithEntities(db, name));
                tr.Commit();
            }

            // Each key is the part type from the first Add call (any "Xxx: " prefix is skipped)
            // plus the position. ToDictionary throws on a duplicate key, so two parts of one type
            // at the same point also fail the test.
            var parts = Parts(db).ToDictionary(p => Regex.Match(Ops(p), "Add\\(\"(?:\\w+: )?Part\\(Type=(\\w+)").Groups[1].Value + " " + p.m_pos);
            Assert.Equal(new[] { "MiscEquipment (5000,0,0)", "Pipe (0,0,0)", "Elbow (1152.4,0,0)", "Flange (1152.4,152.4,0)", "Gasket (1152.4,252.4,0)", "Valve (1152.4,255.4,0)",
                "Pipe (0,2000,0)", "Tee (1150,2000,0)", "Reducer (1300,2000,0)", "Buttweld (1450,2000,0)" }, parts.Keys);
            // The equipment comes first and is on no line, which is why the joined string starts
            // with an empty entry.
            Assert.Equal(",L-100,L-100,L-100,L-100,L-100,L-200,L-200,L-200,L-200", string.Join(",", parts.Values.Select(p => Lines(db, p))));
            Assert.Contains("EndPoint((1000,2000,0))", Ops(parts["Pipe (0,2000,0)"]));
            Assert.Contains("Part(Type=BoltSet,Spec=CS150", Ops(parts["Gasket (1152.4,252.4,0)"]));
            Assert.Contains("Size=4\"x2\"", Ops(parts["Reducer (1300,2000,0)"]));
            Assert.Equal(new object[] { "V-101" }, Row(db, parts["MiscEquipment (5000,0,0)"], "Tag"));
            // The nozzle group draws nothing, so its group is not deleted.
            Assert.Equal(ObjectId.Null, drawn["SR_N1"]);
            // Only the equipment and nozzle groups remain after the piping groups are removed.
            Assert.Equal(new[] { "SR_E1", "SR_N1" }, Groups(db).Keys);
        }

        [Fact]
        public void ConvertEquipment_MakesTheEquipmentWithItsCatalogueNozzleAndKeepsItsGroups()
        {
            Database db = Open("equipment.json", null).Database;

            // ConvertEquipments, on the equipment groups that the line load collects. The cost scan
            // counts AutoPLANT (AT_) groups only, so on a converted drawing nothing is charged and
            // CheckAvailUnits (it names a message box) passes.
            PCFExporter.GetLineList();
            // GetLineList fills the private static mEquipList, which is read here through
            // reflection.
            var equipment = (List<SR_CompGroup>)typeof(PCFExporter).GetField("mEquipList", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.Equal(0, PCFExporter.EquipCost());
            StartPlant(db, "IN");
            // The single equipment group is drawn directly, as ConvertEquipments does.
            ObjectId id = Plant3DParts.DrawComp(Assert.Single(equipment), out bool addComplete);

            Part tank = Assert.IsType<Equipment>(Assert.Single(Parts(db)));
            Assert.Equal(id, tank.Id);
            string members = string.Join(" ", Groups(db)["SR_E1"].Select(i => i.Handle));
            // The equipment entity is built from every member of SR_E1, in group order, at
            // (5000,0,0).
            Assert.StartsWith($"CreateEquipmentEntity(\"MiscEquipment\", \"{members}\", (5000,0,0)); PipingObjectAdder.Add", Ops(tank));
            // The nozzle's part id comes from the spec manager key built from type, size, end
            // type, class and facing.
            string nozzlePart = SpecManager.RecordId("StraightNozzle|4\"|FL|150|RF");
            Assert.Contains($"UpdateEquipmentEntity(\"Nozzle(1,New Nozzle 1,Part={nozzlePart},Location=(5000,500,1000) Direction=(5000,600,1000) Angle=0 Ecs=[1,0,0,5000,", Ops(tank));
            Assert.Equal(new object[] { "V-101", "TANK AT_E1" }, Row(db, tank, "Tag", "Description"));
            // addComplete is false, and the groups are kept, which the next assertion checks.
            Assert.False(addComplete);
            Assert.Equal(new[] { "SR_E1", "SR_N1" }, Groups(db).Keys.Where(k => k.StartsWith("SR_E") || k.StartsWith("SR_N")));
        }

        /// <summary>
        /// The state after a solid conversion: exactly these eleven groups in this order, and every
        /// model-space entity a Solid3d.
        /// </summary>
        static void AssertSolidsInSRGroups(Database db)
        {
            Assert.Equal(new[] { "SR_E1", "SR_N1", "SR_P1", "SR_P2", "SR_P3", "SR_P4", "SR_P5", "SR_Q1", "SR_Q2", "SR_Q3", "SR_Q4" }, Groups(db).Keys);
            Assert.All(db.m_modelSpace.Entities, e => Assert.IsType<Solid3d>(e));
        }

        [Fact]
        public void SolidConvert_ConvertsTheAutoPlantDrawingAndChargesIt()
        {
            // Grants units so that the conversion can be charged. The log count is taken first, so
            // only entries from this test are checked.
            InProcess.Usage.Value.GiveUnits("KEY1", 100);
            int logged = InProcess.Usage.Value.Log.Count;
            Document doc = Open("solid.json", AutoPlant);

            SolidReviveConversion.SR_ConvertAll(doc);

            AssertSolidsInSRGroups(doc.Database);
            // Exactly one new usage entry is logged, and its OpName is SolidConvert.
            Assert.Equal("SolidConvert", (string)InProcess.Usage.Value.Log.Skip(logged).Single()["OpName"]);
        }

        [Fact]
        public void SolidExport_ConvertsThenSavesAsNameSolidDwgInTheDwgFolder()
        {
            InProcess.Usage.Value.GiveUnits("KEY1", 100);
            Document doc = Open("unit1.json", AutoPlant, "Y");
            // The output name is the drawing's name with "_Solid.DWG" added, in the DWG folder.
            string output = Path.Combine(SyleViaPaths.SRPaths.DWGFolder, "unit1_Solid.DWG");
            // An existing file makes the delete step run, and the queued "Y" answers its prompt.
            File.WriteAllText(output, "earlier export");

            // btnSolidExport_Click: the earlier file goes on a yes, the drawing is converted, SAVEAS
            // is queued for the command line and the drawing (the open one) opened again.
            Assert.True(FileOperations.DelFileIfExists(output, out string errMsg), errMsg);
            Assert.False(File.Exists(output));
            SolidReviveConversion.SR_ConvertAll(doc);
            object cmdEcho = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDECHO");
            // CMDECHO is saved and restored around SAVEAS. Backslashes become forward slashes
            // inside the LISP string, and the empty argument takes the prompt's default.
            doc.SendStringToExecute($"(setvar \"CMDECHO\" 0)(command \"_.SAVEAS\" \"\" \"{output.Replace("\\", "/")}\")(setvar \"CMDECHO\" {cmdEcho})(princ) ", false, false, false);
            // Opening the drawing that is already open gives back the same Document.
            Assert.Same(doc, DocumentCollectionExtension.Open(Application.DocumentManager, doc.Name));

            // The console's SAVEAS writes the active drawing to the command's last argument.
            string queued = CommandLine.Pending.Last();
            // The queued string is not executed. Clearing it keeps it from running later, and the
            // path is taken from it to save directly.
            CommandLine.Pending.Clear();
            CommandLine.SaveDocument(doc, Regex.Match(queued, "\\(command \"_.SAVEAS\" \"\" \"([^\"]+)\"\\)").Groups[1].Value);
            // The saved file, opened again, must hold the same converted state.
            AssertSolidsInSRGroups(CommandLine.OpenDocument(output).Database);
        }

        /// <summary>A piping group of the class, with every datum the part drawers read.</summary>
        static SR_CompGroup Piping(string cls, string stb)
        {
            // Builds xdata the way the part drawers read it, as name/value pairs grouped under
            // their application names.
            var data = new List<TypedValue>();
            foreach (var (app, name, value) in new (string, string, object)[] { ("AT_COMP", "CLS", cls), ("AT_COMP", "STB", stb ?? ""), ("AT_COMP", "SPC", "CS300"),
                ("AT_COMP", "ORG", new Point3d(10, 0, 0)), ("AT_COMP", "X", new Point3d(1, 0, 0)), ("AT_COMP", "Y", new Point3d(0, 1, 0)), ("AT_EXTDATA", "MAIN_SIZE", "6in"),
                ("AT_EXTDATA", "FACING_1", "RF"), ("AT_EXTDATA", "RATING", "300#"), ("AT_EXTDATA", "COMP_LEN", 100.0), ("AT_EXTDATA", "RUN_SIZE", "4"),
                ("AT_PTS", "CP", new Point3d(20, 0, 0)), ("AT_PORT_PORT1", "LOC", new Point3d(0, 0, 0)), ("AT_PORT_PORT2", "LOC", new Point3d(30, 0, 0)) })
            {
                // Each application name is written once, before its first entry. This works only
                // because the list is grouped by application.
                if (!data.Contains(new TypedValue(1001, app)))
                    data.Add(new TypedValue(1001, app));
                // Points are written as 1010, doubles as 1040 and everything else as a 1000
                // string, each pair wrapped in "{" "}" control codes. A null stb becomes an empty
                // string.
                data.AddRange(new[] { new TypedValue(1002, "{"), new TypedValue(1000, name), new TypedValue(value is Point3d ? 1010 : value is double ? 1040 : 1000, value), new TypedValue(1002, "}") });
            }
            var grp = new SR_CompGroup();
            grp.Init("SR_X", "Piping", data.ToArray(), "PIPE", 3);
            return grp;
        }

        /// <summary>
        /// Each case gives a class, an optional stb and the expected start of the drawn part's type
        /// plus its Add call, or null when no part is drawn.
        /// </summary>
        [Theory]
        [InlineData("PIPE", null, "Pipe: Part(Type=Pipe,Spec=CS300,Name=Pipe,ND=6\"")]
        [InlineData("90 LR ELBOW", null, "PipeInlineAsset: Part(Type=Elbow,")]
        [InlineData("SLIP ON FLANGE", null, "PipeInlineAsset: Part(Type=Flange,Spec=CS300,Name=Flange,ND=6\",NominalDiameter=6,Facing=RF,PressureClass=300")]
        [InlineData("BALL VALV", null, "PipeInlineAsset: Part(Type=Valve,")]
        [InlineData("GASKET", null, "Connector: Flanged: Part(Type=Gasket,")]
        [InlineData("BUTTWELD", null, "Connector: Buttweld: Part(Type=Buttweld,")]
        [InlineData("REDUCING TEE", null, "PipeInlineAsset: Part(Type=Tee,")]
        [InlineData("ECCENTRIC REDUCER", null, "PipeInlineAsset: Part(Type=Reducer,Spec=CS300,Name=Reducer,ND=6\",NominalDiameter=6,Size=6\"x4\"")]
        [InlineData("PIPE", "TEE", "PipeInlineAsset: Part(Type=Tee,")]
        [InlineData("PIPE SUPPORT", null, null)]
        [InlineData("STUD BOLT", null, null)]
        public void DrawComp_ChoosesThePartByClass(string cls, string stb, string expected)
        {
            // An empty drawing, so the only Part afterwards is the one this call draws.
            Database db = Open("rules.json", "{}").Database;
            StartPlant(db, "IN");

            ObjectId id = Plant3DParts.DrawComp(Piping(cls, stb), out bool delOld);

            Part part = Parts(db).SingleOrDefault();
            // A class that draws nothing returns ObjectId.Null.
            Assert.Equal(part == null ? ObjectId.Null : part.Id, id);
            // Substring is applied only in the non-null branch, so the null cases never read
            // expected.Length. Only the expected prefix is compared.
            Assert.Equal(expected, part == null ? null : (part.GetType().Name + ": " + Regex.Match(Ops(part), "Add\\(\"(.*)").Groups[1].Value).Substring(0, expected.Length));
            // delOld is expected to be true for every case, including classes that draw no part.
            Assert.True(delOld);
        }
    }
}
