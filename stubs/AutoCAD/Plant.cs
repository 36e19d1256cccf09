// Stand-in for the AutoCAD Plant 3D .NET API (Autodesk.ProcessPower.*): requests are recorded, stored data answers, parts are built from the request.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.ACPUtils;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PnP3dDataLinks;
using Autodesk.ProcessPower.PnP3dEquipment;
using Autodesk.ProcessPower.PnP3dObjects;
using Newtonsoft.Json.Linq;

namespace Autodesk.ProcessPower.ACPUtils
{
    public enum Units
    {
        Inch = 1
    }
}

namespace Autodesk.ProcessPower.AcPp3dObjectsUtils
{
    /// <summary>Project units follow the working drawing's INSUNITS (1 = inch).</summary>
    public static class ProjectUnits
    {
        private static int Current { get { Database db = HostApplicationServices.WorkingDatabase; return db == null ? 1 : (int)db.Insunits; } }
        public static int CurrentLinearUnit { get { return Current; } }
        public static int CurrentNDUnit { get { return Current; } }
    }
}

namespace Autodesk.ProcessPower.DataObjects
{
    public class PnPRow
    {
        internal Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal string m_table;
        internal int m_id;
        internal PnPRow(string table) { m_table = table; }
        public int RowId { get { return m_id; } }
        public object this[string column]
        {
            get { object v; return m_values.TryGetValue(column, out v) ? v : null; }
            set { m_values[column] = value; }
        }
    }

    public class PnPRowCollection
    {
        private PnPDatabase m_db;
        internal List<PnPRow> m_rows = new List<PnPRow>();
        internal PnPRowCollection(PnPDatabase db) { m_db = db; }
        public void Add(PnPRow row)
        {
            if (row.m_id == 0)
            {
                row.m_id = ++m_db.m_lastRow;
            }
            m_rows.Add(row);
        }
    }

    public class PnPTable
    {
        private string m_name;
        private PnPRowCollection m_rows;
        internal PnPTable(PnPDatabase db, string name) { m_name = name; m_rows = new PnPRowCollection(db); }
        public PnPRowCollection Rows { get { return m_rows; } }
        public PnPRow NewRow() { return new PnPRow(m_name); }
        /// <summary>Filter of "Column"='value' terms joined by AND.</summary>
        public PnPRow[] Select(string filter)
        {
            MatchCollection terms = Regex.Matches(filter ?? "", "\"?(\\w+)\"?\\s*=\\s*'((?:[^']|'')*)'");
            // Only "Column"='value' terms are matched, as invariant-culture strings, and are
            // joined by AND. This stub ignores any other part of the filter, such as OR or a
            // numeric comparison. The Plant 3D project database evaluates the whole where clause.
            return m_rows.m_rows.Where(r => terms.Cast<Match>().All(m => Convert.ToString(r[m.Groups[1].Value], CultureInfo.InvariantCulture) == m.Groups[2].Value.Replace("''", "'"))).ToArray();
        }
    }

    public class PnPTableCollection
    {
        private PnPDatabase m_db;
        internal SortedDictionary<string, PnPTable> m_tables = new SortedDictionary<string, PnPTable>(StringComparer.OrdinalIgnoreCase);
        internal PnPTableCollection(PnPDatabase db) { m_db = db; }
        public PnPTable this[string name]
        {
            get
            {
                PnPTable t;
                if (!m_tables.TryGetValue(name, out t))
                {
                    m_tables[name] = t = new PnPTable(m_db, name);
                }
                return t;
            }
        }
    }

    /// <summary>The project data of one drawing: rows, links of entities to rows, relationships.</summary>
    public class PnPDatabase
    {
        internal int m_lastRow;
        private PnPTableCollection m_tables;
        internal Dictionary<long, int> m_links = new Dictionary<long, int>();
        internal List<string[]> m_relations = new List<string[]>();
        internal PnPDatabase() { m_tables = new PnPTableCollection(this); }
        public PnPTableCollection Tables { get { return m_tables; } }
        public PnPRow GetRow(int rowId) { return m_tables.m_tables.Values.SelectMany(t => t.Rows.m_rows).FirstOrDefault(r => r.RowId == rowId); }

