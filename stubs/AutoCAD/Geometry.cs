// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.Geometry): points, vectors, matrices and curves computed for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.AutoCAD.Geometry
{
    internal static class Tol
    {
        internal const double Eq = 1e-10;
        internal static string F(double d) { return d.ToString("R", CultureInfo.InvariantCulture); }
    }

    public struct Point2d
    {
        /// <summary>
        /// Only these internal fields hold the coordinates here, while AutoCAD's Point2d exposes
        /// public X and Y properties.
        /// </summary>
        internal double m_x, m_y;
        public Point2d(double x, double y) { m_x = x; m_y = y; }
        public override string ToString() { return "(" + Tol.F(m_x) + "," + Tol.F(m_y) + ")"; }
    }

    public struct Point3d
    {
        private double m_x, m_y, m_z;
        public Point3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public double X { get { return m_x; } }
        public double Y { get { return m_y; } }
        public double Z { get { return m_z; } }
        public static Point3d Origin { get { return new Point3d(0, 0, 0); } }
        public bool IsEqualTo(Point3d p) { return DistanceTo(p) <= Tol.Eq; }
        public double DistanceTo(Point3d p) { return (this - p).Length; }
        public Vector3d GetAsVector() { return new Vector3d(m_x, m_y, m_z); }
        public Point3d Subtract(Vector3d v) { return this - v; }
        public Point3d TransformBy(Matrix3d m) { return m.Apply(this, true); }
        /// <summary>Moves the point along projectDirection onto the plane.</summary>
        public Point3d Project(Plane plane, Vector3d projectDirection)
        {
            double den = projectDirection.DotProduct(plane.m_normal);
            if (Math.Abs(den) < Tol.Eq)
            {
                return this;
            }
            double t = (plane.m_origin - this).DotProduct(plane.m_normal) / den;
            return this + projectDirection * t;
        }
        public static bool operator ==(Point3d a, Point3d b) { return a.IsEqualTo(b); }
        public static bool operator !=(Point3d a, Point3d b) { return !a.IsEqualTo(b); }
        public static Point3d operator +(Point3d a, Vector3d b) { return new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Point3d operator -(Point3d a, Vector3d b) { return new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3d operator -(Point3d a, Point3d b) { return new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public override bool Equals(object obj) { return obj is Point3d && ((Point3d)obj).IsEqualTo(this); }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "(" + Tol.F(m_x) + "," + Tol.F(m_y) + "," + Tol.F(m_z) + ")"; }
    }

    public struct Vector3d
    {
        private double m_x, m_y, m_z;
        public Vector3d(double x, double y, double z) { m_x = x; m_y = y; m_z = z; }
        public double X { get { return m_x; } }
        public double Y { get { return m_y; } }
        public double Z { get { return m_z; } }
        public static Vector3d XAxis { get { return new Vector3d(1, 0, 0); } }
        public static Vector3d YAxis { get { return new Vector3d(0, 1, 0); } }
        public static Vector3d ZAxis { get { return new Vector3d(0, 0, 1); } }
        public double Length { get { return Math.Sqrt(m_x * m_x + m_y * m_y + m_z * m_z); } }
        public double DotProduct(Vector3d v) { return m_x * v.X + m_y * v.Y + m_z * v.Z; }
        public Vector3d CrossProduct(Vector3d v) { return new Vector3d(m_y * v.Z - m_z * v.Y, m_z * v.X - m_x * v.Z, m_x * v.Y - m_y * v.X); }
        public Vector3d Add(Vector3d v) { return new Vector3d(m_x + v.X, m_y + v.Y, m_z + v.Z); }
        public Vector3d MultiplyBy(double d) { return new Vector3d(m_x * d, m_y * d, m_z * d); }
        public Vector3d GetNormal() { double l = Length; return l < Tol.Eq ? this : MultiplyBy(1.0 / l); }
        public double GetAngleTo(Vector3d v)
        {
            double l = Length * v.Length;
            return l < Tol.Eq ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v) / l)));
        }
        public bool IsPerpendicularTo(Vector3d v) { return Math.Abs(Math.PI / 2 - GetAngleTo(v)) <= 1e-10; }
        /// <summary>The arbitrary-axis X direction of this vector taken as a normal.</summary>
        public Vector3d GetPerpendicularVector()
        {
            Vector3d n = GetNormal();
            Vector3d ax = Math.Abs(n.X) < 1.0 / 64 && Math.Abs(n.Y) < 1.0 / 64 ? YAxis.CrossProduct(n) : ZAxis.CrossProduct(n);
            return ax.GetNormal();
        }
        public Vector3d RotateBy(double angle, Vector3d axis) { return TransformBy(Matrix3d.Rotation(angle, axis, Point3d.Origin)); }
        public Vector3d TransformBy(Matrix3d m) { Point3d p = m.Apply(new Point3d(m_x, m_y, m_z), false); return p.GetAsVector(); }
        public static bool operator ==(Vector3d a, Vector3d b) { return a.Add(-b).Length <= Tol.Eq; }
        public static bool operator !=(Vector3d a, Vector3d b) { return !(a == b); }
        public static Vector3d operator -(Vector3d a) { return a.MultiplyBy(-1); }
        public static Vector3d operator *(double d, Vector3d a) { return a.MultiplyBy(d); }
        public static Vector3d operator *(Vector3d a, double d) { return a.MultiplyBy(d); }
        public override bool Equals(object obj) { return obj is Vector3d && (Vector3d)obj == this; }
        public override int GetHashCode() { return 0; }
        public override string ToString() { return "(" + Tol.F(m_x) + "," + Tol.F(m_y) + "," + Tol.F(m_z) + ")"; }
    }

    /// <summary>A 4x4 transform, column-vector convention (translation in the last column).</summary>
    public struct Matrix3d
    {
        private double[] m_d;
        public Matrix3d(double[] data) { m_d = (double[])data.Clone(); }
        private double[] D { get { return m_d ?? new double[16]; } }
        public double this[int row, int col] { get { return D[row * 4 + col]; } }
        public static Matrix3d Identity { get { return new Matrix3d(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }); } }
        internal double[] ToArray() { return (double[])D.Clone(); }
        internal Point3d Apply(Point3d p, bool translate)
        {
            double[] d = D;
            double w = translate ? 1 : 0;
            return new Point3d(d[0] * p.X + d[1] * p.Y + d[2] * p.Z + d[3] * w, d[4] * p.X + d[5] * p.Y + d[6] * p.Z + d[7] * w, d[8] * p.X + d[9] * p.Y + d[10] * p.Z + d[11] * w);
        }
        internal static Matrix3d Mul(Matrix3d a, Matrix3d b)
        {
            double[] r = new double[16], x = a.D, y = b.D;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
                    }
                }
            }
            return new Matrix3d(r);
        }
        internal static Matrix3d FromAxes(Point3d o, Vector3d x, Vector3d y, Vector3d z)
        {
            return new Matrix3d(new double[] { x.X, y.X, z.X, o.X, x.Y, y.Y, z.Y, o.Y, x.Z, y.Z, z.Z, o.Z, 0, 0, 0, 1 });
        }
        internal Matrix3d Inverse()
        {
            double[] a = D, inv = Identity.ToArray(), m = (double[])a.Clone();
            for (int c = 0; c < 4; c++)
            {
                int p = c;
                for (int r = c + 1; r < 4; r++)
                {
                    if (Math.Abs(m[r * 4 + c]) > Math.Abs(m[p * 4 + c])) p = r;
                }
                if (Math.Abs(m[p * 4 + c]) < 1e-300) throw new InvalidOperationException("Matrix is singular");
                for (int k = 0; k < 4; k++)
                {
                    double t = m[c * 4 + k]; m[c * 4 + k] = m[p * 4 + k]; m[p * 4 + k] = t;
                    t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
                }
                double f = m[c * 4 + c];
                for (int k = 0; k < 4; k++) { m[c * 4 + k] /= f; inv[c * 4 + k] /= f; }
                for (int r = 0; r < 4; r++)
                {
                    if (r == c) continue;
                    double g = m[r * 4 + c];
                    for (int k = 0; k < 4; k++) { m[r * 4 + k] -= g * m[c * 4 + k]; inv[r * 4 + k] -= g * inv[c * 4 + k]; }
                }
            }
            return new Matrix3d(inv);
        }
        public static Matrix3d Displacement(Vector3d v)
        {
            return new Matrix3d(new double[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1 });
        }
        /// <summary>Right-handed rotation by angle about axis through center.</summary>
        public static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            Vector3d u = axis.GetNormal();
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c, x = u.X, y = u.Y, z = u.Z;
            double[] r = { t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0, t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0, t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0, 0, 0, 0, 1 };
            Matrix3d rot = new Matrix3d(r);
            return Mul(Displacement(center.GetAsVector()), Mul(rot, Displacement(-center.GetAsVector())));
        }
        public static Matrix3d AlignCoordinateSystem(Point3d fromOrigin, Vector3d fromXAxis, Vector3d fromYAxis, Vector3d fromZAxis, Point3d toOrigin, Vector3d toXAxis, Vector3d toYAxis, Vector3d toZAxis)
        {
            return Mul(FromAxes(toOrigin, toXAxis, toYAxis, toZAxis), FromAxes(fromOrigin, fromXAxis, fromYAxis, fromZAxis).Inverse());
        }
        /// <summary>Plane (arbitrary-axis) coordinates of the plane through the origin with this normal, to world.</summary>
        public static Matrix3d PlaneToWorld(Vector3d normal)
        {
            Vector3d z = normal.GetNormal(), x = z.GetPerpendicularVector(), y = z.CrossProduct(x);
            return FromAxes(Point3d.Origin, x, y, z);
        }
        public bool IsUniscaledOrtho()
        {
            Vector3d x = new Vector3d(this[0, 0], this[1, 0], this[2, 0]), y = new Vector3d(this[0, 1], this[1, 1], this[2, 1]), z = new Vector3d(this[0, 2], this[1, 2], this[2, 2]);
            double l = x.Length;
            return Math.Abs(x.DotProduct(y)) < 1e-9 && Math.Abs(y.DotProduct(z)) < 1e-9 && Math.Abs(x.DotProduct(z)) < 1e-9 && Math.Abs(y.Length - l) < 1e-9 && Math.Abs(z.Length - l) < 1e-9 && l > 1e-12;
        }
        public override string ToString() { return "[" + string.Join(",", Array.ConvertAll(D, Tol.F)) + "]"; }
    }

    public class Plane
    {
        internal Point3d m_origin;
        internal Vector3d m_normal;
        public Plane(Point3d origin, Vector3d normal) { m_origin = origin; m_normal = normal.GetNormal(); }
        public Plane(Point3d p1, Point3d p2, Point3d p3) : this(p1, (p2 - p1).CrossProduct(p3 - p1)) { }
        public override string ToString() { return "Plane(" + m_origin + "," + m_normal + ")"; }
    }

    public class Point3dCollection : IEnumerable
    {
        internal List<Point3d> m_pts = new List<Point3d>();
        public Point3dCollection() { }
        public int Add(Point3d p) { m_pts.Add(p); return m_pts.Count - 1; }
        public int Count { get { return m_pts.Count; } }
        public Point3d this[int i] { get { return m_pts[i]; } set { m_pts[i] = value; } }
        public IEnumerator GetEnumerator() { return m_pts.GetEnumerator(); }
    }

    public class PointOnCurve3d
    {
        private Point3d m_p;
        internal PointOnCurve3d(Point3d p) { m_p = p; }
        public Point3d Point { get { return m_p; } }
    }

    public abstract class Entity3d
    {
        internal Entity3d() { }
    }

    public abstract class Curve3d : Entity3d
    {
        internal Curve3d() { }
        internal abstract double T0 { get; }
        internal abstract double T1 { get; }
        internal abstract Point3d At(double t);
        public Point3d StartPoint { get { return At(T0); } }
        public Point3d EndPoint { get { return At(T1); } }
        public virtual bool IsClosed() { return StartPoint.IsEqualTo(EndPoint); }
        /// <summary>numSample points evenly spread over the parameter range, both ends included.</summary>
        public PointOnCurve3d[] GetSamplePoints(int numSample)
        {
            int n = Math.Max(2, numSample);
            PointOnCurve3d[] r = new PointOnCurve3d[n];
            for (int i = 0; i < n; i++)
            {
                r[i] = new PointOnCurve3d(At(T0 + (T1 - T0) * i / (n - 1)));
            }
            return r;
        }
    }

    public class CircularArc3d : Curve3d
    {
        private Point3d m_c;
        private Vector3d m_n = Vector3d.ZAxis, m_ref = Vector3d.XAxis;
        private double m_r, m_s, m_e = 2 * Math.PI;
        public CircularArc3d() { }
        public CircularArc3d(Point3d center, Vector3d normal, double radius) { Set(center, normal, radius); }
        public CircularArc3d(Point3d center, Vector3d normal, Vector3d referenceVector, double radius, double startAngle, double endAngle)
        {
            m_c = center; m_r = radius; m_s = startAngle; m_e = endAngle;
            SetAxes(normal, referenceVector);
        }
        public CircularArc3d Set(Point3d center, Vector3d normal, double radius)
        {
            m_c = center; m_r = radius; m_s = 0; m_e = 2 * Math.PI;
            m_n = normal.GetNormal(); m_ref = m_n.GetPerpendicularVector();
            return this;
        }
        public CircularArc3d SetAxes(Vector3d normal, Vector3d refVec)
        {
            m_n = normal.GetNormal();
            Vector3d r = refVec.Add(m_n * -refVec.DotProduct(m_n));
            m_ref = r.Length < Tol.Eq ? m_n.GetPerpendicularVector() : r.GetNormal();
            return this;
        }
        public Point3d Center { get { return m_c; } set { m_c = value; } }
        public double Radius { get { return m_r; } set { m_r = value; } }
        public double StartAngle { get { return m_s; } }
        public double EndAngle { get { return m_e; } }
        public Vector3d Normal { get { return m_n; } }
        public Vector3d ReferenceVector { get { return m_ref; } }
        public override bool IsClosed() { return m_e - m_s >= 2 * Math.PI - 1e-9; }
        internal override double T0 { get { return m_s; } }
        internal override double T1 { get { return m_e; } }
        internal override Point3d At(double t) { return m_c + m_ref * (m_r * Math.Cos(t)) + m_n.CrossProduct(m_ref) * (m_r * Math.Sin(t)); }
    }

    public class EllipticalArc3d : Curve3d
    {
        private Point3d m_c;
        private Vector3d m_maj, m_min;
        private double m_rMaj, m_rMin, m_s, m_e;
        public EllipticalArc3d(Point3d center, Vector3d majorAxis, Vector3d minorAxis, double majorRadius, double minorRadius, double startAngle, double endAngle)
        {
            m_c = center; m_maj = majorAxis.GetNormal(); m_min = minorAxis.GetNormal(); m_rMaj = majorRadius; m_rMin = minorRadius; m_s = startAngle; m_e = endAngle;
        }
        public Point3d Center { get { return m_c; } }
        public Vector3d MajorAxis { get { return m_maj; } }
        public Vector3d Normal { get { return m_maj.CrossProduct(m_min).GetNormal(); } }
        public double MajorRadius { get { return m_rMaj; } }
        public double MinorRadius { get { return m_rMin; } }
        public double StartAngle { get { return m_s; } }
        public double EndAngle { get { return m_e; } }
        internal override double T0 { get { return m_s; } }
        internal override double T1 { get { return m_e; } }
        internal override Point3d At(double t) { return m_c + m_maj * (m_rMaj * Math.Cos(t)) + m_min * (m_rMin * Math.Sin(t)); }
    }

    public class LinearEntity3d : Curve3d
    {
        internal LinearEntity3d() { }
        internal Point3d m_p1, m_p2;
        public Vector3d Direction { get { return m_p2 - m_p1; } }
        internal override double T0 { get { return 0; } }
        internal override double T1 { get { return 1; } }
        internal override Point3d At(double t) { return m_p1 + (m_p2 - m_p1) * t; }
    }

    public class LineSegment3d : LinearEntity3d
    {
        public LineSegment3d(Point3d p1, Point3d p2) { m_p1 = p1; m_p2 = p2; }
        public Point3d MidPoint { get { return At(0.5); } }
    }

    public class PolylineCurve3d : Curve3d
    {
        private List<Point3d> m_pts;
        public PolylineCurve3d(Point3dCollection points) { m_pts = new List<Point3d>(points.m_pts); }
        public int NumberOfControlPoints { get { return m_pts.Count; } }
        public Point3d ControlPointAt(int index) { return m_pts[index]; }
        internal override double T0 { get { return 0; } }
        internal override double T1 { get { return Math.Max(0, m_pts.Count - 1); } }
        internal override Point3d At(double t)
        {
            if (m_pts.Count == 0) return Point3d.Origin;
            int i = Math.Min((int)Math.Floor(t), m_pts.Count - 1);
            return i >= m_pts.Count - 1 ? m_pts[i] : m_pts[i] + (m_pts[i + 1] - m_pts[i]) * (t - i);
        }
    }
}
