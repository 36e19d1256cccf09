// Stand-in for the Xbim IFC toolkit (not served by the package registry here): the geometry
// values, the model store with its transactions and the STEP (ISO 10303-21) writer that the IFC
// export library calls. Only the members its callers use are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Xbim.Common;
using Xbim.Common.Step21;
using Xbim.IO;

namespace Xbim.Common.Geometry
{
    public struct XbimPoint3D
    {
        public double X, Y, Z;
        public static readonly XbimPoint3D Zero = new XbimPoint3D(0, 0, 0);
        public XbimPoint3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public static XbimVector3D operator -(XbimPoint3D a, XbimPoint3D b) => new XbimVector3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    }

    public struct XbimVector3D
    {
        public double X, Y, Z;
        public static readonly XbimVector3D Zero = new XbimVector3D(0, 0, 0);
        public XbimVector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);

        /// <summary>A zero vector stays zero.</summary>
        public XbimVector3D Normalized()
        {
            double len = Length;
            return len == 0 ? this : new XbimVector3D(X / len, Y / len, Z / len);
        }

        public XbimVector3D CrossProduct(XbimVector3D v) => new XbimVector3D(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X);
        public double DotProduct(XbimVector3D v) => X * v.X + Y * v.Y + Z * v.Z;
    }

    /// <summary>Row-vector matrix: the offsets are the fourth row.</summary>
    public struct XbimMatrix3D
    {
        public double M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, OffsetX, OffsetY, OffsetZ, M44;
        public XbimMatrix3D(double m11, double m12, double m13, double m14, double m21, double m22, double m23, double m24,
            double m31, double m32, double m33, double m34, double offsetX, double offsetY, double offsetZ, double m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; OffsetX = offsetX; OffsetY = offsetY; OffsetZ = offsetZ; M44 = m44;
        }
    }

    public class XbimColour
    {
        public string Name { get; set; }
        public float Red { get; set; }
        public float Green { get; set; }
        public float Blue { get; set; }
    }
}

namespace Xbim.Common.Step21
{
    public enum XbimSchemaVersion { Ifc4x1 }
}

namespace Xbim.IO
{
    public enum XbimStoreType { EsentDatabase }
}

namespace Xbim.Common
{
    public enum ProjectUnits { SIUnitsUK }

    /// <summary>Names the schema attributes a class adds to its base, in schema order; "*" is a derived one.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ExpressAttribute : Attribute
    {
        public readonly string[] Names;
        public ExpressAttribute(string names) { Names = names.Split(','); }
    }

    /// <summary>A defined type written with its type name where a select holds it, e.g. IFCTEXT('a').</summary>
    public interface IExpressValue
    {
        object Value { get; }
    }

    public abstract class PersistEntity
    {
        public int EntityLabel { get; internal set; }
        public Xbim.Ifc.IfcStore Model { get; internal set; }
    }

    public class XbimTransaction : IDisposable
    {
        private readonly Xbim.Ifc.IfcStore mModel;
        private readonly int mCount;
        private bool mDone;

        internal XbimTransaction(Xbim.Ifc.IfcStore model)
        {
            mModel = model;
            mCount = model.Instances.Count;
        }

        public void Commit() { mDone = true; }

        /// <summary>An uncommitted transaction takes back the instances made in it.</summary>
        public void Dispose()
        {
            // Rolling back here only drops the instances created after the transaction began, and
            // property changes made to older instances stay; Xbim's rollback also undoes those
            // edits.
            if (!mDone)
                mModel.Instances.RemoveFrom(mCount);
            mModel.CurrentTransaction = null;
        }
    }

    public class EntityCollection : IEnumerable<PersistEntity>
    {
        private readonly Xbim.Ifc.IfcStore mModel;
        private readonly List<PersistEntity> mItems = new List<PersistEntity>();

        internal EntityCollection(Xbim.Ifc.IfcStore model) { mModel = model; }

        public int Count => mItems.Count;

        public T New<T>() where T : PersistEntity, new()
        {
            if (mModel.CurrentTransaction == null)
                throw new InvalidOperationException("New instances need an open transaction.");
            var item = new T { Model = mModel, EntityLabel = mItems.Count + 1 };
            mItems.Add(item);
            return item;
        }

        public T New<T>(Action<T> init) where T : PersistEntity, new()
        {
            var item = New<T>();
            init(item);
            return item;
        }

        public IEnumerable<T> OfType<T>() => mItems.OfType<T>();

        internal void RemoveFrom(int count) { mItems.RemoveRange(count, mItems.Count - count); }