        internal int Link(DBObject o, string table)
        {
            int id;
            if (!m_links.TryGetValue(o.Handle.Value, out id))
            {
                PnPRow row = Tables[table].NewRow();
                Tables[table].Rows.Add(row);
                m_links[o.Handle.Value] = id = row.RowId;
            }
            return id;
        }

        internal JObject Save()
        {
            return new JObject
            {
                ["rows"] = new JArray(m_tables.m_tables.Values.SelectMany(t => t.Rows.m_rows).Select(r => new JObject
                {
                    ["id"] = r.RowId, ["table"] = r.m_table, ["values"] = new JObject(r.m_values.Select(p => new JProperty(p.Key, p.Value == null || p.Value is string || p.Value.GetType().IsPrimitive ? JToken.FromObject(p.Value ?? "") : p.Value.ToString())))
                })),
                ["links"] = new JObject(m_links.Select(p => new JProperty(p.Key.ToString("X"), p.Value))),
                ["relations"] = new JArray(m_relations.Select(r => new JArray(r)))
            };
        }

        internal void Load(JObject o, Dictionary<string, ObjectId> map)
        {
            foreach (JObject r in (o["rows"] ?? new JArray()).OfType<JObject>())
            {
                PnPRow row = new PnPRow((string)r["table"] ?? "EngineeringItems") { m_id = (int)r["id"] };
                foreach (JProperty p in (r["values"] as JObject ?? new JObject()).Properties())
                {
                    row[p.Name] = ((JValue)p.Value).Value;
                }
                Tables[row.m_table].Rows.Add(row);
                m_lastRow = Math.Max(m_lastRow, row.m_id);
            }
            foreach (JProperty p in (o["links"] as JObject ?? new JObject()).Properties())
            {
                ObjectId id;
                if (map.TryGetValue(DrawingFile.K(p.Name), out id)) m_links[id.Handle.Value] = (int)p.Value;
            }
            m_relations.AddRange((o["relations"] ?? new JArray()).Select(r => r.Select(v => (string)v).ToArray()));
        }
    }
}

namespace Autodesk.ProcessPower.DataLinks
{
    public class UnableToLinkException : Exception
    {
        internal UnableToLinkException() { }
    }

    /// <summary>Links entities to rows of the working drawing's project data.</summary>
    public class DataLinksManager
    {
        internal DataLinksManager() { }
        private static PnPDatabase Pnp { get { return HostApplicationServices.WorkingDatabase.Pnp; } }
        public PnPDatabase GetPnPDatabase() { return Pnp; }
        public int FindAcPpRowId(ObjectId id) { int r; return Pnp.m_links.TryGetValue(id.Handle.Value, out r) ? r : 0; }
        public LinkedList<int> GetRelatedRowIds(string relationshipType, string role1, int rowId1, string role2)
        {
            string id1 = rowId1.ToString(CultureInfo.InvariantCulture);
            return new LinkedList<int>(Pnp.m_relations.Where(r => r[0] == relationshipType).Select(r =>
                r[1] == role1 && r[2] == id1 && r[3] == role2 ? r[4] : r[3] == role1 && r[4] == id1 && r[1] == role2 ? r[2] : null).Where(s => s != null).Select(int.Parse));
        }
        public void Relate(string relationshipType, string role1, int rowId1, string role2, int rowId2)
        {
            Pnp.m_relations.Add(new[] { relationshipType, role1, rowId1.ToString(CultureInfo.InvariantCulture), role2, rowId2.ToString(CultureInfo.InvariantCulture) });
        }
        public void Unrelate(string relationshipType, string role1, int rowId1, string role2, int rowId2)
        {
            string a = rowId1.ToString(CultureInfo.InvariantCulture), b = rowId2.ToString(CultureInfo.InvariantCulture);
            Pnp.m_relations.RemoveAll(r => r[0] == relationshipType && (r[1] == role1 && r[2] == a && r[3] == role2 && r[4] == b || r[1] == role2 && r[2] == b && r[3] == role1 && r[4] == a));
        }
        public void SetProperties(ObjectId id, StringCollection names, StringCollection values)
        {
            DBObject o = id.Obj;
            if (o == null)
            {
                throw new UnableToLinkException();
            }
            PnPRow row = Pnp.GetRow(Pnp.Link(o, o.GetRXClass().Name.Replace("AcPpDb3d", "")));
            for (int i = 0; i < names.Count && i < values.Count; i++)
            {
                row[names[i]] = values[i];
            }
        }
    }
}

