/*
 * Turns one PXF component, given as a map of integer keys to string values, into a PXFComp: item
 * keys fill the component's properties, and keys 3000..3127 are grouped into 20-key blocks, one
 * PXFPointData per block, listed in ascending block order. Point and vector text goes through
 * ParsePoint3d and ParseVector3d, which throw on bad input, so a malformed position or direction
 * aborts the whole constructor. Unparseable numbers are skipped instead. A component with no GUID
 * gets a new one, and TryGetRatingFromPorts reads back the first port rating found.
 */
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace JalbeZo
{
    /// <summary>
    /// One port or end of a component, filled piece by piece while the component's keys are read;
    /// any field whose key was absent keeps its default.
    /// </summary>
    public class PXFPointData
    {
        public Point3d EndPoint { get; set; }
        public string EndType { get; set; }
        /// <summary>
        /// When non-blank, this wins over EndType in ResolvedEndType.
        /// </summary>
        public string EndTypeNew { get; set; }  // 3006
        public string Facing { get; set; }
        public double NominalSize { get; set; }
        public string Schedule { get; set; }
        public string Rating { get; set; }
        /// <summary>
        /// Null means the key was absent or not numeric; it is not treated as zero.
        /// </summary>
        public double? OutsideDia { get; set; }
        public double? InsideDia { get; set; }
        public int NodeNumber { get; set; }
        /// <summary>
        /// Null unless a direction key parsed successfully; the vector is stored as given, not
        /// normalized.
        /// </summary>
        public Vector3d? PortDir { get; set; }      // 3016 (comma-separated)
        public double? BendRadius { get; set; }

        // MISC
        // Maps to 3004 (endpoint key)
        public int EPKey { get; set; }

        /// <summary>
        /// The key is the block's base key, such as 3000 or 3020, not the individual key that
        /// created it.
        /// </summary>
        public PXFPointData(int key, Point3d pnt)
        {
            EPKey = key;
            EndPoint = pnt;
        }
        /// <summary>
        /// Preferred EndType: 3006 overrides 3001.
        /// </summary>
        public string ResolvedEndType =>
            string.IsNullOrWhiteSpace(EndTypeNew) ? (EndType ?? string.Empty) : EndTypeNew;
    }
    /// <summary>
    /// A piping component built from one key-value record, with its ports held in base-key order.
    /// </summary>
    public class PXFComp
    {
        // Parsed fields (pull by reserved keys)
        public string ClassName { get; set; }      // 2100 or 5100
        public string SpecName { get; set; }       // 2050
        public string LineNumber { get; set; }     // 2053
        public string CompGUID { get; set; }       // 2006
        public double NominalDia { get; set; }     // 2040

        // ===== Item-level reserved fields =====
        public string CompRating { get; set; }     // 2052
        public string PidType5060 { get; set; }     // 5060
        public string NozzleTag5008 { get; set; }   // 5008
        public string NozzleSpec5050 { get; set; }  // 5050
        public double? NozzleNominal5040 { get; set; }  // 5040
        public string ProcessLine5204 { get; set; } // 5204

        /// <summary>
        /// Returns the private list itself, so adding or removing through this property changes the
        /// component's ports.
        /// </summary>
        public List<PXFPointData> PointData => _points;

        private readonly List<PXFPointData> _points = new List<PXFPointData>();

        /// <summary>
        /// Build a PXFComp from a key-value map (keys are reserved keys; 3000..3127 for points).
        /// </summary>
        public PXFComp(Dictionary<int, string> comp)
        {
            // Temporary accumulator keyed by 3000, 3020, ... for each point
            var byPoint = new Dictionary<int, PXFPointData>();

            // Dictionary order is not guaranteed, so where two keys write the same property
            // (2100/5100, or the schedule keys) the one enumerated last wins.
            foreach (var kv in comp)
            {
                int key = kv.Key;
                string val = kv.Value;

                switch (key)
                {
                    // USKEY 1007 (ClassName) & 5100 (CatalogClass)
                    case 2100:
                    case 5100:
                        ClassName = val;
                        break;

                    // USKEY 1057 (SpecName)
                    case 2050:
                        SpecName = val;
                        break;

                    // USKEY 5085 (LineNumber)
                    case 2053:
                        LineNumber = val;
                        break;

                    // USKEY 1050 (Component DTXGUID) Setting this key is to import components maintaining the original Guid
                    case 2006:
                        CompGUID = val;
                        break;

                    case 5060:
                        PidType5060 = val;
                        break;

                    case 5008:
                        NozzleTag5008 = val;
                        break;

                    case 5050:
                        NozzleSpec5050 = val;
                        break;

                    case 5204:
                        ProcessLine5204 = val;
                        break;

                    // Whatever the key order, a positive 2040 value ends up in NominalDia: if 2040
                    // comes first, this check skips the overwrite; if it comes later, it replaces
                    // this value.
                    case 5040:
                        // A non-numeric 5040 leaves both NozzleNominal5040 and NominalDia
                        // unchanged.
                        if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var v5040))
                        {
                            NozzleNominal5040 = v5040;
                            if (NominalDia <= 0) NominalDia = v5040;
                        }
                        break;
                    case 2040:
                        // USKEY 1039 (Nominal)
                        if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var dia))
                        {
                            NominalDia = dia;
                        }
                        break;

                    case 2052:
                        CompRating = val;
                        break;

                    default:
                        // Catch 3000..3127 port/point group keys
                        if (key >= 3000 && key <= 3127)
                        {
                            // Rounds down to a multiple of 20. Example: key 3027 has 3027 % 20 =
                            // 7, so it belongs to the 3020 block at index 7 (node number). The
                            // range holds seven blocks, 3000 through 3120.
                            int offset = key - (key % 20); // base key like 3000, 3020, ...
                            if (!byPoint.TryGetValue(offset, out var pp))
                            {
                                // Starts at the origin, so a block with no index-0 key keeps
                                // (0,0,0) as its end point.
                                pp = new PXFPointData(offset, default(Point3d));
                                byPoint[offset] = pp;
                            }

                            // Always 0..19, because the offset removes every multiple of 20.
                            int idx = key - offset;
                            switch (idx)
                            {
                                case 0: // position
                                    // May throw FormatException, which leaves the constructor
                                    // without a result.
                                    pp.EndPoint = ParsePoint3d(val);
                                    break;
                                case 6: // EndTypeNew (override) 
                                    pp.EndTypeNew = val;
                                    break;
                                case 1: // EndType
                                    pp.EndType = val;
                                    break;
                                case 8: // facing
                                    pp.Facing = val;
                                    break;
                                case 2: // nominal
                                    // A non-numeric value breaks out early, so NominalSize stays
                                    // 0.
                                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var nominal)) break;
                                    pp.NominalSize = nominal;
                                    break;
                                // Both indices write Schedule, so when both are present the one
                                // enumerated last is kept.
                                case 11: // schedule main (11) or alt (12)
                                case 12:
                                    pp.Schedule = val;
                                    break;
                                case 13:       // rating
                                    pp.Rating = val;
                                    break;
                                case 3: // outside dia (straight bore)
                                case 23: // outside dia (bend bore)
                                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var od)) break;
                                    pp.OutsideDia = od;
                                    break;
                                case 4: // inside dia (straight bore)
                                case 24: // inside dia (bend bore)
                                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var id)) break;
                                    pp.InsideDia = id;
                                    break;
                                case 7: // node number
                                case 27:
                                    // Only integers parse here; text such as "12.0" is skipped and
                                    // NodeNumber stays 0.
                                    if (!int.TryParse(val, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n)) break;
                                    pp.NodeNumber = n;
                                    break;
                                case 16: // PortDirection (3016, direct) 
                                case 36: // PortDirection (3036, bend-alt) 
                                    pp.PortDir = ParseVector3d(val);    // Try to parse text into X,Y,Z
                                    break;
                                case 17: // BendRadius (3017, direct) 
                                case 37: // BendRadius (3037, bend-alt) 
                                    if (!double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out var r)) break;
                                    pp.BendRadius = r;
                                    break;
                            }
                        }
                        break;
                }
            }

            // Flush the accumulator into the list (respect 3000, 3020, ...)
            foreach (var p in byPoint.OrderBy(k => k.Key))
                _points.Add(p.Value);

            // Ensure a GUID exists
            if (string.IsNullOrWhiteSpace(CompGUID))
                CompGUID = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Parse "x y z" (space or comma separated) into Point3d.
        /// </summary>
        public static Point3d ParsePoint3d(string s)
        {
            // Commas become spaces and empty pieces are dropped, so "10.5, 0, -3", "10.5 0 -3" and
            // tab-separated text all give three parts. A decimal comma would be split as a
            // separator, so values must use a dot.
            var parts = s.Replace(',', ' ')
                         .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            // Two or four parts are rejected here; non-numeric parts fail on double.Parse below,
            // which also throws FormatException.
            if (parts.Length != 3)
                throw new FormatException($"Point3d requires 3 coordinates: '{s}'");

            double x = double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture);
            double y = double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            double z = double.Parse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture);
            return new Point3d(x, y, z);
        }
        /// <summary>
        /// Parse "dx dy dz" into Vector3d (for 3016/3036).
        /// </summary>
        public static Vector3d ParseVector3d(string s)
        {
            // Same splitting and failure rules as ParsePoint3d; the components are returned as
            // given, with no length check.
            var parts = s.Replace(',', ' ')
                         .Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 3)
                throw new FormatException($"Vector3d requires 3 components: '{s}'");

            double x = double.Parse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture);
            double y = double.Parse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture);
            double z = double.Parse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture);
            return new Vector3d(x, y, z);
        }
        /// <summary>
        /// Ports are in ascending base-key order, so this is the rating of the lowest-keyed port
        /// with a non-blank rating, or null if no port has one.
        /// </summary>
        public string TryGetRatingFromPorts()
        {
            var p1 = _points.FirstOrDefault(pp => !string.IsNullOrWhiteSpace(pp.Rating));
            return p1?.Rating;
        }
    }

}