        public IEnumerator<PersistEntity> GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Xbim.Ifc
{
    public class XbimEditorCredentials
    {
        public string ApplicationDevelopersName { get; set; }
        public string ApplicationFullName { get; set; }
        public string ApplicationIdentifier { get; set; }
        public string ApplicationVersion { get; set; }
        public string EditorsFamilyName { get; set; }
        public string EditorsGivenName { get; set; }
        public string EditorsOrganisationName { get; set; }
    }

    /// <summary>An in-memory model that SaveAs writes as an IFC STEP file.</summary>
    public class IfcStore
    {
        private XbimEditorCredentials mCredentials;
        private XbimSchemaVersion mSchema;

        public EntityCollection Instances { get; }
        internal XbimTransaction CurrentTransaction { get; set; }

        private IfcStore() { Instances = new EntityCollection(this); }

        /// <summary>
        /// The store type is ignored and the model always lives in memory in this stub, while
        /// Xbim's EsentDatabase store keeps the model in a database file.
        /// </summary>
        public static IfcStore Create(XbimEditorCredentials credentials, XbimSchemaVersion schema, XbimStoreType storeType)
        {
            return new IfcStore { mCredentials = credentials, mSchema = schema };
        }

        public XbimTransaction BeginTransaction(string name)
        {
            if (CurrentTransaction != null)
                throw new InvalidOperationException("A transaction is already open.");
            return CurrentTransaction = new XbimTransaction(this);
        }

        /// <summary>
        /// SaveAs always writes STEP text here, whatever the extension of path; Xbim picks the
        /// format from the extension, such as XML for .ifcxml or a zipped file for .ifczip.
        /// </summary>
        public void SaveAs(string path)
        {
            var c = mCredentials;
            var sb = new StringBuilder();
            sb.Append("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');\n");
            sb.AppendFormat("FILE_NAME({0},{1},({2}),({3}),{4},{5},{6});\n", Str(Path.GetFileName(path)),
                Str(DateTime.Now.ToString("s", CultureInfo.InvariantCulture)), Str(c.EditorsGivenName + " " + c.EditorsFamilyName),
                Str(c.EditorsOrganisationName), Str(c.ApplicationFullName + " " + c.ApplicationVersion),
                Str(c.ApplicationDevelopersName), Str(""));
            sb.AppendFormat("FILE_SCHEMA(({0}));\nENDSEC;\nDATA;\n", Str(mSchema.ToString().ToUpperInvariant()));
            foreach (var entity in Instances)
            {
                var type = entity.GetType();
                var values = AttributeNames(type).Select(n => n == "*" ? "*" : Value(type.GetProperty(n)?.GetValue(entity)));
                sb.AppendFormat("#{0}={1}({2});\n", entity.EntityLabel, type.Name.ToUpperInvariant(), string.Join(",", values));
            }
            sb.Append("ENDSEC;\nEND-ISO-10303-21;\n");
            File.WriteAllText(path, sb.ToString());
        }

        private static IEnumerable<string> AttributeNames(Type type)
        {
            if (type == typeof(PersistEntity))
                return Enumerable.Empty<string>();
            var own = (ExpressAttribute)Attribute.GetCustomAttribute(type, typeof(ExpressAttribute), false);
            return AttributeNames(type.BaseType).Concat(own?.Names ?? new string[0]);
        }

        private static string Value(object value)
        {
            switch (value)
            {
                case null:
                    return "$";
                case PersistEntity entity:
                    return "#" + entity.EntityLabel;
                case string s:
                    return Str(s);
                case bool b:
                    return b ? ".T." : ".F.";
                case Enum e:
                    return "." + e + ".";
                case double d:
                    return Real(d);
                case float f:
                    return Real(f);
                case int i:
                    return i.ToString(CultureInfo.InvariantCulture);
                case IExpressValue ev:
                    return ev.GetType().Name.ToUpperInvariant() + "(" + Value(ev.Value) + ")";
                case IEnumerable list:
                    var items = list.Cast<object>().Select(Value).ToList();
                    return items.Count == 0 ? "$" : "(" + string.Join(",", items) + ")";
            }
            throw new NotSupportedException(value.GetType().Name);
        }

        /// <summary>A STEP real always has a decimal point: 100 is "100.", 1E-05 is "1.E-05".</summary>
        private static string Real(double d)
        {
            string s = d.ToString("R", CultureInfo.InvariantCulture);
            if (s.Contains(".") || s.Contains("N"))
                return s;
            int e = s.IndexOf('E');
            return e < 0 ? s + "." : s.Insert(e, ".");
        }

        /// <summary>Quotes are doubled, backslashes doubled, other than printable ASCII as \X2\hhhh\X0\.</summary>
        private static string Str(string s)
        {
            var sb = new StringBuilder("'");
            foreach (char ch in s)
            {
                if (ch == '\'' || ch == '\\')
                    sb.Append(ch).Append(ch);
                else if (ch < 32 || ch > 126)
                    sb.AppendFormat("\\X2\\{0:X4}\\X0\\", (int)ch);
                else
                    sb.Append(ch);
            }
            return sb.Append('\'').ToString();
        }
    }
}