namespace Autodesk.ProcessPower.ProjectManager
{
    public class Project
    {
        private DataLinksManager m_dlm = new DataLinksManager();
        internal static readonly Dictionary<string, string> s_variables = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal Project() { }
        public DataLinksManager DataLinksManager { get { return m_dlm; } }
        public void GetProjectVariable(string name, out string value) { s_variables.TryGetValue(name, out value); value = value ?? ""; }
    }

    public class ProjectPartCollection
    {
        private Dictionary<string, Project> m_parts = new Dictionary<string, Project>(StringComparer.OrdinalIgnoreCase);
        internal ProjectPartCollection() { }
        public Project this[string name]
        {
            get
            {
                Project p;
                if (!m_parts.TryGetValue(name, out p))
                {
                    m_parts[name] = p = name.Equals("Piping", StringComparison.OrdinalIgnoreCase) ? new Autodesk.ProcessPower.P3dProjectParts.PipingProject() : new Project();
                }
                return p;
            }
        }
    }
}

namespace Autodesk.ProcessPower.P3dProjectParts
{
    public class PipingProject : Autodesk.ProcessPower.ProjectManager.Project
    {
        public PipingProject() { }
    }
}

namespace Autodesk.ProcessPower.PlantInstance
{
    public class PlantProject
    {
        internal PlantProject() { }
        private Autodesk.ProcessPower.ProjectManager.ProjectPartCollection m_parts = new Autodesk.ProcessPower.ProjectManager.ProjectPartCollection();
        public Autodesk.ProcessPower.ProjectManager.ProjectPartCollection ProjectParts { get { return m_parts; } }
    }

    public class PlantApplication
    {
        internal PlantApplication() { }
        private static PlantProject s_project = new PlantProject();
        public static PlantProject CurrentProject { get { return s_project; } }
    }
}

namespace Autodesk.ProcessPower.PnP3dDataLinks
{
    public class DataLinksManager3d
    {
        internal DataLinksManager3d() { }
        internal DataLinksManager m_dlm;
        public static DataLinksManager3d Get3dManager(DataLinksManager dlm) { return new DataLinksManager3d { m_dlm = dlm }; }
    }
}

namespace Autodesk.ProcessPower.P3dUI
{
    public class UISettings
    {
        private static string s_line, s_size, s_spec;
        public UISettings() { }
        public string CurrentLineNumber { get { return s_line; } set { s_line = value; } }
        public string CurrentSize { get { return s_size; } set { s_size = value; } }
        public string CurrentSpec { get { return s_spec; } set { s_spec = value; } }
    }
}

namespace Autodesk.ProcessPower.PartsRepository
{
    public class NominalDiameter
    {
        public NominalDiameter() { }
        public NominalDiameter(double value) { Value = value; }
        public NominalDiameter(string units, double value) { Units = units; Value = value; }
        public double Value { get; set; }
        public string Units { get; set; }
        public Units EUnits
        {
            get { return IsInch ? ACPUtils.Units.Inch : (ACPUtils.Units)4; }
            set { Units = value == ACPUtils.Units.Inch ? "in" : "mm"; }
        }
        private bool IsInch { get { return Units != null && (Units.Equals("in", StringComparison.OrdinalIgnoreCase) || Units == "\""); } }
        /// <summary>Value and units, e.g. 6" or 150mm.</summary>
        public override string ToString() { return Value.ToString(CultureInfo.InvariantCulture) + (IsInch ? "\"" : Units ?? ""); }
        internal static NominalDiameter Parse(string text)
        {
            Match m = Regex.Match(text ?? "", @"^\s*([-+0-9.eE]+)\s*(.*)$");
            double v;
            if (!m.Success || !double.TryParse(m.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return null;
            string u = m.Groups[2].Value.Trim();
            return new NominalDiameter(u == "\"" ? "in" : u.Length == 0 ? null : u, v);
        }
    }

    public class PartSizeProperties
    {
        internal Dictionary<string, object> m_props = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal PartSizeProperties() { NominalDiameter = new NominalDiameter(); }
        public NominalDiameter NominalDiameter { get; set; }
        public string Name { get; set; }
        public string Spec { get; set; }
        public string Type { get; set; }
        public object PropValue(string propName) { object v; return m_props.TryGetValue(propName, out v) ? v : null; }
        public void SetPropValue(string propName, object value) { m_props[propName] = value; }
        public override string ToString()
        {
            return "Part(Type=" + Type + ",Spec=" + Spec + ",Name=" + Name + ",ND=" + NominalDiameter + string.Concat(m_props.Select(p => "," + p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture))) + ")";
        }
    }

