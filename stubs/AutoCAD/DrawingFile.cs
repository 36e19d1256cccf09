// Stand-in for the AutoCAD .NET API: the drawing file, a JSON image of the in-memory database (real DWG can't be read here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.AutoCAD.DatabaseServices
{
    internal static class Json
    {
        internal static Point3d ToPoint(this Vector3d v) { return new Point3d(v.X, v.Y, v.Z); }
        internal static JArray P(Point3d p) { return new JArray(p.X, p.Y, p.Z); }
        internal static Point3d P(JToken t)
        {
            if (t == null || t.Type != JTokenType.Array) return Point3d.Origin;
            double[] d = t.Select(v => (double)v).ToArray();
            return new Point3d(d.Length > 0 ? d[0] : 0, d.Length > 1 ? d[1] : 0, d.Length > 2 ? d[2] : 0);
        }
        internal static Vector3d V(JToken t, Vector3d def) { return t == null ? def : P(t).GetAsVector(); }
        internal static List<Point3d> Pts(JToken t) { return t == null ? new List<Point3d>() : t.Select(P).ToList(); }

        internal static CircularArc3d TransformArc(CircularArc3d a, Matrix3d m)
        {
            Vector3d r = (a.ReferenceVector * a.Radius).TransformBy(m);
            return new CircularArc3d(a.Center.TransformBy(m), a.Normal.TransformBy(m), r, r.Length, a.StartAngle, a.EndAngle);
        }
        internal static string DescribeArc(string name, CircularArc3d a) { return name + "(" + a.Center + "," + a.Normal + "," + a.ReferenceVector + "," + Tol.F(a.Radius) + "," + Tol.F(a.StartAngle) + "," + Tol.F(a.EndAngle) + ")"; }
        internal static void SaveArc(JObject o, CircularArc3d a)
        {
            o["center"] = P(a.Center); o["normal"] = P(a.Normal.ToPoint()); o["reference"] = P(a.ReferenceVector.ToPoint());
            o["radius"] = a.Radius; o["startAngle"] = a.StartAngle; o["endAngle"] = a.EndAngle;
        }
        internal static CircularArc3d LoadArc(JObject o)
        {
            Vector3d n = V(o["normal"], Vector3d.ZAxis);
            return new CircularArc3d(P(o["center"]), n, V(o["reference"], n.GetPerpendicularVector()), (double?)o["radius"] ?? 0, (double?)o["startAngle"] ?? 0, (double?)o["endAngle"] ?? 2 * Math.PI);
        }

        /// <summary>A typed value from [code, value]; numbers take the type AutoCAD gives the group code, [x,y,z] is a point.</summary>
        internal static TypedValue TV(JToken t)
        {
            int c = (int)t[0];
            JToken v = t[1];
            object val;
            if (v == null || v.Type == JTokenType.Null) val = null;
            else if (v.Type == JTokenType.Array) val = P(v);
            else if (v.Type == JTokenType.String) val = (string)v;
            else if (v.Type == JTokenType.Boolean) val = (bool)v;
            else if (c >= 60 && c < 80 || c >= 170 && c < 180 || c >= 270 && c < 290 || c >= 370 && c < 390 || c >= 400 && c < 410 || c >= 1060 && c <= 1070) val = (short)v;
            else if (c >= 90 && c < 100 || c >= 420 && c < 430 || c >= 440 && c < 450 || c == 1071) val = (int)v;
            else if (c >= 160 && c < 170 || c >= 450 && c < 460) val = (long)v;
            else if (c >= 290 && c < 300) val = (int)v != 0;
            else val = (double)v;
            return new TypedValue(c, val);
        }
        internal static JArray TJ(TypedValue t)
        {
            object v = t.Value;
            JToken j = v is Point3d ? P((Point3d)v) : v is ObjectId ? new JValue(((ObjectId)v).Handle.ToString()) : v == null ? JValue.CreateNull() : JToken.FromObject(v);
            return new JArray(t.TypeCode, j);
        }
        internal static List<TypedValue> TVs(JToken t) { return t == null ? new List<TypedValue>() : t.Select(TV).ToList(); }
        internal static long H(JToken t)
        {
            long h;
            return t != null && long.TryParse((string)t, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h) ? h : 0;
        }

        internal static JObject SaveObject(DBObject d)
        {
            JObject o = new JObject();
            o["class"] = d.GetRXClass().Name;
            o["handle"] = d.Handle.ToString();
            Entity e = d as Entity;
            if (e != null)
            {
                o["layer"] = e.m_layer;
                o["color"] = e.m_color;
                ForeignEntity f = e as ForeignEntity;
                if (f != null)
                {
                    o["dxf"] = new JArray(f.m_dxf.Select(TJ));
                    if (f.m_list != null) o["list"] = f.m_list;
                }
                e.Save(o);
                if (e.m_ops.Count > 0) o["ops"] = new JArray(e.m_ops);
            }
            if (d.XData != null) o["xdata"] = new JArray(d.XData.m_values.Select(TJ));
            DBDictionary ext = d.m_extDict.Obj as DBDictionary;
            if (ext != null && !ext.m_erased) o["extdict"] = SaveEntries(ext);
            return o;
        }

        internal static JArray SaveEntries(DBDictionary d)
        {
            JArray a = new JArray();
            foreach (var p in d.m_map)
            {
                DBObject v = p.Value.Obj;
                if (v == null || v.m_erased || v is Group) continue;
                JObject o = new JObject { ["key"] = p.Key, ["class"] = v.GetRXClass().Name, ["handle"] = v.Handle.ToString() };
                if (v is DBDictionary) o["entries"] = SaveEntries((DBDictionary)v);
                if (v is Xrecord && ((Xrecord)v).Data != null) o["data"] = new JArray(((Xrecord)v).Data.m_values.Select(TJ));
                a.Add(o);
            }
            return a;
        }

        private static readonly Dictionary<string, Type> s_types = typeof(Entity).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(Entity)) && !t.IsAbstract && t != typeof(ForeignEntity) && t.GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            .GroupBy(t => ((Entity)Activator.CreateInstance(t, true)).GetRXClass().Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

        internal static Entity NewEntity(JObject o)
        {
            List<TypedValue> dxf = TVs(o["dxf"]);
            string cls = (string)o["class"] ?? dxf.Where(t => t.TypeCode == 0).Select(t => (string)t.Value).FirstOrDefault() ?? "AcDbLine";
            Type type;
            Entity e = s_types.TryGetValue(cls, out type) ? (Entity)Activator.CreateInstance(type, true) : new ForeignEntity { m_class = cls, m_dxf = dxf };
            ForeignEntity f = e as ForeignEntity;
            if (f != null && o["list"] != null)
            {
                f.m_list = o["list"].Type == JTokenType.Array ? string.Join("\n", o["list"].Select(l => (string)l)) : (string)o["list"];
            }
            e.m_layer = (string)o["layer"] ?? dxf.Where(t => t.TypeCode == 8).Select(t => t.Value as string).FirstOrDefault() ?? "0";
            e.m_color = (short?)o["color"] ?? dxf.Where(t => t.TypeCode == 62 && t.Value is short).Select(t => (short)t.Value).DefaultIfEmpty((short)256).First();
            e.m_ops = o["ops"] == null ? new List<string>() : o["ops"].Select(t => (string)t).ToList();
            e.Load(o);
            return e;
        }
    }

    /// <summary>Reads and writes the stand-in drawing file.</summary>
    internal static class DrawingFile
    {
        internal static Database Load(string path)
        {
            Database db = new Database();
            db.m_filename = path == null ? "" : Path.GetFullPath(path);
            // A missing or blank file gives an empty database rather than an error. AutoCAD raises
            // an error when it reads a drawing file that does not exist.
            string text = path != null && File.Exists(path) ? File.ReadAllText(path) : "";
            if (text.Trim().Length == 0)
            {
                return db;
            }
            JObject root = JObject.Parse(text);
            foreach (JToken h in root.SelectTokens("$..handle"))
            {
                db.Reserve(Json.H(h));
            }
            Dictionary<string, ObjectId> map = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
            foreach (JObject l in (root["layers"] ?? new JArray()).OfType<JObject>())
            {
                string name = (string)l["name"];
                LayerTableRecord r = db.m_layerTable.Find(name) as LayerTableRecord;
                if (r == null)
                {
                    r = new LayerTableRecord { Name = name };
                    db.Register(r, db.m_layerTable, Json.H(l["handle"]));
                    db.m_layerTable.m_ids.Add(r.Id);
                }
                r.Color = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short?)l["color"] ?? 7);
                r.IsLocked = (bool?)l["locked"] ?? false;
                r.IsFrozen = (bool?)l["frozen"] ?? false;
                r.IsPlottable = (bool?)l["plottable"] ?? true;
            }
            foreach (JToken a in root["regapps"] ?? new JArray())
            {
                AddRegApp(db, (string)a);
            }
            foreach (JObject b in (root["blocks"] ?? new JArray()).OfType<JObject>())
            {
                BlockTableRecord btr = Block(db, (string)b["name"], Json.H(b["handle"]));
                LoadEntities(db, btr, b["entities"], map);
            }
            LoadEntities(db, db.m_modelSpace, root["entities"], map);
            foreach (JObject g in (root["groups"] ?? new JArray()).OfType<JObject>())
            {
                Group grp = new Group((string)g["description"] ?? "", (bool?)g["selectable"] ?? true);
                db.Register(grp, db.m_groups, Json.H(g["handle"]));
                db.m_groups.m_map[(string)g["name"] ?? "*A" + grp.Handle] = grp.Id;
                foreach (JToken m in g["members"] ?? new JArray())
                {
                    ObjectId id;
                    if (map.TryGetValue(K((string)m), out id)) grp.Append(id);
                }
            }
            LoadEntries(db, db.m_nod, root["dictionaries"]);
            LayerTableRecord cl = db.m_layerTable.Find((string)root["clayer"] ?? "0") as LayerTableRecord;
            if (cl != null) db.m_clayer = cl.Id;
            if (root["insunits"] != null) db.m_insunits = (UnitsValue)(int)root["insunits"];
            if (root["plant"] is JObject) db.Pnp.Load((JObject)root["plant"], map);
            return db;
        }

        internal static string K(string handle) { return handle.Trim().TrimStart('0').ToUpperInvariant(); }

        private static void AddRegApp(Database db, string name)
        {
            if (!db.m_regAppTable.Has(name))
            {
                RegAppTableRecord r = new RegAppTableRecord { Name = name };
                db.Register(r, db.m_regAppTable);
                db.m_regAppTable.m_ids.Add(r.Id);
            }
        }

        private static BlockTableRecord Block(Database db, string name, long handle)
        {
            BlockTableRecord btr = db.m_blockTable.Find(name) as BlockTableRecord;
            if (btr == null)
            {
                btr = new BlockTableRecord { Name = name };
                db.Register(btr, db.m_blockTable, handle);
                db.m_blockTable.m_ids.Add(btr.Id);
            }
            return btr;
        }

        private static void LoadEntities(Database db, BlockTableRecord btr, JToken list, Dictionary<string, ObjectId> map)
        {
            foreach (JObject o in (list ?? new JArray()).OfType<JObject>())
            {
                Entity e = Json.NewEntity(o);
                db.Register(e, btr, Json.H(o["handle"]));
                btr.m_ents.Add(e.Id);
                LoadCommon(db, e, o, map);
                BlockReference br = e as BlockReference;
                if (br != null)
                {
                    br.m_block = Block(db, (string)o["block"] ?? "AT_DUMMY", 0).Id;
                    foreach (JObject a in (o["attributes"] ?? new JArray()).OfType<JObject>())
                    {
                        AttributeReference ar = new AttributeReference();
                        ar.Load(a);
                        ar.m_layer = (string)a["layer"] ?? br.m_layer;
                        db.Register(ar, br, Json.H(a["handle"]));
                        br.AttributeCollection.m_ids.Add(ar.Id);
                        LoadCommon(db, ar, a, map);
                    }
                }
            }
        }

        private static void LoadCommon(Database db, DBObject d, JObject o, Dictionary<string, ObjectId> map)
        {
            map[K((string)o["handle"] ?? d.Handle.ToString())] = d.Id;
            List<TypedValue> x = Json.TVs(o["xdata"]);
            foreach (TypedValue t in x.Where(t => t.TypeCode == 1001))
            {
                AddRegApp(db, (string)t.Value);
            }
            if (x.Count > 0) d.XData = new ResultBuffer(x);
            if (o["extdict"] != null)
            {
                DBDictionary ext = new DBDictionary();
                db.Register(ext, d);
                d.m_extDict = ext.Id;
                LoadEntries(db, ext, o["extdict"]);
            }
        }

        private static void LoadEntries(Database db, DBDictionary dict, JToken list)
        {
            foreach (JObject o in (list ?? new JArray()).OfType<JObject>())
            {
                bool isDict = o["entries"] != null || "AcDbDictionary".Equals((string)o["class"], StringComparison.OrdinalIgnoreCase);
                string cls = (string)o["class"];
                DBObject v = isDict ? new DBDictionary() : cls == null || "AcDbXrecord".Equals(cls, StringComparison.OrdinalIgnoreCase)
                    ? new Xrecord { Data = new ResultBuffer(Json.TVs(o["data"])) } : (DBObject)new ForeignObject { m_class = cls };
                db.Register(v, dict, Json.H(o["handle"]));
                dict.m_map[(string)o["key"]] = v.Id;
                if (isDict) LoadEntries(db, (DBDictionary)v, o["entries"]);
            }
        }

        internal static void Save(Database db, string path)
        {
            JObject root = new JObject();
            root["insunits"] = (int)db.m_insunits;
            LayerTableRecord cl = db.m_clayer.Obj as LayerTableRecord;
            root["clayer"] = cl == null ? "0" : cl.Name;
            root["layers"] = new JArray(db.m_layerTable.Records.OfType<LayerTableRecord>().Select(l => new JObject
            {
                ["name"] = l.Name, ["handle"] = l.Handle.ToString(), ["color"] = l.Color.ColorIndex, ["locked"] = l.IsLocked, ["frozen"] = l.IsFrozen, ["plottable"] = l.IsPlottable
            }));
            root["regapps"] = new JArray(db.m_regAppTable.Records.Select(r => r.Name));
            root["blocks"] = new JArray(db.m_blockTable.Records.OfType<BlockTableRecord>().Where(b => !b.Name.StartsWith("*")).Select(b => new JObject
            {
                ["name"] = b.Name, ["handle"] = b.Handle.ToString(), ["entities"] = new JArray(b.Entities.Select(Json.SaveObject))
            }));
            root["entities"] = new JArray(db.m_modelSpace.Entities.Select(Json.SaveObject));
            root["groups"] = new JArray(db.m_groups.m_map.Select(p => p.Value.Obj as Group).Where(g => g != null && !g.m_erased).Select(g => new JObject
            {
                ["name"] = g.Name, ["handle"] = g.Handle.ToString(), ["description"] = g.m_description, ["selectable"] = g.m_selectable,
                ["members"] = new JArray(g.GetAllEntityIds().Select(i => i.Handle.ToString()))
            }));
            root["dictionaries"] = new JArray(Json.SaveEntries(db.m_nod).Where(e => !"ACAD_GROUP".Equals((string)e["key"])));
            if (db.m_pnp != null) root["plant"] = db.m_pnp.Save();
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            StringBuilder sb = new StringBuilder();
            Write(sb, root, "");
            File.WriteAllText(path, sb.ToString());
        }

        /// <summary>Indented JSON with arrays of plain values (points, typed values) kept on one line.</summary>
        private static void Write(StringBuilder sb, JToken t, string indent)
        {
            bool flat = t is JArray && t.All(c => c is JValue || c is JArray && c.All(d => d is JValue || d is JArray && d.All(e => e is JValue)));
            if (!(t is JContainer) || flat)
            {
                sb.Append(t.ToString(Formatting.None));
                return;
            }
            string inner = indent + "  ";
            bool obj = t is JObject;
            sb.Append(obj ? "{" : "[");
            int i = 0;
            foreach (JToken c in obj ? t.Children<JProperty>().Cast<JToken>() : t.Children())
            {
                sb.Append(i++ > 0 ? ",\n" : "\n").Append(inner);
                if (obj)
                {
                    sb.Append(JsonConvert.ToString(((JProperty)c).Name)).Append(": ");
                }
                Write(sb, obj ? ((JProperty)c).Value : c, inner);
            }
            sb.Append(i > 0 ? "\n" + indent : "").Append(obj ? "}" : "]");
        }
    }
}
