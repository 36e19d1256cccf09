/*
 * Turns component groups read from the drawing into the SR_Component records the IFC writer takes.
 * Each group gets a flat property bag whose keys are dotted names such as General.*, P3D.*,
 * Line.*, AP.*, Port:<name>.* and Support.*, with absent values skipped. When requested, the
 * part's body is approximated as cylinders between its port locations, sized from nominal
 * diameters. Nominal diameter, end-connection and extended-data lookups are wrapped, so a missing
 * entry drops one property instead of stopping the conversion.
 */
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;
using FenteRix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalbeZo
{
    public static class SR_IFC_ConversionHelper
    {
        /// <summary>
        /// Convert SR_CompGroups into SR_Components.
        /// Adds properties and, optionally, cylinder graphics.
        /// </summary>
        public static List<SR_Component> MapToComponents(
            IEnumerable<SR_CompGroup> groups,
            bool buildGraphics = true)
        {
            var list = new List<SR_Component>();
            // A null input gives an empty list rather than an exception; null entries inside it
            // are skipped one at a time.
            if (groups == null) return list;

            foreach (var g in groups)
            {
                if (g == null) continue;

                var comp = new SR_Component
                {
                    Type = MapCompTypeName(g.CompType),
                    // Equipment has no AP class (no AT_COMP); its Plant 3D class stands in.
                    Class = g.APClass ?? g.P3DClass,
                    Name = g.Name,
                    InsPoint = ToSR(DefaultInsPoint(g)),
                    Graphics = new List<SR_Graphic>(),
                    Properties = new Dictionary<string, SR_Property>()
                };

                // ---------------- AP core ----------------
                AddProp(comp, "General.Name", g.Name, SR_PropertyType.SR_DT_String, "General");
                // AddProp drops null and blank values. An equipment group with no AP class gets no
                // General.Class entry, even though Class above fell back to P3DClass.
                AddProp(comp, "General.Class", g.APClass, SR_PropertyType.SR_DT_String, "General");
                AddProp(comp, "General.CompTypeRaw", g.CompType, SR_PropertyType.SR_DT_String, "General");
                AddProp(comp, "General.MappedType", comp.Type, SR_PropertyType.SR_DT_String, "General");
                AddProp(comp, "General.P3DClass", g.P3DClass, SR_PropertyType.SR_DT_String, "General");
                AddProp(comp, "General.Layer", g.Layer, SR_PropertyType.SR_DT_String, "General");
                AddProp(comp, "General.ColorIndex", g.ColorIndex, SR_PropertyType.SR_DT_Int, "General");
                AddProp(comp, "General.LineNumber", g.LineNumber, SR_PropertyType.SR_DT_String, "General");
                AddProp(comp, "General.Spec", g.APSpec, SR_PropertyType.SR_DT_String, "General");
                // Equipment carries no AT_COMP, so it has no AP origin.
                if (g.CompType != "Equipment")
                    AddProp(comp, "General.APOrigin", ToSR(g.APOrigin), SR_PropertyType.SR_DT_Point3D, "General");
                AddProp(comp, "General.InsertionPnt", ToSR(g.InsertionPnt), SR_PropertyType.SR_DT_Point3D, "General");

                // Optional AP extras (guarded)
                TryAddExtDataStr(comp, g, "LONG_DESCR", "LongDescription");
                // The Bolt.* and LongDescription properties are written only when AT_EXTDATA holds
                // the key with a non-blank or non-zero value; lookup errors are swallowed.
                TryAddExtDataDbl(comp, g, "BOLT_DIA", "Bolt.BOLT_DIA");
                TryAddExtDataDbl(comp, g, "BOLT_LEN", "Bolt.BOLT_LENGTH");
                TryAddExtDataDbl(comp, g, "QTY_PERSET", "Bolt.BOLT_QUANTITY");

                // ---------------- Dictionaries ----------------
                CopyDictAsProps(comp, g.P3DProps, "P3D");
                // The export library names a non-piping element from its "Tag" property.
                if (comp.Properties.TryGetValue("P3D.Tag", out SR_Property tag)) comp.Properties["Tag"] = tag;
                // Each key is prefixed, so key K becomes P3D.K, Line.K or AP.K and identical keys
                // from different dictionaries stay apart.
                CopyDictAsProps(comp, g.P3DLineProps, "Line");
                CopyDictAsProps(comp, g.APProps, "AP");

                // ---------------- Ports ----------------
                if (g.APPorts != null && g.APPorts.Length > 0)
                {
                    // Port names are joined in stored order, e.g. S1 and S2 give 'S1;S2', which
                    // records which port comes first.
                    AddProp(comp, "Ports.Order", string.Join(";", g.APPorts),
                            SR_PropertyType.SR_DT_String, "Ports");

                    foreach (var p in g.APPorts)
                    {
                        Point3d loc = g.GetAPPortP3DData(p, "LOC");

                        double nd = SafeGetND(g, p);
                        string ec = SafeGetEC(g, p);

                        // Each port gets its own property group, e.g. Port:S1.LOC, Port:S1.ND and
                        // Port:S1.EC.
                        string grp = "Port:" + p;
                        AddProp(comp, grp + ".LOC", ToSR(loc), SR_PropertyType.SR_DT_Point3D, grp);

                        // A failed ND lookup comes back as 0, so ND is written only when a
                        // positive size was found.
                        if (nd > 0) AddProp(comp, grp + ".ND", nd, SR_PropertyType.SR_DT_Double, grp);
                        if (!string.IsNullOrWhiteSpace(ec)) AddProp(comp, grp + ".EC", ec, SR_PropertyType.SR_DT_String, grp);
                    }

                    if (buildGraphics)
                    {
                        // With two or more ports, the main run is a cylinder between the first two
                        // ports. Each further port gets a branch cylinder from the middle of that
                        // run.
                        if (g.APPorts.Length >= 2)
                        {
                            var p0 = g.GetAPPortP3DData(g.APPorts[0], "LOC");
                            var p1 = g.GetAPPortP3DData(g.APPorts[1], "LOC");

                            double nd0 = SafeGetND(g, g.APPorts[0]);
                            double nd1 = SafeGetND(g, g.APPorts[1]);

                            // The radius is half the mean of the positive diameters, with a floor
                            // of 0.001. ND 4 and 2 give 1.5, ND 4 and 0 give 2, and no sizes give
                            // 0.05 from the 0.1 fallback.
                            double mainR = Math.Max(0.001, AvgPositive(nd0, nd1) * 0.5);
                            TryAddCylinderGraphic(comp, p0, p1, mainR, g);

                            Point3d mid = Midpoint(p0, p1);
                            for (int i = 2; i < g.APPorts.Length; i++)
                            {
                                var pt = g.GetAPPortP3DData(g.APPorts[i], "LOC");
                                double nd = SafeGetND(g, g.APPorts[i]);
                                // A branch without its own size uses three quarters of the main
                                // radius; a main radius of 1.5 gives 1.125.
                                double r = Math.Max(0.001, nd > 0 ? nd * 0.5 : mainR * 0.75);
                                TryAddCylinderGraphic(comp, mid, pt, r, g);
                            }
                        }
                        else
                        {
                            // With a single port, the cylinder runs from the AP origin to that
                            // port, using a radius of 0.05 when the port has no size.
                            var p0 = g.GetAPPortP3DData(g.APPorts[0], "LOC");
                            double nd0 = SafeGetND(g, g.APPorts[0]);
                            double r = Math.Max(0.001, nd0 > 0 ? nd0 * 0.5 : 0.05);
                            // If the port sits on the AP origin, the cylinder would have zero
                            // length and no graphic is added.
                            TryAddCylinderGraphic(comp, g.APOrigin, p0, r, g);
                        }
                    }
                }

                // ---------------- Support points ----------------
                if (g.APSuppPnts != null)
                {
                    foreach (var p in g.APSuppPnts)
                    {
                        // Support points become properties only, never graphics.
                        Point3d loc = g.GetAPPntLoc(p);
                        AddProp(comp, "Support." + p + ".LOC", ToSR(loc),
                                SR_PropertyType.SR_DT_Point3D, "Support");
                    }
                }

                list.Add(comp);
            }

            return list;
        }

        private static string MapCompTypeName(string compTypeRaw)
        {
            // Known type names get a fixed casing; anything else, null included, passes through
            // unchanged.
            if (string.Equals(compTypeRaw, "Piping", StringComparison.OrdinalIgnoreCase)) return "Piping";
            if (string.Equals(compTypeRaw, "Equipment", StringComparison.OrdinalIgnoreCase)) return "Equipment";
            if (string.Equals(compTypeRaw, "Nozzle", StringComparison.OrdinalIgnoreCase)) return "Nozzle";
            if (string.Equals(compTypeRaw, "Structural", StringComparison.OrdinalIgnoreCase)) return "Structural";
            return compTypeRaw;
        }

        private static Point3d DefaultInsPoint(SR_CompGroup g)
        {
            var ins = g.InsertionPnt;
            // An insertion point exactly at the origin is treated as unset, so a part really
            // placed at the origin falls back to APOrigin; equipment has none (no AT_COMP).
            if (!ins.IsEqualTo(Point3d.Origin) || g.CompType == "Equipment") return ins;
            return g.APOrigin;
        }

        private static SR_Point3D ToSR(Point3d p) => new SR_Point3D(p.X, p.Y, p.Z);

        /// <summary>
        /// Any exception while reading ND becomes 0.0, which every caller treats as no size.
        /// </summary>
        private static double SafeGetND(SR_CompGroup g, string portName)
        {
            try { return g.GetAPPortDData(portName, "ND"); }
            catch { return 0.0; }
        }

        private static string SafeGetEC(SR_CompGroup g, string portName)
        {
            try { return g.GetAPPortSData(portName, "EC"); }
            catch { return null; }
        }

        private static double AvgPositive(double a, double b)
        {
            // Averages only the positive inputs: (3, 0) gives 3 and (0, 0) gives the 0.1 default.
            if (a > 0 && b > 0) return 0.5 * (a + b);
            if (a > 0) return a;
            if (b > 0) return b;
            return 0.1;
        }

        private static Point3d Midpoint(Point3d a, Point3d b)
            => new Point3d(0.5 * (a.X + b.X), 0.5 * (a.Y + b.Y), 0.5 * (a.Z + b.Z));

        private static void TryAddCylinderGraphic(SR_Component comp, Point3d start, Point3d end, double radius, SR_CompGroup src)
        {
            // Points that coincide within the default Point3d tolerance would give a degenerate
            // cylinder, so nothing is added.
            if (start.IsEqualTo(end)) return;

            // An ST_CYLINDER graphic is described by five named arguments: endpoints, radius,
            // layer, and an RGB colour converted from the group's colour index.
            var args = new Dictionary<string, SR_GeomProperty>
            {
                ["START_POINT"] = new SR_GeomProperty("START_POINT", SR_PropertyType.SR_DT_Point3D, ToSR(start)),
                ["END_POINT"] = new SR_GeomProperty("END_POINT", SR_PropertyType.SR_DT_Point3D, ToSR(end)),
                ["RADIUS"] = new SR_GeomProperty("RADIUS", SR_PropertyType.SR_DT_Double, radius),
                ["LAYER"] = new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, src.Layer),
                ["COLOR"] = new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(src.ColorIndex)),
            };

            comp.Graphics.Add(new SR_Graphic("ST_CYLINDER", args));
        }

        private static void CopyDictAsProps(SR_Component comp, Dictionary<string, object> dict, string prefix)
        {
            if (dict == null) return;

            foreach (var kvp in dict)
            {
                string name = prefix + "." + kvp.Key;

                (object coerced, SR_PropertyType ptype) = CoerceValue(kvp.Value);

                // Null values are skipped, but unlike AddProp this keeps empty strings.
                if (coerced is null)
                    continue;

                comp.Properties[name] = new SR_Property(name, coerced, ptype, prefix);
            }
        }

        private static (object value, SR_PropertyType type) CoerceValue(object v)
        {
            // The type paired with null is never used, because callers drop null values.
            if (v == null) return (null, SR_PropertyType.SR_DT_String);

            switch (v)
            {
                case double d: return (d, SR_PropertyType.SR_DT_Double);
                // Floats are widened to double so they share the SR_DT_Double type.
                case float f: return ((double)f, SR_PropertyType.SR_DT_Double);
                case int i: return (i, SR_PropertyType.SR_DT_Int);
                case short s: return (s, SR_PropertyType.SR_DT_Short);
                case string s: return (s, SR_PropertyType.SR_DT_String);
                case Point3d p: return (ToSR(p), SR_PropertyType.SR_DT_Point3D);
                case Vector3d vec: return (new SR_Vector3D(vec.X, vec.Y, vec.Z), SR_PropertyType.SR_DT_Vector3D);
                // Any other value is stored as its ToString text.
                default: return (v.ToString(), SR_PropertyType.SR_DT_String);
            }
        }

        private static void AddProp(SR_Component comp, string name, object value, SR_PropertyType type, string group)
        {
            if (value == null) return;
            // Blank strings count as missing too; non-string values such as 0 are still written.
            if (value is string s && string.IsNullOrWhiteSpace(s)) return;

            // Indexer assignment, so a repeated name overwrites the earlier entry instead of
            // throwing.
            comp.Properties[name] = new SR_Property(name, value, type, group);
        }

        private static void TryAddExtDataStr(SR_Component comp, SR_CompGroup g, string key, string outName)
        {
            try
            {
                string v = g.GetAPDictStr("AT_EXTDATA", key);
                if (!string.IsNullOrWhiteSpace(v))
                    comp.Properties[outName] = new SR_Property(outName, v, SR_PropertyType.SR_DT_String, "AP.EXTDATA");
            }
            catch { }
        }

        private static void TryAddExtDataDbl(SR_Component comp, SR_CompGroup g, string key, string outName)
        {
            try
            {
                double v = g.GetAPDictDouble("AT_EXTDATA", key);
                // A value of zero is treated as not set, so the property is left out.
                if (Math.Abs(v) > double.Epsilon)
                    comp.Properties[outName] = new SR_Property(outName, v, SR_PropertyType.SR_DT_Double, "AP.EXTDATA");
            }
            catch { }
        }
    }
}