    public class NonSpecPart : PartSizeProperties
    {
        public NonSpecPart() { }
    }

    public class SpecPart : PartSizeProperties
    {
        internal SpecPart() { }
    }

    public class PartSizePropertiesCollection : IEnumerable
    {
        internal List<PartSizeProperties> m_items = new List<PartSizeProperties>();
        public PartSizePropertiesCollection() { }
        public void Add(PartSizeProperties item) { m_items.Add(item); }
        public int Count { get { return m_items.Count; } }
        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
    }

    public class SpecPartReader
    {
        private List<SpecPart> m_parts;
        private int m_i = -1;
        internal SpecPartReader(List<SpecPart> parts) { m_parts = parts; }
        public bool Next() { return ++m_i < m_parts.Count; }
        public SpecPart Current { get { return m_parts[m_i]; } }
    }

    /// <summary>Every spec holds every part type; a request is answered with one part built from it.</summary>
    public class SpecManager
    {
        private static SpecManager s_manager = new SpecManager();
        public static SpecManager GetSpecManager() { return s_manager; }
        /// <summary>
        /// In this stub any non-empty spec name and part type count as present. Plant 3D looks the
        /// part type up in the named spec.
        /// </summary>
        public bool HasType(string specName, string partType) { return !string.IsNullOrEmpty(specName) && !string.IsNullOrEmpty(partType); }

        internal static string RecordId(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).ToString();
            }
        }

        /// <summary>
        /// This stub reads no spec. Each call yields exactly one part, built from the request's
        /// names and values, so the same request always gives the same SizeRecordId. Plant 3D
        /// returns the spec's matching parts, which can be none or many.
        /// </summary>
        public SpecPartReader SelectParts(string specName, string partType, StringCollection propNames, StringCollection propValues)
        {
            SpecPart p = new SpecPart { Spec = specName, Type = partType, Name = partType };
            for (int i = 0; i < propNames.Count && i < propValues.Count; i++)
            {
                p.SetPropValue(propNames[i], propValues[i]);
            }
            NominalDiameter nd = NominalDiameter.Parse(Convert.ToString(p.PropValue("NominalDiameter"), CultureInfo.InvariantCulture)) ?? new NominalDiameter();
            p.NominalDiameter = nd;
            p.SetPropValue("NominalDiameter", nd.Value);
            p.SetPropValue("NominalUnit", nd.Units);
            p.SetPropValue("MatchingPipeOd", nd.Value);
            p.SetPropValue("PartFamilyLongDesc", partType);
            p.SetPropValue("PartSizeLongDesc", partType + " " + nd);
            p.SetPropValue("SizeRecordId", RecordId(specName + "|" + partType + "|" + string.Join("|", propValues.Cast<string>())));
            return new SpecPartReader(new List<SpecPart> { p });
        }
    }
}

