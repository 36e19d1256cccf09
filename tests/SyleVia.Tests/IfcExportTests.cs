/*
 * Exports SR_Component lists to IFC4X1 STEP files with SR_IFC_IFCExport and checks the written
 * text with regular expressions instead of reading it back as a model. Comp and G build components
 * whose graphics all carry the layer PIPE-LAYER and a red colour, so styles and layer assignments
 * can be counted. Export writes to a temporary file and returns its text, and Entities and Refs
 * turn that text into a map from labels to bodies so references between entities can be followed.
 * AssertClosedOutwardBreps walks each faceted brep down to its point coordinates and checks the
 * winding of every face.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SyleVia.IFCManager;
using Xbim.Common.Step21;
using Xbim.Ifc;
using Xbim.IO;
using Xunit;

namespace SyleVia.Tests
{
    public class IfcExportTests
    {
        /// <summary>
        /// Short helpers, so the component literals below stay readable.
        /// </summary>
        static SR_GeomProperty P(string name, SR_PropertyType type, object value) => new SR_GeomProperty(name, type, value);
        static SR_Point3D Pt(double x, double y, double z) => new SR_Point3D(x, y, z);
        static SR_Vector3D V(double x, double y, double z) => new SR_Vector3D(x, y, z);

        static SR_Graphic G(string type, params SR_GeomProperty[] props)
        {
            var all = props.ToList();
            // Every graphic gets the same layer and a red colour, so every styled shape is red and
            // every layered shape shares the one PIPE-LAYER assignment.
            all.Add(P("LAYER", SR_PropertyType.SR_DT_String, "PIPE-LAYER"));
            all.Add(P("COLOR", SR_PropertyType.SR_DT_Color, new SR_DT_Color(255, 0, 0)));
            return new SR_Graphic(type, all.ToDictionary(p => p.Name));
        }

        /// <summary>
        /// Each component has four properties, of type string, double, point and int, so the
        /// property set shows how each value type is written. The component type is always
        /// "Piping".
        /// </summary>
        static SR_Component Comp(string @class, string label, params SR_Graphic[] graphics)
        {
            var props = new Dictionary<string, SR_Property>
            {
                ["LongDescription"] = new SR_Property("LongDescription", label, SR_PropertyType.SR_DT_String, "General"),
                ["Size"] = new SR_Property("Size", 2.5, SR_PropertyType.SR_DT_Double, "General"),
                ["Origin"] = new SR_Property("Origin", Pt(1, 2, 3), SR_PropertyType.SR_DT_Point3D, "General"),
                ["Count"] = new SR_Property("Count", 4, SR_PropertyType.SR_DT_Int, "General"),
            };
            return new SR_Component("Piping", @class, label, Pt(0, 0, 0), graphics.ToList(), props);
        }

        static string Export(params SR_Component[] comps)
        {
            // A random file name keeps exports apart, and the file is deleted once its text has
            // been read.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ifc");
            SR_IFC_IFCExport.ExportSRComps(comps.ToList(), file, "Plant A");
            string text = File.ReadAllText(file);
            File.Delete(file);
            return text;
        }

        static string Line(string text, string entity, string containing) =>
            text.Split('\n').Single(l => l.Contains("=" + entity + "(") && l.Contains(containing));

        /// <summary>Each entity of a STEP text by its label: "#5" gives "IFCDIRECTION((1.,0.,0.))".</summary>
        static Dictionary<string, string> Entities(string text) =>
            Regex.Matches(text, @"^(#\d+)=(.*);$", RegexOptions.Multiline).Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value);

        /// <summary>
        /// Gives the references in the order they are written, so an index picks an attribute by
        /// position.
        /// </summary>
        static string[] Refs(string body) => Regex.Matches(body, @"#\d+").Cast<Match>().Select(m => m.Value).ToArray();

        /// <summary>
        /// Asserts that no face loop of a faceted brep repeats a point and that each loop, by the
        /// right-hand rule, faces away from the middle of its solid; gives each brep's points.
        /// </summary>
        static List<double[][]> AssertClosedOutwardBreps(string text)
        {
            // Brep, shell, face, bound, loop and point are reached through the first reference at
            // each step, and coordinates are parsed with the invariant culture because STEP writes
            // "." decimals.
            var e = Entities(text);
            var breps = new List<double[][]>();
            foreach (string brep in e.Keys.Where(k => e[k].StartsWith("IFCFACETEDBREP(")))
            {
                // For each face of the shell's first reference, this goes to the face's first
                // bound, then to its loop, and turns every point of the loop into an array of x, y
                // and z.
                var loops = Refs(e[Refs(e[brep])[0]]).Select(face => Refs(e[Refs(e[Refs(e[face])[0]])[0]]).Select(pt => Regex.Matches(e[pt], @"-?[\d.]+(E-?\d+)?")
                    .Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray()).ToArray()).ToArray();
                // Every loop's points together, with repeats; their mean stands for the middle of
                // the solid.
                var all = loops.SelectMany(l => l).ToArray();
                foreach (var loop in loops)
                {
                    // Two points whose coordinate differences add up to less than 1e-6 count as
                    // the same, so a loop that repeats a point fails here.
                    Assert.DoesNotContain(loop, p => loop.Count(q => p.Zip(q, (a, b) => Math.Abs(a - b)).Sum() < 1e-6) > 1);
                    // Newell's method: summing over the loop's edges gives a normal whose
                    // direction follows the loop's winding.
                    var n = new double[3];
                    for (int i = 0; i < loop.Length; i++)
                        for (int k = 0; k < 3; k++)
                            n[k] += (loop[i][(k + 1) % 3] - loop[(i + 1) % loop.Length][(k + 1) % 3]) * (loop[i][(k + 2) % 3] + loop[(i + 1) % loop.Length][(k + 2) % 3]);
                    // The dot product of that normal with the vector from the solid's mean to the
                    // loop's mean must be positive, which means the face points outward.
                    Assert.True(Enumerable.Range(0, 3).Sum(k => n[k] * (loop.Average(p => p[k]) - all.Average(p => p[k]))) > 0);
                }
                // The points of each brep are returned, so callers can check where they lie.
                breps.Add(all);
            }
            return breps;
        }

        /// <summary>A mitred cylinder of radius 2 along X whose end is cut at 45 degrees.</summary>
        static SR_Graphic Mitred() => G("SR_MITEREDCYLINDER", P("MITEREDCYLINDER_STARTPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)),
            P("MITEREDCYLINDER_ENDPOINT", SR_PropertyType.SR_DT_Point3D, Pt(10, 0, 0)), P("MITEREDCYLINDER_RADIUS", SR_PropertyType.SR_DT_Double, 2.0),
            P("MITEREDCYLINDER_STARTVECTOR", SR_PropertyType.SR_DT_Vector3D, V(1, 0, 0)), P("MITEREDCYLINDER_ENDVECTOR", SR_PropertyType.SR_DT_Vector3D, V(1, 0, 1)));

        [Fact]
        public void ExportSRComps_WritesOneElementPerComponentWithShapesStyleLayerAndProperties()
        {
            // Six components, one per IFC class rule and shape kind; the valve has two graphics,
            // which makes seven graphics in all.
            string text = Export(
                Comp("PIPE", "Pipe 1", G("ST_CYLINDER", P("START_POINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)),
                    P("END_POINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 100)), P("RADIUS", SR_PropertyType.SR_DT_Double, 5.0))),
                Comp("ELBOW", "Elbow 1", G("SR_TORUS", P("TORUS_TUBESTARTPOINT", SR_PropertyType.SR_DT_Point3D, Pt(50, 0, 0)),
                    P("TORUS_CENTERPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)), P("TORUS_STARTAXIS", SR_PropertyType.SR_DT_Vector3D, V(1, 0, 0)),
                    P("TORUS_NORMAL", SR_PropertyType.SR_DT_Vector3D, V(0, 0, 1)), P("TORUS_TUBESTARTRADIUS", SR_PropertyType.SR_DT_Double, 5.0),
                    P("TORUS_SWEEPNGLLE", SR_PropertyType.SR_DT_Double, 1.5), P("TORUS_STARTANGLLE", SR_PropertyType.SR_DT_Double, 0.5))),
                Comp("GATE VALVE", "Valve 1",
                    G("SR_SPHERE", P("SPHERE_CENTERPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)), P("SPHERE_RADIUS", SR_PropertyType.SR_DT_Double, 3.0),
                        P("SPHERE_NORMAL", SR_PropertyType.SR_DT_Vector3D, V(0, 0, 1))),
                    G("SR_BOX", P("BOX_BASEPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)), P("BOX_TOPPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 10)),
                        P("BOX_BASEWIDTH", SR_PropertyType.SR_DT_Double, 4.0), P("BOX_BASELENGTH", SR_PropertyType.SR_DT_Double, 4.0),
                        P("BOX_TOPWIDTH", SR_PropertyType.SR_DT_Double, 4.0), P("BOX_TOPLENGTH", SR_PropertyType.SR_DT_Double, 4.0),
                        P("BOX_REFVEC", SR_PropertyType.SR_DT_Vector3D, V(1, 0, 0)))),
                Comp("CONCENTRIC REDUCER", "Reducer 1", G("SR_CONE", P("CONE_BASEPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)),
                    P("CONE_APEXPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 20)), P("CONE_BASERADIUS", SR_PropertyType.SR_DT_Double, 6.0),
                    P("CONE_APEXRADIUS", SR_PropertyType.SR_DT_Double, 4.0))),
                Comp("FLANGE", "Flange 1", Mitred()),
                Comp("VESSEL", "Head 1", G("SR_DOME", P("DOME_CENTERPOINT", SR_PropertyType.SR_DT_Point3D, Pt(0, 0, 0)),
                    P("DOME_NORMAL", SR_PropertyType.SR_DT_Vector3D, V(0, 0, 1)), P("DOME_RADIUS", SR_PropertyType.SR_DT_Double, 10.0),
                    P("DOME_HEIGHT", SR_PropertyType.SR_DT_Double, 5.0))));

            Assert.StartsWith("ISO-10303-21;", text);
            Assert.Contains("FILE_SCHEMA(('IFC4X1'));", text);
            // The project's GlobalId is 22 characters of the IFC base-64 alphabet, and its name is
            // the one given to ExportSRComps.
            Assert.Matches(@"=IFCPROJECT\('[0-9A-Za-z_$]{22}',\$,'Plant A',", text);
            // The segment's attributes end with two references (placement and representation)
            // followed by two unset values.
            Assert.Matches(@",#\d+,#\d+,\$,\$\);$", Line(text, "IFCPIPESEGMENT", "'Pipe 1'"));
            // The class follows the component name: ELBOW and REDUCER become fittings, VALVE a
            // valve, FLANGE a fastener and VESSEL a pipe segment.
            Line(text, "IFCPIPEFITTING", "'Elbow 1'");
            Line(text, "IFCVALVE", "'Valve 1'");
            Line(text, "IFCPIPEFITTING", "'Reducer 1'");
            Line(text, "IFCFASTENER", "'Flange 1'");
            Line(text, "IFCPIPESEGMENT", "'Head 1'");
            foreach (string shape in new[] { "IFCEXTRUDEDAREASOLID", "IFCSWEPTDISKSOLID", "IFCCSGSOLID", "IFCREVOLVEDAREASOLID" })
                Assert.Contains("=" + shape + "(", text);
            // Box, cone and mitred cylinder are written as faceted breps, while the other shapes
            // use the solids listed above.
            Assert.Equal(3, Regex.Matches(text, "=IFCFACETEDBREP\\(").Count);
            // One styled item per graphic: seven, counting both of the valve's.
            Assert.Equal(7, Regex.Matches(text, "=IFCSTYLEDITEM\\(").Count);
            // Red 255 is written as 1. on the 0 to 1 scale IFC uses.
            Assert.Contains("=IFCCOLOURRGB($,1.,0.,0.);", text);
            // One shape representation per component, which holds all of that component's items.
            Assert.Equal(6, Regex.Matches(text, "=IFCSHAPEREPRESENTATION\\(").Count);
            // one layer for all items that share a name; the dome is styled but not layered
            Assert.Matches(@"=IFCPRESENTATIONLAYERASSIGNMENT\('PIPE-LAYER',\$,\((#\d+,){5}#\d+\),\$\);", text);
            // One property set per component.
            Assert.Equal(6, Regex.Matches(text, "=IFCPROPERTYSET\\(").Count);
            Assert.Contains("'Size',$,IFCNUMERICMEASURE(2.5),$", text);
            // A point property has no numeric form, so it is written as text.
            Assert.Contains("'Origin',$,IFCTEXT('Point3D (x=1, y=2, z=3)'),$", text);
            Assert.Contains("'LongDescription',$,IFCTEXT('Valve 1'),$", text);
            // an integer property has no value case: it is written without a nominal value
            Assert.Contains("=IFCPROPERTYSINGLEVALUE('Count',$,$,$);", text);
            var e = Entities(text);
            // Six placements with no parent, one per element.
            Assert.Equal(6, e.Values.Count(v => Regex.IsMatch(v, @"^IFCLOCALPLACEMENT\(\$,#\d+\)$")));
            // the torus sweeps over its trimmed range; the dome's profile turns about its own X axis
            Assert.EndsWith(",0.5,2.)", e.Values.Single(v => v.StartsWith("IFCSWEPTDISKSOLID(")));
            // The revolved solid's third reference is its axis placement, and that placement's
            // second reference is the axis direction.
            Assert.Equal("IFCDIRECTION((1.,0.,0.))", e[Refs(e[Refs(e.Values.Single(v => v.StartsWith("IFCREVOLVEDAREASOLID(")))[2]])[1]]);
            // box, cone and mitred cylinder; the mitred ends stay on the cylinder
            Assert.All(AssertClosedOutwardBreps(text)[2], p => Assert.Equal(4, p[1] * p[1] + p[2] * p[2], 6));
        }

        [Fact]
        public void MiteredPipeTest_WritesAClosedOutwardShellOnTheCylinder()
        {
            // A new empty model in the IFC4X1 schema; Xbim requires the transaction below before
            // entities are added.
            var model = IfcStore.Create(new XbimEditorCredentials { EditorsOrganisationName = "", ApplicationDevelopersName = "" }, XbimSchemaVersion.Ifc4x1, XbimStoreType.EsentDatabase);
            using (var txn = model.BeginTransaction("Pipe"))
            {
                // Builds the mesh straight into the model, without going through ExportSRComps.
                SR_IFC_MiteredPipeTest.GetMiteredPipeAsMesh(model, Mitred());
                txn.Commit();
            }
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ifc");
            // The .ifc extension makes SaveAs write STEP text, which the brep check reads.
            model.SaveAs(file);
            // Single requires exactly one brep, and all of its points must lie on the cylinder.
            Assert.All(AssertClosedOutwardBreps(File.ReadAllText(file)).Single(), p => Assert.Equal(4, p[1] * p[1] + p[2] * p[2], 6));
            File.Delete(file);
        }

        [Fact]
        public void GetIFCClass_ValveWinsOverFittingAndNonPipingTakesItsTag()
        {
            // The class text holds both VALVE and TEE, and the component is marked as equipment
            // with a Tag.
            var comp = Comp("VALVE TEE", "Long text");
            comp.Type = "Equipment";
            comp.Properties["Tag"] = new SR_Property("Tag", "V-101", SR_PropertyType.SR_DT_String, "General");
            var plain = Comp("NOZZLE", "Nozzle text");
            plain.Type = "Nozzle";

            string text = Export(comp, plain);

            // The element is a valve named by its Tag, not by its long description.
            Line(text, "IFCVALVE", "'V-101'");
            // The nozzle has no Tag, so its element is named by its class, NOZZLE.
            Line(text, "IFCPIPESEGMENT", "'NOZZLE'");
        }

        [Fact]
        public void ExportSRComps_UnknownGraphicIsLoggedAndLeavesAnElementWithoutShape()
        {
            // The exporter logs to this fixed file in the temp folder, so its last line belongs to
            // this export.
            string log = Path.Combine(Path.GetTempPath(), "debug_log.txt");
            string text = Export(Comp("FLANGE", "Odd 1", G("SR_RTORUS")));

            // All attributes after the name are unset, so the element has no placement and no
            // shape.
            Assert.EndsWith("'Odd 1',$,$,$,$,$,$);", Line(text, "IFCFASTENER", "'Odd 1'"));
            Assert.Equal("SR_RTORUS", File.ReadLines(log).Last());
        }
    }
}
