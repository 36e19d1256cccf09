/*
 * Checks that SR_AutoPLANT turns the loose primitives of the sample drawing into solids (or, for
 * BOLT, a line and a circle) on SR_-prefixed layers. The test runs the command and QSAVE through a
 * ConsoleHost backed by a local UsageService, then reads the saved JSON back. For each row of
 * Expected it checks how many entities are on the layer, their class, text fragments of their
 * rounded serialized form, and sample points carried through the solid's TransformBy matrices.
 * Mismatches are gathered so that one failure lists every broken layer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SyleVia.Tests
{
    /// <summary>
    /// PrimitiveDrawing.json: one loose entity of each of the 14 AutoPLANT primitive classes, each on
    /// a layer named after its class, and a few second cases on layers of their own. SR_AutoPLANT
    /// draws each from its DXF data on SR_&lt;layer&gt;.
    /// </summary>
    public class PrimitiveTests
    {
        /// <summary>
        /// Shared prefix of the circle-based fragments below, so the cylinder, torus and extruded
        /// rows spell it the same way.
        /// </summary>
        const string Circle = "CreateFromCurves(CIRCLE(";

        /// <summary>Layer; fragments of the drawn entities (numbers to 3 places); local → world points through the TransformBy ops.</summary>
        static readonly (string Layer, string[] Ops, double[][] Map)[] Expected =
        {
            ("CYLINDER", new[] { "ExtrudeAlongPath(AcDbRegion{" + Circle + "(0,0,0),(0,0,1),", ",25,0,6.283))}, Line((0,0,0),(0,0,300)), 0)" },
                new[] { new double[] { 0, 0, 0, 100, 0, 0 }, new double[] { 0, 0, 300, 400, 0, 0 } }),
            ("TORUS", new[] { "CreateRevolvedSolid(AcDbRegion{" + Circle + "(650,0,0),(0,1,0),", ",50,0,6.283))}, (500,0,0), (0,0,1), 1.571, 0," }, null),
            ("CONE", new[] { "CreateFrustum(200, 50, 50, 30)" },
                new[] { new double[] { 0, 0, -100, 0, 500, 0 }, new double[] { 0, 0, 100, 0, 700, 0 } }),
            ("BOX", new[] { "CreateBox(100, 60, 200)" },
                new[] { new double[] { 0, 0, -100, 0, 1000, 0 }, new double[] { 0, 0, 100, 200, 1000, 0 }, new double[] { 50, 0, 0, 100, 1050, 0 } }),
            ("SPHERE", new[] { "CreateSphere(100)" }, new[] { new double[] { 0, 0, 0, 100, 200, 300 } }),
            ("DOME", new[] { "Revolve(AcDbRegion{CreateFromCurves(Line((0,0,0),(250,0,0))", "Line((0,500,0),(0,0,0)))}, (0,0,0), (1,0,0), 6.283)" },
                new[] { new double[] { 0, 0, 0, 0, 1500, 0 }, new double[] { 250, 0, 0, 0, 1750, 0 } }),
            ("BOLT", new[] { "\"class\":\"AcDbLine\"", "\"start\":[0,2000,0],\"end\":[0,2050,0]", "\"class\":\"AcDbCircle\"", "\"center\":[0,2060,0]", "\"radius\":10" }, null),
            ("DUCT", new[] { "ExtrudeAlongPath(AcDbRegion{CreateFromCurves(Line((-100,50,0),(100,50,0))", "Line((0,0,0),(0,0,1000)), 0)" },
                new[] { new double[] { 0, 0, 0, 0, 3000, 0 }, new double[] { 0, 0, 1000, 1000, 3000, 0 }, new double[] { 100, 0, 0, 0, 3100, 0 } }),
            ("EXTRUDED", new[] { "ExtrudeAlongPath(AcDbRegion{" + Circle + "(0,4000,0),(1,0,0),", ",20,0,6.283))}, SPLINE((0,4000,0),(500,4000,0)), 0)" }, null),
            ("REPAD", new[] { "CreateFrustum(130, 60, 60, 60)", "CreateFrustum(130, 50, 50, 50)", "CreateFrustum(60, 65, 65, 65)", "CreateFrustum(60, 25, 25, 25)" },
                new[] { new double[] { 0, 0, 0, 0, 5000, 0 }, new double[] { 0, 1, 0, 1, 5000, 0 }, new double[] { 0, 0, 1, 0, 5000, 1 } }),
            ("REVOLVED", new[] { "CreateRevolvedSolid(AcDbRegion{CreateFromCurves(POLYLINE((100,5500,0),(150,5500,0),(150,5500,50),(100,5500,50),closed))}, (0,5500,0), (0,0,100), 6.283, 0," }, null),
            ("MITER", new[] { "CreateFrustum(600, 25, 25, 25)", "Slice(Plane((0.052,6000,0),(1,0,0)), False)", "Slice(Plane((299.948,6000,0),(-0.707,-0.707,0)), False)" },
                new[] { new double[] { 0, 0, -150, 0, 6000, 0 }, new double[] { 0, 0, 150, 300, 6000, 0 } }),
            ("RTORUS", new[] { "Revolve(AcDbRegion{CreateFromCurves(Line((170,0,-20),(230,0,-20))", ", (0,0,0), (0,0,1), 1.571)" },
                new[] { new double[] { 200, 0, 0, 200, 7000, 0 }, new double[] { 0, 200, 0, 0, 7200, 0 } }),
            ("SQ2RD", new[] { "CreateBox(120, 100, 300)" },
                new[] { new double[] { 0, 0, -150, 0, 8000, 0 }, new double[] { 0, 0, 150, 0, 8000, 300 }, new double[] { 60, 0, 0, 60, 8000, 150 } }),
            // Second cases: a dome of height 0 is a hemisphere along its normal; geometry type 0 reads
            // width and height too; a polygon profile swept along an elliptical arc.
            ("DOME0", new[] { "Line((0,0,0),(100,0,0))" },
                new[] { new double[] { 0, 0, 0, 0, 9000, 0 }, new double[] { 100, 0, 0, 0, 9000, 100 } }),
            ("SQ2RD0", new[] { "CreateBox(120, 100, 300)" }, null),
            ("EXTRUDED2", new[] { "CreateFromCurves(POLYLINE((390,10000,-10),(410,10000,-10),(410,10000,10),(390,10000,10),closed))",
                "SPLINE((400,10000,0),(369.552,10076.537,0),(282.843,10141.421,0),(153.073,10184.776,0),(0,10200,0)), 0)" }, null),
        };

        /// <summary>Rounds every number in the text to 3 places.</summary>
        static string Round(string text) => Regex.Replace(text, @"-?\d+(\.\d+)?(E[-+]?\d+)?", m =>
        {
            // The pattern also takes a leading minus and an exponent, so "-1.5E-05" parses whole
            // and rounds to 0.
            double d = Math.Round(double.Parse(m.Value, CultureInfo.InvariantCulture), 3);
            // -0.0 equals 0, so this swaps it for a plain 0 and never prints "-0"; 6.28318 prints
            // as 6.283.
            return (d == 0 ? 0 : d).ToString(CultureInfo.InvariantCulture);
        });

        [Fact]
        public void SR_AutoPLANT_DrawsEachLoosePrimitiveFromItsDxfData()
        {
            var host = new ConsoleHost();
            JObject dwg;
            using (var usage = new UsageService())
            {
                host.UsageUrl = usage.BaseUrl;
                // The license key, settings (level and DeleteOld) and time key are written into
                // the host's app folder before any command runs.
                host.AppFile("Settings/LicenseKeyFile.txt", "KEY1");
                host.AppFile("System/SR_Settings.json", "{\"AutoPLANTLevel\":\"Level2\",\"DeleteOld\":true}");
                host.AppFile("Scripts/TimeKey.txt", "0123456789");
                // 100 units are credited to the key so the command is not refused for lack of
                // units.
                usage.GiveUnits("KEY1", 100);
                string drawing = host.Drawing("primitives.json", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PrimitiveDrawing.json")));
                // QSAVE writes the result back to the drawing path, which is then parsed as the
                // outcome.
                host.Run(drawing, "SR_AutoPLANT", "QSAVE");
                dwg = JObject.Parse(File.ReadAllText(drawing));
            }

            // None of the source entities, whose classes begin with AT_, may survive the run.
            Assert.DoesNotContain(dwg["entities"], e => ((string)e["class"]).StartsWith("AT_"));
            var faults = new System.Collections.Generic.List<string>();
            // Faults are collected rather than asserted at once, so a single run reports every
            // failing layer.
            Action<bool, string> check = (ok, fault) => { if (!ok) faults.Add(fault); };
            foreach (var (layer, ops, map) in Expected)
            {
                var drawn = dwg["entities"].Where(e => (string)e["layer"] == "SR_" + layer).ToArray();
                // Entities are serialized compactly and joined by newlines, then numbers are
                // rounded; escaped quotes inside string values are removed entirely so fragments
                // can be matched without them.
                string text = Round(string.Join("\n", drawn.Select(e => e.ToString(Formatting.None)))).Replace("\\\"", "");
                // BOLT is drawn as two entities, a line and a circle, and every other layer as
                // exactly one.
                check(drawn.Length == (layer == "BOLT" ? 2 : 1), layer + " drawn " + drawn.Length + ":\n" + text);
                check(layer == "BOLT" || drawn.All(e => (string)e["class"] == "AcDb3dSolid"), text);
                foreach (string op in ops)
                    check(text.Contains(op), layer + " lacks " + op + " in\n" + text);
                // A null map falls back to an empty array, so no points are checked for that
                // layer.
                foreach (double[] m in map ?? new double[0][])
                {
                    double[] p = { m[0], m[1], m[2] };
                    // Only TransformBy ops are applied, taken unrounded from the first drawn
                    // entity in their listed order; with none, the point stays local.
                    foreach (string t in (drawn.FirstOrDefault()?["ops"] ?? new JArray()).Select(o => (string)o).Where(o => o.StartsWith("TransformBy(")))
                    {
                        // Skips the 13 characters of "TransformBy([" and drops the closing "])",
                        // which is 15 characters in all, leaving comma-separated matrix entries.
                        double[] x = t.Substring(13, t.Length - 15).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        // Treats the entries as a row-major matrix and uses the first three rows
                        // of four, p'[r] = x[4r]·p0 + x[4r+1]·p1 + x[4r+2]·p2 + x[4r+3]; a pure
                        // shift with x[3]=100 sends (0,0,0) to (100,0,0).
                        p = Enumerable.Range(0, 3).Select(r => x[4 * r] * p[0] + x[4 * r + 1] * p[1] + x[4 * r + 2] * p[2] + x[4 * r + 3]).ToArray();
                    }
                    for (int i = 0; i < 3; i++)
                        check(Math.Abs(p[i] - m[3 + i]) < 1e-6, $"{layer}: ({m[0]},{m[1]},{m[2]}) goes to ({string.Join(",", p)})");
                }
            }
            // One assertion reports all collected faults, separated by blank lines.
            Assert.True(faults.Count == 0, string.Join("\n\n", faults));
        }
    }
}