namespace Autodesk.ProcessPower.PnP3dObjects
{
    /// <summary>A Plant 3D part: its settings and the calls made on it are recorded.</summary>
    public class Part : Entity
    {
        internal Point3d m_pos;
        internal Part() { }
        internal override string RxName { get { return "AcPpDb3d" + GetType().Name; } }
        internal override IEnumerable<Point3d> Points() { return new[] { m_pos }; }
        internal override Matrix3d EcsCore { get { return Matrix3d.Displacement(m_pos.GetAsVector()); } }
        internal override void Transform(Matrix3d m) { m_pos = m_pos.TransformBy(m); Record("TransformBy", m); }
        internal override void Save(JObject o) { o["position"] = Json.P(m_pos); }
        internal override void Load(JObject o) { m_pos = Json.P(o["position"]); }
        internal T Set<T>(string name, T value) { Record(name, value); return value; }
    }

    public class Pipe : Part
    {
        private Point3d m_end;
        private double m_od;
        public Pipe() { }
        public Point3d StartPoint { get { return m_pos; } set { m_pos = Set("StartPoint", value); } }
        public Point3d EndPoint { get { return m_end; } set { m_end = Set("EndPoint", value); } }
        public double OuterDiameter { get { return m_od; } set { m_od = Set("OuterDiameter", value); } }
        internal override IEnumerable<Point3d> Points() { return new[] { m_pos, m_end }; }
        internal override void Save(JObject o) { base.Save(o); o["end"] = Json.P(m_end); o["outerDiameter"] = m_od; }
        internal override void Load(JObject o) { base.Load(o); m_end = Json.P(o["end"]); m_od = (double?)o["outerDiameter"] ?? 0; }
    }

    public class PipeInlineAsset : Part
    {
        private ObjectId m_symbol;
        public PipeInlineAsset() { }
        public ObjectId SymbolId { get { return m_symbol; } set { m_symbol = Set("SymbolId", value); } }
        public Point3d Position { get { return m_pos; } set { m_pos = Set("Position", value); } }
        /// <summary>
        /// The call is only recorded. In this stub the axes are neither stored nor applied to the
        /// part, unlike Plant 3D, which orients the asset.
        /// </summary>
        public void SetOrientation(Vector3d xAxis, Vector3d zAxis) { Record("SetOrientation", xAxis, zAxis); }
    }

    public class Connector : Part
    {
        private double m_offsetTol, m_slopeTol;
        public Connector() { }
        public double OffsetTolerance { get { return m_offsetTol; } set { m_offsetTol = Set("OffsetTolerance", value); } }
        public double SlopeTolerance { get { return m_slopeTol; } set { m_slopeTol = Set("SlopeTolerance", value); } }
        public Point3d Position { get { return m_pos; } set { m_pos = Set("Position", value); } }
        /// <summary>
        /// The sub-part is only recorded, through its ToString text. This stub keeps no list of
        /// sub-parts on the connector.
        /// </summary>
        public void AddSubPart(SubPart subPart) { Record("AddSubPart", subPart); }
        /// <summary>
        /// The call is only recorded. In this stub the axes are neither stored nor applied to the
        /// connector.
        /// </summary>
        public void SetOrientation(Vector3d xAxis, Vector3d zAxis) { Record("SetOrientation", xAxis, zAxis); }
    }

    public class Equipment : Part
    {
        internal Equipment() { }
    }

    public class SubPart
    {
        private PartSizeProperties m_part = new NonSpecPart();
        internal SubPart() { }
        public PartSizeProperties PartSizeProperties { get { return m_part; } }
        internal virtual string Extra { get { return ""; } }
        public override string ToString() { return GetType().Name + "(" + m_part + Extra + ")"; }
    }

    public class BlockSubPart : SubPart
    {
        public BlockSubPart() { }
        public ObjectId SymbolId { get; set; }
        internal override string Extra { get { return ",Symbol=" + SymbolId.Handle; } }
    }

    public class BoltSetSubPart : SubPart
    {
        public BoltSetSubPart() { }
        public double Length { get; set; }
        internal override string Extra { get { return ",Length=" + Tol.F(Length); } }
    }

    public class WeldSubPart : SubPart
    {
        public WeldSubPart() { }
        public double Width { get; set; }
        internal override string Extra { get { return ",Width=" + Tol.F(Width); } }
    }

    public class Port
    {
        private Point3d m_pos;
        internal Port(Point3d pos) { m_pos = pos; }
        public Point3d Position { get { return m_pos; } }
    }

