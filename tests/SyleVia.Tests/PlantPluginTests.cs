/*
 * Tests the plug-in's start-up, its dynamic Properties-palette entries and two console commands.
 * Properties is lazy, so the first test that reads it opens the Converted drawing, sends
 * command-line text to CommandLineText, runs Initialize and reactivates the document. Later tests
 * reuse that drawing and that property list. Entity turns a handle into a COM-style wrapper
 * holding the ObjectId value, which is what the properties receive. The last two tests instead run
 * the built plug-in in a console host against a drawing file and read the output or files it
 * writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop.Common;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.OPM;
using Microsoft.Win32;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// The Plant 3D plug-in. Start-up and the Properties-palette entries run in this process, as the
    /// console host runs them, on a drawing with a converted piping group SR_P1 (its PVDummy block
    /// reference A1 carries the data, A2 is its solid) and a line B1 in no group.
    /// </summary>
    public class PlantPluginTests
    {
        /// <summary>
        /// The smallest AcadObject the property calls accept, carrying only the object id.
        /// </summary>
        class ComObject : AcadObject
        {
            public long ObjectID { get; set; }
        }

        /// <summary>
        /// A1's xdata gives the group name AT_P1, the spec CS150 and the line number L-100.
        /// </summary>
        const string Converted = @"{ ""entities"": [
    { ""handle"": ""A1"", ""class"": ""AcDbBlockReference"", ""block"": ""PVDummy"", ""xdata"": [[1001,""AT_GRP""],[1002,""{""],[1000,""GN""],[1000,""AT_P1""],[1002,""}""],
      [1001,""AT_COMP""],[1002,""{""],[1000,""SPC""],[1000,""CS150""],[1002,""}""],[1001,""AT_PROJCOMP""],[1002,""{""],[1000,""LINENUMBER""],[1000,""L-100""],[1002,""}""]] },
    { ""handle"": ""A2"", ""class"": ""AcDb3dSolid"" },
    { ""handle"": ""B1"", ""class"": ""AcDbLine"", ""start"": [0,0,0], ""end"": [1,0,0] } ],
  ""groups"": [ { ""name"": ""SR_P1"", ""members"": [""A1"",""A2""] } ] }";

        /// <summary>
        /// Kept for the whole run, because start-up writes to it only once.
        /// </summary>
        static readonly StringWriter CommandLineText = new StringWriter();
        /// <summary>
        /// Start runs once per test run, for whichever test reads Value first.
        /// </summary>
        static readonly Lazy<List<IDynamicProperty2>> Properties = new Lazy<List<IDynamicProperty2>>(Start);

        /// <summary>What NETLOAD does: Initialize, then the document is activated.</summary>
        static List<IDynamicProperty2> Start()
        {
            InProcess.Open("plant.json", Converted);
            CommandLine.Out = CommandLineText;

            ((IExtensionApplication)new JalbeZo.MyPlugin()).Initialize();
            // Reactivating after Initialize matches the document being activated after NETLOAD.
            Application.DocumentManager.Reactivate();
            // The dynamic properties registered for AcDbEntity.
            return ((PropertyManager)xOPM.xGET_OPMPROPERTY_MANAGER(SystemObjects.ClassDictionary.At("AcDbEntity"))).Properties;
        }

        static ComObject Entity(string handle)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                var modelSpace = (BlockTableRecord)tr.GetObject(((BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead))[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                // Single throws if the handle is not in model space. ObjectID holds
                // ObjectId.Value, which is turned back into an id further down.
                return new ComObject { ObjectID = modelSpace.Cast<ObjectId>().Single(id => id.Handle.ToString() == handle).Value };
            }
        }

        /// <summary>
        /// Several properties can share a display name, for example the Tag entries.
        /// </summary>
        static IEnumerable<IDynamicProperty2> Named(string name) => Properties.Value.Where(p =>
        {
            p.GetDisplayName(out string display);
            return display == name;
        });

        static int Enabled(IDynamicProperty2 property, ComObject entity)
        {
            // enabled comes back as 1 or 0.
            property.IsPropertyEnabled(entity, out int enabled);
            return enabled;
        }

        [Fact]
        public void Start_AddsOnePropertyPerMappedTargetAndReportsThePaletteFailure()
        {
            // Start-up still registers 11 properties even though the palette fails and its error
            // is printed.
            Assert.Equal(11, Properties.Value.Count);
            string text = CommandLineText.ToString();
            Assert.Contains("SyleVia loading started.\n", text);
            Assert.Contains("SyleVia Initialization Error [", text);
        }

        [Fact]
        public void CustomProp_IsEnabledForItsComponentTypeAndGivesTheMappedValue()
        {
            IDynamicProperty2 spec = Named("Spec").Single();
            ComObject solid = Entity("A2");

            // The solid A2 is enabled for Spec through its group's data block. The line B1 is in
            // no group and is disabled.
            Assert.Equal(1, Enabled(spec, solid));
            // All three Tag properties are disabled for this component.
            Assert.Equal(new[] { 0, 0, 0 }, Named("Tag").Select(p => Enabled(p, solid)));
            Assert.Equal(0, Enabled(spec, Entity("B1")));
            object value = null;
            // value is passed by ref and overwritten by each query.
            spec.GetCurrentValueData(solid, ref value);
            Assert.Equal("CS150", value);
            Named("LineNumber").Single().GetCurrentValueData(solid, ref value);
            Assert.Equal("L-100", value);

            // An edit of the group's data shows at the next query of the same entity.
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                ((Entity)tr.GetObject(new ObjectId((IntPtr)Entity("A1").ObjectID), OpenMode.ForWrite)).XData = new ResultBuffer
                    { new TypedValue(1001, "AT_COMP"), new TypedValue(1002, "{"), new TypedValue(1000, "SPC"), new TypedValue(1000, "CS300"), new TypedValue(1002, "}") };
                tr.Commit();
            }
            spec.GetCurrentValueData(solid, ref value);
            Assert.Equal("CS300", value);
        }

        [Fact]
        public void SR_DeleteProxy_ErasesProxyEntitiesAndObjectsAndCountsThem()
        {
            // Runs the built JalbeZo.dll in the console host instead of in this process.
            var host = new ConsoleHost { Plugin = ConsoleHost.Output("001_JalbeZo", "JalbeZo.dll") };
            string drawing = host.Drawing("proxy.json", @"{ ""entities"": [ { ""class"": ""AcDbProxyEntity"" }, { ""class"": ""AcDbLine"" } ],
  ""dictionaries"": [ { ""key"": ""P1"", ""class"": ""AcDbProxyObject"" },
    { ""key"": ""D"", ""entries"": [ { ""key"": ""P2"", ""class"": ""AcDbProxyObject"" }, { ""key"": ""X"", ""data"": [[1,""a""]] } ] } ] }");

            // The second run finds nothing left to erase, and QSAVE writes the drawing back to its
            // file.
            string output = host.Run(drawing, "SR_DeleteProxy", "SR_DeleteProxy", "QSAVE");

            // The nested P2 is counted along with P1, which makes two proxy objects.
            Assert.Contains("1 proxy entities and 2 proxy objects erased.\nCommand: SR_DeleteProxy\n\n0 proxy entities and 0 proxy objects erased.", output);
            string saved = File.ReadAllText(drawing);
            Assert.DoesNotContain("AcDbProxy", saved);
            Assert.Contains("AcDbLine", saved);
            // The xrecord X in the same dictionary as P2 is kept.
            Assert.Contains("AcDbXrecord", saved);
        }

        [Fact]
        public void SR_Register_APExportApp_WritesTheLoadEntryAndUnregisterRemovesIt()
        {
            var host = new ConsoleHost { Plugin = ConsoleHost.Output("001_JalbeZo", "JalbeZo.dll") };
            string drawing = host.Drawing("empty.json", "{}");
            // The host keeps the registry as files under its folder, one values.xml per key.
            string entry = Path.Combine(host.Folder, ".mono/registry/CurrentUser/software/autodesk/autocad/r24.3/acad-7101:409/applications/sr_apexportapp/values.xml");

            // The entry is read before unregistering, because unregistering deletes it.
            host.Run(drawing, "SR_Register_APExportApp");
            string values = File.ReadAllText(entry);
            host.Run(drawing, "SR_Unregister_APExportApp");

            Assert.Contains("<value name=\"LOADCTRLS\"\ntype=\"int\">14</value>", values);
            Assert.Contains("<value name=\"MANAGED\"\ntype=\"int\">1</value>", values);
            Assert.Contains("type=\"string\">" + host.Plugin + "</value>", values);
            Assert.Contains("<value name=\"DESCRIPTION\"\ntype=\"string\">SR_APExportApp</value>", values);
            // Unregistering removes the key's values file.
            Assert.False(File.Exists(entry));
        }
    }
}
