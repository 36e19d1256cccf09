// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): entities; solid modelling is recorded, not computed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Newtonsoft.Json.Linq;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct Extents3d
    {
        private Point3d m_min, m_max;
        internal Extents3d(Point3d min, Point3d max) { m_min = min; m_max = max; }
        public Point3d MinPoint { get { return m_min; } }
        public Point3d MaxPoint { get { return m_max; } }
    }

    public class Entity : DBObject
    {
        internal string m_layer = "0";
        internal short m_color = 256;
        internal List<string> m_ops = new List<string>();

        internal Entity()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            LayerTableRecord l = db == null ? null : db.m_clayer.Obj as LayerTableRecord;
            if (l != null)
            {
                m_layer = l.Name;
            }
        }

        internal override string RxName { get { return "AcDbEntity"; } }
        internal virtual string DxfName { get { return RxName.Substring(4).ToUpperInvariant(); } }
        internal virtual IEnumerable<Point3d> Points() { return new Point3d[0]; }
        internal virtual void Transform(Matrix3d m) { Record("TransformBy", m); }
        internal virtual IEnumerable<TypedValue> ExtraDxf() { return new TypedValue[0]; }
        internal virtual void Save(JObject o) { }
        internal virtual void Load(JObject o) { }
        internal virtual string Describe() { return RxName + (m_ops.Count > 0 ? "{" + string.Join("; ", m_ops) + "}" : ""); }

        /// <summary>Appends "Name(arg, ...)" to the entity's operation list.</summary>
        internal void Record(string name, params object[] args) { m_ops.Add(name + "(" + string.Join(", ", args.Select(Str)) + ")"); }

        internal static string Str(object a)
        {
            if (a == null) return "null";
            if (a is double) return Tol.F((double)a);
            if (a is Entity) return ((Entity)a).Describe();
            if (a is ObjectId) return ((ObjectId)a).Handle.ToString();
            if (a is string) return "\"" + a + "\"";
            return a.ToString();
        }

        internal List<TypedValue> DxfData()
        {
            List<TypedValue> l = new List<TypedValue> { new TypedValue(-1, m_id), new TypedValue(0, DxfName), new TypedValue(5, Handle.ToString()), new TypedValue(330, m_owner), new TypedValue(100, "AcDbEntity"), new TypedValue(8, m_layer) };
            if (m_color != 256)
            {
                l.Add(new TypedValue(62, m_color));
            }
            l.AddRange(ExtraDxf());
            return l;
        }

        internal virtual IEnumerable<string> ListLines()
        {
            yield return string.Format("{0,22}  Layer: \"{1}\"", DxfName, m_layer);
            yield return string.Format("{0,28}Space: Model space", "");
            yield return string.Format("{0,19}Handle = {1}", "", Handle.ToString().ToLowerInvariant());
            foreach (string op in m_ops)
            {
                yield return string.Format("{0,28}{1}", "", op);
            }
        }

        public string Layer { get { return m_layer; } set { m_layer = value; } }
        public int ColorIndex { get { return m_color; } set { m_color = (short)value; } }
        /// <summary>
        /// Only the color index of an assigned Color is kept, so a true color or color-book color
        /// set here is lost, unlike in AutoCAD.
        /// </summary>
        public Color Color { get { return Color.FromColorIndex(ColorMethod.ByAci, m_color); } set { m_color = value.ColorIndex; } }
        public ObjectId BlockId { get { return m_owner; } }
        public Matrix3d Ecs { get { return EcsCore; } }
        internal virtual Matrix3d EcsCore { get { return Matrix3d.Identity; } }
        /// <summary>
        /// Extents come from Points(), so most curves give a box around 65 sample points, and an
        /// entity with no points, such as any solid, region or surface here, gives a zero-size box
        /// at the origin; AutoCAD computes extents from the real geometry.
        /// </summary>
        public Extents3d GeometricExtents
        {
            get
            {
                List<Point3d> p = Points().ToList();
                if (p.Count == 0)
                {
                    p.Add(Point3d.Origin);
                }
                return new Extents3d(new Point3d(p.Min(q => q.X), p.Min(q => q.Y), p.Min(q => q.Z)), new Point3d(p.Max(q => q.X), p.Max(q => q.Y), p.Max(q => q.Z)));
            }
        }
        /// <summary>
        /// Nothing is joined here: the call is only recorded and every index of others is returned
        /// as joined, whereas AutoCAD changes this entity's geometry and returns only the indexes
        /// it could join.
        /// </summary>
        public int[] JoinEntities(Entity[] others)
        {
            Record("JoinEntities", string.Join(", ", others.Select(Str)));
            return Enumerable.Range(0, others.Length).ToArray();
        }
        /// <summary>Writes the entity's listing to the command line.</summary>
        public void List()
        {
            foreach (string line in ListLines())
            {
                CommandLine.Write(line + "\n");
            }
        }
        public void TransformBy(Matrix3d m) { Transform(m); }
    }

    /// <summary>An entity of a class this host does not define (read from a drawing): its DXF data and LIST text.</summary>
    internal class ForeignEntity : Entity
    {
        internal string m_class = "AcDbProxyEntity";
        internal List<TypedValue> m_dxf = new List<TypedValue>();
        internal string m_list;
        internal override string RxName { get { return m_class; } }
        internal override string DxfName { get { return m_class; } }
        internal override IEnumerable<Point3d> Points() { return m_dxf.Where(t => t.Value is Point3d && t.TypeCode >= 10 && t.TypeCode < 19).Select(t => (Point3d)t.Value); }
        internal override IEnumerable<TypedValue> ExtraDxf() { return m_dxf.Where(t => t.TypeCode > 0 && t.TypeCode != 5 && t.TypeCode != 8 && t.TypeCode != 62 && t.TypeCode != 330 && t.TypeCode != 100 || t.TypeCode == 100 && !"AcDbEntity".Equals(t.Value)); }
        internal override IEnumerable<string> ListLines() { return m_list == null ? base.ListLines() : m_list.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'); }
    }

    /// <summary>A non-graphic object of a class this host does not define, such as a proxy object.</summary>
    internal class ForeignObject : DBObject
    {
        internal string m_class;
        internal override string RxName { get { return m_class; } }
    }

    public class Curve : Entity
    {
        internal List<Point3d> m_pts = new List<Point3d>();
        internal bool m_closed;
        internal Curve() { }
        internal virtual Curve3d Ge() { return new PolylineCurve3d(Coll(m_closed && m_pts.Count > 0 ? m_pts.Concat(new[] { m_pts[0] }) : m_pts)); }
        internal override IEnumerable<Point3d> Points() { return Ge().GetSamplePoints(65).Select(p => p.Point); }
        internal override void Transform(Matrix3d m) { m_pts = m_pts.Select(p => p.TransformBy(m)).ToList(); }
        internal override string Describe() { return DxfName + "(" + string.Join(",", m_pts) + (m_closed ? ",closed" : "") + ")"; }
        internal override void Save(JObject o) { o["points"] = new JArray(m_pts.Select(Json.P)); o["closed"] = m_closed; }
        internal override void Load(JObject o) { m_pts = Json.Pts(o["points"]); m_closed = (bool?)o["closed"] ?? false; }
        internal virtual void SetEnds(Point3d? s, Point3d? e) { throw new Exception("eNotApplicable"); }
        public Curve3d GetGeCurve() { return Ge(); }
        public Point3d StartPoint { get { return Ge().StartPoint; } set { SetEnds(value, null); } }
        public Point3d EndPoint { get { return Ge().EndPoint; } set { SetEnds(null, value); } }
        /// <summary>
        /// For curves other than lines this stub returns the nearest of 721 sample points, so the
        /// result is approximate, whereas AutoCAD computes the exact closest point.
        /// </summary>
        public Point3d GetClosestPointTo(Point3d p, bool extend)
        {
            LinearEntity3d l = Ge() as LinearEntity3d;
            if (l != null)
            {
                Vector3d d = l.Direction;
                double t = d.Length < Tol.Eq ? 0 : (p - l.StartPoint).DotProduct(d) / d.DotProduct(d);
                return l.StartPoint + d * (extend ? t : Math.Max(0, Math.Min(1, t)));
            }
            return Ge().GetSamplePoints(721).Select(q => q.Point).OrderBy(q => q.DistanceTo(p)).First();
        }
        /// <summary>
        /// The spline is fitted through 33 sample points of the curve instead of matching it
        /// exactly as in AutoCAD.
        /// </summary>
        public Spline Spline
        {
            get
            {
                Point3dCollection c = new Point3dCollection();
                foreach (PointOnCurve3d q in Ge().GetSamplePoints(33))
                {
                    c.Add(q.Point);
                }
                return new Spline(c, 4, 0);
            }
        }
        internal static Point3dCollection Coll(IEnumerable<Point3d> pts)
        {
            Point3dCollection c = new Point3dCollection();
            foreach (Point3d p in pts)
            {
                c.Add(p);
            }
            return c;
        }
    }

    public class Line : Curve
    {
        internal Point3d m_p1, m_p2;
        internal Line() { }
        public Line(Point3d p1, Point3d p2) { m_p1 = p1; m_p2 = p2; }
        internal override string RxName { get { return "AcDbLine"; } }
        internal override Curve3d Ge() { return new LineSegment3d(m_p1, m_p2); }
        internal override void SetEnds(Point3d? s, Point3d? e) { m_p1 = s ?? m_p1; m_p2 = e ?? m_p2; }
        internal override void Transform(Matrix3d m) { m_p1 = m_p1.TransformBy(m); m_p2 = m_p2.TransformBy(m); }
        internal override string Describe() { return "Line(" + m_p1 + "," + m_p2 + ")"; }
        internal override IEnumerable<TypedValue> ExtraDxf() { return new[] { new TypedValue(100, "AcDbLine"), new TypedValue(10, m_p1), new TypedValue(11, m_p2) }; }
        internal override void Save(JObject o) { o["start"] = Json.P(m_p1); o["end"] = Json.P(m_p2); }
        internal override void Load(JObject o) { m_p1 = Json.P(o["start"]); m_p2 = Json.P(o["end"]); }
    }

    public class Arc : Curve
    {
        internal CircularArc3d m_arc = new CircularArc3d();
        internal Arc() { }
        public Arc(Point3d center, Vector3d normal, double radius, double startAngle, double endAngle)
        {
            m_arc = new CircularArc3d(center, normal, normal.GetPerpendicularVector(), radius, startAngle, endAngle);
        }
        internal override string RxName { get { return "AcDbArc"; } }
        internal override Curve3d Ge() { return m_arc; }
        internal override void Transform(Matrix3d m) { m_arc = Json.TransformArc(m_arc, m); }
        internal override string Describe() { return Json.DescribeArc(DxfName, m_arc); }
        internal override void Save(JObject o) { Json.SaveArc(o, m_arc); }
        internal override void Load(JObject o) { m_arc = Json.LoadArc(o); }
    }

    public class Circle : Curve
    {
        internal CircularArc3d m_arc = new CircularArc3d();
        internal Circle() { }
        public Circle(Point3d center, Vector3d normal, double radius) { m_arc = new CircularArc3d(center, normal, radius); }
        internal override string RxName { get { return "AcDbCircle"; } }
        internal override Curve3d Ge() { return m_arc; }
        internal override void Transform(Matrix3d m) { m_arc = Json.TransformArc(m_arc, m); }
        internal override string Describe() { return Json.DescribeArc(DxfName, m_arc); }
        internal override void Save(JObject o) { Json.SaveArc(o, m_arc); }
        internal override void Load(JObject o) { m_arc = Json.LoadArc(o); }
    }

    public class Ellipse : Curve
    {
        internal Point3d m_c;
        internal Vector3d m_n = Vector3d.ZAxis, m_maj = Vector3d.XAxis;
        internal double m_ratio = 1, m_s, m_e = 2 * Math.PI;
        public Ellipse() { }
        public Ellipse(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle) { Set(center, unitNormal, majorAxis, radiusRatio, startAngle, endAngle); }
        /// <summary>
        /// The normal is normalised and the ratio and axes go unchecked here, where AutoCAD rejects
        /// a ratio above 1 or a major axis that is not perpendicular to the normal.
        /// </summary>
        public void Set(Point3d center, Vector3d unitNormal, Vector3d majorAxis, double radiusRatio, double startAngle, double endAngle)
        {
            m_c = center; m_n = unitNormal.GetNormal(); m_maj = majorAxis; m_ratio = radiusRatio; m_s = startAngle; m_e = endAngle;
        }
        internal override string RxName { get { return "AcDbEllipse"; } }
        internal override Curve3d Ge() { return new EllipticalArc3d(m_c, m_maj, m_n.CrossProduct(m_maj), m_maj.Length, m_maj.Length * m_ratio, m_s, m_e); }
        internal override void Transform(Matrix3d m) { m_c = m_c.TransformBy(m); m_maj = m_maj.TransformBy(m); m_n = m_n.TransformBy(m).GetNormal(); }
        internal override string Describe() { return "Ellipse(" + m_c + "," + m_n + "," + m_maj + "," + Tol.F(m_ratio) + "," + Tol.F(m_s) + "," + Tol.F(m_e) + ")"; }
        internal override void Save(JObject o) { o["center"] = Json.P(m_c); o["normal"] = Json.P(m_n.ToPoint()); o["majorAxis"] = Json.P(m_maj.ToPoint()); o["ratio"] = m_ratio; o["startAngle"] = m_s; o["endAngle"] = m_e; }
        internal override void Load(JObject o) { Set(Json.P(o["center"]), Json.V(o["normal"], Vector3d.ZAxis), Json.V(o["majorAxis"], Vector3d.XAxis), (double?)o["ratio"] ?? 1, (double?)o["startAngle"] ?? 0, (double?)o["endAngle"] ?? 2 * Math.PI); }
    }

    public class Polyline : Curve
    {
        internal List<double> m_bulges = new List<double>();
        public Polyline() { }
        internal override string RxName { get { return "AcDbPolyline"; } }
        internal override string DxfName { get { return "LWPOLYLINE"; } }
        public bool Closed { get { return m_closed; } set { m_closed = value; } }
        public int NumberOfVertices { get { return m_pts.Count; } }
        /// <summary>
        /// Start and end widths are ignored and the bulge is stored but not used, so every curve
        /// query treats the segment as straight; AutoCAD keeps the widths and makes a bulged
        /// segment an arc.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) { m_pts.Insert(index, new Point3d(pt.m_x, pt.m_y, 0)); m_bulges.Insert(Math.Min(index, m_bulges.Count), bulge); }
        internal override IEnumerable<Point3d> Points() { return m_pts; }
    }

    public enum Poly3dType
    {
        SimplePoly = 0
    }

    public class Polyline3d : Curve
    {
        internal Polyline3d() { }
        public bool Closed { get { return m_closed; } set { m_closed = value; } }
        internal override IEnumerable<Point3d> Points() { return m_pts; }
        public Polyline3d(Poly3dType type, Point3dCollection vertices, bool closed) { m_pts = vertices.m_pts.ToList(); m_closed = closed; }
        internal override string RxName { get { return "AcDb3dPolyline"; } }
        internal override string DxfName { get { return "POLYLINE"; } }
    }

    public class Spline : Curve
    {
        internal Spline() { }
        internal override IEnumerable<Point3d> Points() { return m_pts; }
        /// <summary>
        /// Order and fit tolerance are only recorded, and the fit points themselves become the
        /// curve's points joined by straight segments, where AutoCAD builds a smooth spline through
        /// them.
        /// </summary>
        public Spline(Point3dCollection fitPoints, int order, double fitTolerance) { m_pts = fitPoints.m_pts.ToList(); Record("Spline", order, fitTolerance); }
        internal override string RxName { get { return "AcDbSpline"; } }
        internal override string DxfName { get { return "SPLINE"; } }
    }

    public enum PolyMeshType
    {
        SimpleMesh = 0
    }

    public class PolygonMesh : Entity
    {
        internal List<Point3d> m_pts = new List<Point3d>();
        internal int m_m, m_n;
        internal bool m_mClosed, m_nClosed;
        internal PolygonMesh() { }
        public PolygonMesh(PolyMeshType type, int m, int n, Point3dCollection vertices, bool isMClosed, bool isNClosed)
        {
            m_m = m; m_n = n; m_pts = vertices.m_pts.ToList(); m_mClosed = isMClosed; m_nClosed = isNClosed;
        }
        internal override string RxName { get { return "AcDbPolygonMesh"; } }
        internal override string DxfName { get { return "POLYLINE"; } }
        internal override IEnumerable<Point3d> Points() { return m_pts; }
        internal override void Transform(Matrix3d m) { m_pts = m_pts.Select(p => p.TransformBy(m)).ToList(); }
        internal override void Save(JObject o) { o["m"] = m_m; o["n"] = m_n; o["points"] = new JArray(m_pts.Select(Json.P)); o["mClosed"] = m_mClosed; o["nClosed"] = m_nClosed; }
        internal override void Load(JObject o) { m_m = (int?)o["m"] ?? 0; m_n = (int?)o["n"] ?? 0; m_pts = Json.Pts(o["points"]); m_mClosed = (bool?)o["mClosed"] ?? false; m_nClosed = (bool?)o["nClosed"] ?? false; }
    }

    public class DBText : Entity
    {
        internal Point3d m_pos;
        internal string m_tag;
        internal DBText() { }
        internal override string RxName { get { return "AcDbText"; } }
        internal override string DxfName { get { return "TEXT"; } }
        public string TextString { get; set; }
        internal override IEnumerable<Point3d> Points() { return new[] { m_pos }; }
        internal override void Transform(Matrix3d m) { m_pos = m_pos.TransformBy(m); }
        internal override IEnumerable<TypedValue> ExtraDxf() { return new[] { new TypedValue(10, m_pos), new TypedValue(1, TextString ?? "") }.Concat(m_tag == null ? new TypedValue[0] : new[] { new TypedValue(2, m_tag) }); }
        internal override void Save(JObject o) { o["position"] = Json.P(m_pos); o["text"] = TextString; if (m_tag != null) o["tag"] = m_tag; }
        internal override void Load(JObject o) { m_pos = Json.P(o["position"]); TextString = (string)o["text"]; m_tag = (string)o["tag"]; }
    }

    public class AttributeDefinition : DBText
    {
        internal string m_prompt;
        internal AttributeDefinition() { }
        /// <summary>
        /// The style argument is ignored here, where AutoCAD sets the text style from it.
        /// </summary>
        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style) { m_pos = position; TextString = text; m_tag = tag; m_prompt = prompt; }
        internal override string RxName { get { return "AcDbAttributeDefinition"; } }
        internal override string DxfName { get { return "ATTDEF"; } }
    }

    public class AttributeReference : DBText
    {
        public AttributeReference() { }
        internal override string RxName { get { return "AcDbAttribute"; } }
        internal override string DxfName { get { return "ATTRIB"; } }
        /// <summary>
        /// Only tag, text, transformed position and layer are copied, where AutoCAD also carries
        /// over the definition's other text properties such as height and style.
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition def, Matrix3d blockTransform)
        {
            m_tag = def.m_tag; TextString = def.TextString; m_pos = def.m_pos.TransformBy(blockTransform); m_layer = def.m_layer;
        }
    }

    public class AttributeCollection : IEnumerable
    {
        private BlockReference m_owner;
        internal List<ObjectId> m_ids = new List<ObjectId>();
        internal AttributeCollection(BlockReference owner) { m_owner = owner; }
        internal IEnumerable<AttributeReference> Items { get { return m_ids.Select(i => i.Obj as AttributeReference).Where(a => a != null && !a.m_erased); } }
        public ObjectId AppendAttribute(AttributeReference a)
        {
            m_owner.Database.Register(a, m_owner);
            m_ids.Add(a.Id);
            return a.Id;
        }
        public IEnumerator GetEnumerator() { return Items.Select(a => a.Id).ToList().GetEnumerator(); }
    }

    public class BlockReference : Entity
    {
        internal ObjectId m_block;
        internal Matrix3d m_xform = Matrix3d.Identity;
        private AttributeCollection m_attrs;
        internal BlockReference() { m_attrs = new AttributeCollection(this); }
        public BlockReference(Point3d position, ObjectId blockTableRecord) : this() { m_block = blockTableRecord; m_xform = Matrix3d.Displacement(position.GetAsVector()); }
        internal override string RxName { get { return "AcDbBlockReference"; } }
        internal override string DxfName { get { return "INSERT"; } }
        internal override void Detach(DBObject child) { m_attrs.m_ids.Remove(child.m_id); }
        internal Point3d Position { get { return Point3d.Origin.TransformBy(m_xform); } }
        internal string BlockName { get { BlockTableRecord b = m_block.Obj as BlockTableRecord; return b == null ? null : b.Name; } }
        public AttributeCollection AttributeCollection { get { return m_attrs; } }
        public Matrix3d BlockTransform { get { return m_xform; } set { m_xform = value; } }
        internal override IEnumerable<Point3d> Points() { return new[] { Position }; }
        internal override Matrix3d EcsCore { get { return m_xform; } }
        internal override void Transform(Matrix3d m)
        {
            m_xform = Matrix3d.Mul(m, m_xform);
            foreach (AttributeReference a in m_attrs.Items)
            {
                a.Transform(m);
            }
        }
        internal override IEnumerable<TypedValue> ExtraDxf() { return new[] { new TypedValue(100, "AcDbBlockReference"), new TypedValue(2, BlockName ?? ""), new TypedValue(10, Position) }; }
        internal override string Describe() { return "BlockReference(" + BlockName + "," + Position + ")"; }
        internal override void Save(JObject o)
        {
            o["block"] = BlockName;
            o["position"] = Json.P(Position);
            o["transform"] = new JArray(m_xform.ToArray());
            if (m_attrs.Items.Any()) o["attributes"] = new JArray(m_attrs.Items.Select(a => Json.SaveObject(a)));
        }
        internal override void Load(JObject o)
        {
            m_xform = o["transform"] != null ? new Matrix3d(o["transform"].Select(v => (double)v).ToArray()) : Matrix3d.Displacement(Json.P(o["position"]).GetAsVector());
        }
    }

    public enum BooleanOperationType
    {
        BoolUnite = 0,
        BoolIntersect = 1,
        BoolSubtract = 2
    }

    public class RevolveOptions
    {
        internal RevolveOptions() { }
        internal string m_text;
        public override string ToString() { return m_text; }
    }

    public class RevolveOptionsBuilder
    {
        public RevolveOptionsBuilder() { }
        public bool CloseToAxis { get; set; }
        public double DraftAngle { get; set; }
        public double TwistAngle { get; set; }
        public RevolveOptions ToRevolveOptions() { return new RevolveOptions { m_text = "RevolveOptions(CloseToAxis=" + CloseToAxis + ",DraftAngle=" + Tol.F(DraftAngle) + ",TwistAngle=" + Tol.F(TwistAngle) + ")" }; }
    }

    public enum SweepOptionsAlignOption
    {
        AlignSweepEntityToPath = 1,
        TryAlignCurveDriverToSolid = 4
    }

    public class SweepOptions
    {
        internal SweepOptions() { }
        internal string m_text;
        public override string ToString() { return m_text; }
    }

    public class SweepOptionsBuilder
    {
        public SweepOptionsBuilder() { }
        public bool Bank { get; set; }
        public Point3d BasePoint { get; set; }
        public SweepOptionsAlignOption Align { get; set; }
        public SweepOptions ToSweepOptions() { return new SweepOptions { m_text = "SweepOptions(Align=" + Align + ",Bank=" + Bank + ",BasePoint=" + BasePoint + ")" }; }
    }

    /// <summary>Solids, regions and surfaces keep the list of modelling calls made on them.</summary>
    public class Solid3d : Entity
    {
        public Solid3d() { }
        internal override string RxName { get { return "AcDb3dSolid"; } }
        internal override string DxfName { get { return "3DSOLID"; } }
        /// <summary>
        /// Nothing is cut: this solid and the returned copy only gain a record of the call, where
        /// AutoCAD trims this solid to one side of the plane and returns the other half.
        /// </summary>
        public Solid3d Slice(Plane plane, bool getNegHalfToo)
        {
            Solid3d neg = null;
            if (getNegHalfToo)
            {
                neg = new Solid3d();
                neg.m_ops.AddRange(m_ops);
                neg.Record("SliceNegativeHalf", plane);
            }
            Record("Slice", plane, getNegHalfToo);
            return neg;
        }
        public void BooleanOperation(BooleanOperationType operation, Solid3d solid) { Record("BooleanOperation", operation, solid); solid.m_ops.Clear(); }
        public void CreateBox(double xLen, double yLen, double zLen) { Record("CreateBox", xLen, yLen, zLen); }
        public void CreateFrustum(double height, double xRadius, double yRadius, double topXRadius) { Record("CreateFrustum", height, xRadius, yRadius, topXRadius); }
        public void CreateRevolvedSolid(Entity revolveEntity, Point3d axisPoint, Vector3d axisDir, double revolveAngle, double startAngle, RevolveOptions revolveOptions) { Record("CreateRevolvedSolid", revolveEntity, axisPoint, axisDir, revolveAngle, startAngle, revolveOptions); }
        public void CreateSphere(double radius) { Record("CreateSphere", radius); }
        public void CreateTorus(double majorRadius, double minorRadius) { Record("CreateTorus", majorRadius, minorRadius); }
        public void Extrude(Region region, double height, double taperAngle) { Record("Extrude", region, height, taperAngle); }
        public void ExtrudeAlongPath(Region region, Curve path, double taperAngle) { Record("ExtrudeAlongPath", region, path, taperAngle); }
        public void Revolve(Region region, Point3d axisPoint, Vector3d axisDir, double angleOfRevolution) { Record("Revolve", region, axisPoint, axisDir, angleOfRevolution); }
    }

    public class Region : Entity
    {
        internal Region() { }
        internal override string RxName { get { return "AcDbRegion"; } }
        internal override string DxfName { get { return "REGION"; } }
        /// <summary>
        /// Any non-empty input gives exactly one region, with no check that the curves enclose
        /// anything; AutoCAD makes one region per closed loop and fails when none can be formed.
        /// </summary>
        public static DBObjectCollection CreateFromCurves(DBObjectCollection curveSegments)
        {
            DBObjectCollection c = new DBObjectCollection();
            if (curveSegments.Count > 0)
            {
                Region r = new Region();
                r.Record("CreateFromCurves", string.Join(", ", curveSegments.m_items.Select(Str)));
                c.Add(r);
            }
            return c;
        }
    }

    public class Surface : Entity
    {
        internal Surface() { }
        internal override string RxName { get { return "AcDbSurface"; } }
        internal override string DxfName { get { return "SURFACE"; } }
    }

    public class SweptSurface : Surface
    {
        public SweptSurface() { }
        internal override string RxName { get { return "AcDbSweptSurface"; } }
        internal override string DxfName { get { return "SWEPTSURFACE"; } }
        public void CreateSweptSurface(Entity sweepEnt, Entity pathEnt, SweepOptions sweepOptions) { Record("CreateSweptSurface", sweepEnt, pathEnt, sweepOptions); }
    }
}