    public class PortCollection : IEnumerable
    {
        internal PortCollection() { }
        internal List<Port> m_ports = new List<Port>();
        public IEnumerator GetEnumerator() { return m_ports.GetEnumerator(); }
    }

    public class ContentManager
    {
        private static ContentManager s_manager = new ContentManager();
        public static ContentManager GetContentManager() { return s_manager; }
        /// <summary>The part's symbol: a block named after its type, spec and size, made on first request.</summary>
        public ObjectId GetSymbol(PartSizeProperties part, Database db)
        {
            // In this stub the symbol is an empty block, created once per sanitized name. It takes
            // no geometry from the part's content, unlike the Plant 3D content manager, which
            // supplies the part's symbol.
            string name = Regex.Replace("PnP_" + part.Type + "_" + part.Spec + "_" + part.NominalDiameter, "[^A-Za-z0-9_.-]", "_");
            if (!db.m_blockTable.Has(name))
            {
                db.m_blockTable.Add(new BlockTableRecord { Name = name });
            }
            return db.m_blockTable[name];
        }
    }

    /// <summary>Adds parts to model space, records the part data on them and links them to a project row.</summary>
    public class PipingObjectAdder : IDisposable
    {
        private Database m_db;
        public PipingObjectAdder(DataLinksManager3d dlm3d, Database db) { m_db = db; }
        public void Dispose() { }

        private void AddPart(Part p, string table, IEnumerable<PartSizeProperties> parts, string what)
        {
            if (p.m_id.IsNull)
            {
                m_db.m_modelSpace.AppendEntity(p);
            }
            p.Record("PipingObjectAdder.Add", what);
            PnPRow row = m_db.Pnp.GetRow(m_db.Pnp.Link(p, table));
            foreach (PartSizeProperties part in parts.Where(x => x != null))
            {
                row["PartFamilyLongDesc"] = part.PropValue("PartFamilyLongDesc") ?? part.Type;
                row["Spec"] = part.Spec;
                row["Size"] = Convert.ToString(part.NominalDiameter);
                row["ShortDescription"] = part.PropValue("ShortDescription") ?? part.Type;
                row["PartSizeLongDesc"] = part.PropValue("PartSizeLongDesc") ?? part.Type;
                row["SizeRecordId"] = part.PropValue("SizeRecordId");
            }
        }

        public void Add(PartSizeProperties part, Equipment equipment) { AddPart(equipment, "Equipment", new[] { part }, Convert.ToString(part)); }
        public void Add(PartSizeProperties part, Pipe pipe) { AddPart(pipe, "Pipe", new[] { part }, Convert.ToString(part)); }
        public void Add(PartSizeProperties part, PipeInlineAsset asset) { AddPart(asset, "PipeInlineAsset", new[] { part }, Convert.ToString(part)); }
        public void Add(string connectionName, PartSizePropertiesCollection parts, Connector connector)
        {
            List<PartSizeProperties> l = parts == null ? new List<PartSizeProperties>() : parts.m_items;
            AddPart(connector, "Connector", l, connectionName + ": " + string.Join(", ", l));
        }
    }
}

namespace Autodesk.ProcessPower.PnP3dEquipment
{
    public class ParameterInfo
    {
        internal ParameterInfo() { }
        public string Value { get; set; }
    }

    public class ParameterInfoCollection
    {
        internal SortedDictionary<string, ParameterInfo> m_items = new SortedDictionary<string, ParameterInfo>();
        internal ParameterInfoCollection() { }
        public ParameterInfo this[string name]
        {
            get
            {
                ParameterInfo p;
                if (!m_items.TryGetValue(name, out p))
                {
                    m_items[name] = p = new ParameterInfo();
                }
                return p;
            }
        }
    }

    public class NozzleInfo
    {
        internal int m_index;
        internal string m_name;
        internal List<string> m_ops = new List<string>();
        private ParameterInfoCollection m_params = new ParameterInfoCollection();
        internal NozzleInfo() { }
        public ParameterInfoCollection Parameters { get { return m_params; } }
        public override string ToString()
        {
            return "Nozzle(" + m_index + "," + m_name + string.Concat(m_ops.Select(o => "," + o)) + string.Concat(m_params.m_items.Select(p => "," + p.Key + "=" + p.Value.Value)) + ")";
        }
        /// <summary>One catalogue row built from the request.</summary>
        public static PnPRow[] SelectFromNozzleCatalog(object nozzleRepository, string nozzleType, NominalDiameter nd, string endCondition, string pressureClass, string facing)
        {
            PnPRow r = new PnPRow("NozzleCatalog");
            r["PartFamilyLongDesc"] = nozzleType;
            r["NominalDiameter"] = nd == null ? 0 : nd.Value;
            r["NominalUnit"] = nd == null ? null : nd.Units;
            r["EndType"] = endCondition;
            r["PressureClass"] = pressureClass;
            r["Facing"] = facing;
            r["SizeRecordId"] = SpecManager.RecordId(string.Join("|", nozzleType, nd, endCondition, pressureClass, facing));
            return new[] { r };
        }
    }

    public class NozzleInfoCollection : IEnumerable
    {
        internal List<NozzleInfo> m_items = new List<NozzleInfo>();
        internal NozzleInfoCollection() { }
        public void Add(NozzleInfo n) { m_items.Add(n); }
        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
    }

    public class EquipmentType
    {
        internal string m_class;
        internal bool m_imported;
        private NozzleInfoCollection m_nozzles = new NozzleInfoCollection();
        internal EquipmentType() { }
        public bool IsImportedEquipment() { return m_imported; }
        public NozzleInfoCollection Nozzles { get { return m_nozzles; } }
    }

    public class EquipmentHelper : IDisposable
    {
        public EquipmentHelper() { }
        public void Dispose() { }
        /// <summary>
        /// In this stub the repository is a fixed string, not a catalogue object.
        /// </summary>
        public object NozzleRepository { get { return "NozzleRepository"; } }
        public EquipmentType NewImportedProjectEquipment(string className) { return new EquipmentType { m_class = className, m_imported = true }; }

        /// <summary>An equipment entity at the base point made of the given entities (not yet in the drawing).</summary>
        public Equipment CreateEquipmentEntity(EquipmentType type, ObjectId[] ids, Point3d basePoint, out PartSizeProperties equipPart)
        {
            Equipment e = new Equipment { m_pos = basePoint };
            e.Record("CreateEquipmentEntity", type.m_class, string.Join(" ", (ids ?? new ObjectId[0]).Select(i => i.Handle.ToString())), basePoint);
            equipPart = new NonSpecPart { Type = type.m_class, Name = type.m_class };
            equipPart.SetPropValue("PartFamilyLongDesc", type.m_class);
            return e;
        }

        public int NewNozzleIndex(EquipmentType type) { return type.Nozzles.m_items.Count + 1; }
        public NozzleInfo NewNozzle(EquipmentType type, int index, string name) { return new NozzleInfo { m_index = index, m_name = name }; }
        /// <summary>
        /// In this stub the part guid is only noted in the nozzle's text and is not looked up.
        /// </summary>
        public void SetNozzlePart(EquipmentType type, NozzleInfo nozzle, string guid) { nozzle.m_ops.Add("Part=" + guid); }
        public void SetNozzleLocation(EquipmentType type, NozzleInfo nozzle, int location) { nozzle.m_ops.Add("Location=" + location); }
        public void SetNozzleLocation(EquipmentType type, NozzleInfo nozzle, Point3d position, Point3d direction, double angle, Matrix3d ecs)
        {
            nozzle.m_ops.Add("Location=" + position + " Direction=" + direction + " Angle=" + Tol.F(angle) + " Ecs=" + ecs);
        }
        /// <summary>
        /// In this stub the update only records the nozzle list, drawing name and scale on the
        /// entity. It does nothing when the id is not an Equipment entity.
        /// </summary>
        public void UpdateEquipmentEntity(ObjectId id, EquipmentType type, string dwgName, double dwgScale)
        {
            Equipment e = id.Obj as Equipment;
            if (e != null)
            {
                e.Record("UpdateEquipmentEntity", string.Join(", ", type.Nozzles.m_items), dwgName, dwgScale);
            }
        }
    }
}
