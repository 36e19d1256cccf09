// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): database objects, tables, dictionaries, groups, xdata.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum DxfCode
    {
        Text = 1,
        LayerName = 8,
        XCoordinate = 10,
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001,
        ExtendedDataControlString = 1002
    }

    public struct TypedValue
    {
        private short m_code;
        private object m_value;
        public TypedValue(int typeCode, object value) { m_code = (short)typeCode; m_value = value; }
        public short TypeCode { get { return m_code; } }
        public object Value { get { return m_value; } }
        public override string ToString() { return "(" + m_code + "," + m_value + ")"; }
    }

    public class ResultBuffer : IDisposable, IEnumerable
    {
        internal List<TypedValue> m_values = new List<TypedValue>();
        public ResultBuffer() { }
        internal ResultBuffer(IEnumerable<TypedValue> values) { m_values.AddRange(values); }
        public void Add(TypedValue value) { m_values.Add(value); }
        public TypedValue[] AsArray() { return m_values.ToArray(); }
        public IEnumerator GetEnumerator() { return m_values.GetEnumerator(); }
        /// <summary>
        /// Dispose does nothing in this stub, whereas AutoCAD's ResultBuffer releases its unmanaged
        /// resbuf chain when disposed.
        /// </summary>
        public void Dispose() { }
        /// <summary>The pointer is an object id's value (as acdbEntGet hands it back): the entity's DXF data.</summary>
        public static ResultBuffer Create(IntPtr unmanagedPointer, bool autoDelete)
        {
            // The autoDelete argument is ignored here. In AutoCAD the pointer is a native resbuf
            // chain that the new buffer wraps, and with autoDelete set that chain is freed along
            // with the buffer.
            Entity e = new ObjectId(unmanagedPointer).Obj as Entity;
            return new ResultBuffer(e == null ? new TypedValue[0] : e.DxfData());
        }
    }

    public class DBObject : RXObject
    {
        internal DBObject() { }
        internal Database m_db;
        internal ObjectId m_id;
        internal Handle m_handle;
        internal ObjectId m_owner;
        internal bool m_erased;
        internal bool m_write = true;
        internal ObjectId m_extDict;
        internal List<ObjectId> m_reactors = new List<ObjectId>();
        internal List<KeyValuePair<string, List<TypedValue>>> m_xdata = new List<KeyValuePair<string, List<TypedValue>>>();

        internal override string RxName { get { return "AcDbObject"; } }
        internal virtual void OnAdded() { }
        internal virtual void Detach(DBObject child) { }

        public Database Database { get { return m_db; } }
        public Handle Handle { get { return m_handle; } }
        public ObjectId Id { get { return m_id; } }
        public ObjectId ObjectId { get { return m_id; } }
        public ObjectId ExtensionDictionary { get { return m_extDict; } }

        public ObjectIdCollection GetPersistentReactorIds()
        {
            ObjectIdCollection c = new ObjectIdCollection();
            foreach (ObjectId id in m_reactors.Where(r => r.Obj != null && !r.Obj.m_erased))
            {
                c.Add(id);
            }
            return c;
        }

        public ResultBuffer GetXDataForApplication(string appName)
        {
            foreach (var g in m_xdata.Where(g => string.Equals(g.Key, appName, StringComparison.OrdinalIgnoreCase)))
            {
                return new ResultBuffer(new[] { new TypedValue(1001, g.Key) }.Concat(g.Value));
            }
            return null;
        }

        /// <summary>All xdata; setting replaces the groups of the applications the buffer names (a bare 1001 removes one).</summary>
        public ResultBuffer XData
        {
            get { return m_xdata.Count == 0 ? null : new ResultBuffer(m_xdata.SelectMany(g => new[] { new TypedValue(1001, g.Key) }.Concat(g.Value))); }
            set
            {
                if (value == null)
                {
                    return;
                }
                List<TypedValue> cur = null;
                foreach (TypedValue tv in value.m_values)
                {
                    if (tv.TypeCode == 1001)
                    {
                        string app = Convert.ToString(tv.Value);
                        m_xdata.RemoveAll(g => string.Equals(g.Key, app, StringComparison.OrdinalIgnoreCase));
                        cur = new List<TypedValue>();
                        m_xdata.Add(new KeyValuePair<string, List<TypedValue>>(app, cur));
                    }
                    else if (cur == null)
                    {
                        throw new Exception("eBadDxfSequence");
                    }
                    else
                    {
                        cur.Add(tv);
                    }
                }
                m_xdata.RemoveAll(g => g.Value.Count == 0);
            }
        }

        /// <summary>An object already open for write can't be upgraded (eWasOpenForWrite).</summary>
        public void UpgradeOpen()
        {
            if (m_write)
            {
                throw new Exception("eWasOpenForWrite");
            }
            Transaction.OpenForWrite(this);
        }
        public void DowngradeOpen() { m_write = false; }
        public void Erase() { Erase(true); }
        public void Erase(bool erasing)
        {
            if (m_erased == erasing)
            {
                return;
            }
            m_erased = erasing;
            if (m_db != null)
            {
                m_db.Undo(() => m_erased = !erasing);
            }
        }
    }

    public class SymbolTableRecord : DBObject
    {
        internal SymbolTableRecord() { }
        public string Name { get; set; }
    }

    public class SymbolTable : DBObject, IEnumerable
    {
        internal SymbolTable() { }
        internal List<ObjectId> m_ids = new List<ObjectId>();
        internal SymbolTableRecord Find(string key)
        {
            return m_ids.Select(i => i.Obj as SymbolTableRecord).FirstOrDefault(r => r != null && !r.m_erased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        }
        internal IEnumerable<SymbolTableRecord> Records { get { return m_ids.Select(i => i.Obj as SymbolTableRecord).Where(r => r != null && !r.m_erased); } }
        internal override void Detach(DBObject child) { m_ids.Remove(child.m_id); }
        public bool Has(string key) { return Find(key) != null; }
        /// <summary>
        /// Add never checks whether the table is open for write, unlike AutoCAD, which throws
        /// eNotOpenForWrite when a record is added to a table opened for read.
        /// </summary>
        public ObjectId Add(SymbolTableRecord value)
        {
            if (string.IsNullOrEmpty(value.Name) || Has(value.Name))
            {
                throw new Exception(string.IsNullOrEmpty(value.Name) ? "eInvalidInput" : "eDuplicateRecordName");
            }
            m_db.Register(value, this);
            m_ids.Add(value.Id);
            return value.Id;
        }
        public ObjectId this[string key]
        {
            get
            {
                SymbolTableRecord r = Find(key);
                if (r == null)
                {
                    throw new Exception("eKeyNotFound");
                }
                return r.Id;
            }
        }
        public SymbolTableEnumerator GetEnumerator() { return new SymbolTableEnumerator(Records.Select(r => r.Id).ToList()); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SymbolTableEnumerator : IEnumerator
    {
        private List<ObjectId> m_ids;
        private int m_i = -1;
        internal SymbolTableEnumerator(List<ObjectId> ids) { m_ids = ids; }
        public ObjectId Current { get { return m_ids[m_i]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++m_i < m_ids.Count; }
        public void Reset() { m_i = -1; }
    }

    public class BlockTable : SymbolTable
    {
        internal BlockTable() { }
        internal override string RxName { get { return "AcDbBlockTable"; } }
    }

    public class LayerTable : SymbolTable
    {
        internal LayerTable() { }
        internal override string RxName { get { return "AcDbLayerTable"; } }
    }

    public class RegAppTable : SymbolTable
    {
        internal RegAppTable() { }
        internal override string RxName { get { return "AcDbRegAppTable"; } }
    }

    public class RegAppTableRecord : SymbolTableRecord
    {
        public RegAppTableRecord() { }
        internal override string RxName { get { return "AcDbRegAppTableRecord"; } }
    }

    /// <summary>
    /// This enum has no members here, unlike AutoCAD's LineWeight, which names values such as
    /// ByLayer, ByBlock and ByLineWeightDefault as well as the fixed weights.
    /// </summary>
    public enum LineWeight
    {
    }

    public class LayerTableRecord : SymbolTableRecord
    {
        public LayerTableRecord() { Color = Color.FromColorIndex(ColorMethod.ByAci, 7); IsPlottable = true; }
        internal override string RxName { get { return "AcDbLayerTableRecord"; } }
        public bool IsFrozen { get; set; }
        public bool IsLocked { get; set; }
        public bool IsPlottable { get; set; }
        public Color Color { get; set; }
        public LineWeight LineWeight { get; set; }
        public ObjectId LinetypeObjectId { get; set; }
    }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        internal List<ObjectId> m_ents = new List<ObjectId>();
        public BlockTableRecord() { }
        internal override string RxName { get { return "AcDbBlockTableRecord"; } }
        public static string ModelSpace { get { return "*Model_Space"; } }
        internal IEnumerable<Entity> Entities { get { return m_ents.Select(i => i.Obj as Entity).Where(e => e != null && !e.m_erased); } }
        internal override void Detach(DBObject child) { m_ents.Remove(child.m_id); }
        /// <summary>
        /// AppendEntity never checks the record's open mode, whereas AutoCAD throws
        /// eNotOpenForWrite when an entity is appended to a block table record opened for read.
        /// </summary>
        public ObjectId AppendEntity(Entity entity)
        {
            m_db.Register(entity, this);
            entity.m_owner = m_id;
            m_ents.Add(entity.Id);
            return entity.Id;
        }
        public BlockTableRecordEnumerator GetEnumerator() { return new BlockTableRecordEnumerator(Entities.Select(e => e.Id).ToList()); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class BlockTableRecordEnumerator : IEnumerator
    {
        private List<ObjectId> m_ids;
        private int m_i = -1;
        internal BlockTableRecordEnumerator(List<ObjectId> ids) { m_ids = ids; }
        public ObjectId Current { get { return m_ids[m_i]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++m_i < m_ids.Count; }
        public void Reset() { m_i = -1; }
    }

    public struct DBDictionaryEntry
    {
        private string m_key;
        private ObjectId m_value;
        internal DBDictionaryEntry(string key, ObjectId value) { m_key = key; m_value = value; }
        public string Key { get { return m_key; } }
        public ObjectId Value { get { return m_value; } }
    }

    /// <summary>A dictionary of objects by key (case-insensitive, kept sorted).</summary>
    public class DBDictionary : DBObject, IEnumerable
    {
        /// <summary>
        /// The constructor is internal in this stub, while AutoCAD's DBDictionary has a public
        /// parameterless constructor, so code can create a dictionary with new DBDictionary().
        /// </summary>
        internal DBDictionary() { }
        internal SortedDictionary<string, ObjectId> m_map = new SortedDictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);
        internal override string RxName { get { return "AcDbDictionary"; } }
        internal override void Detach(DBObject child)
        {
            foreach (string k in m_map.Where(p => p.Value == child.m_id).Select(p => p.Key).ToList())
            {
                m_map.Remove(k);
            }
        }
        internal string KeyOf(ObjectId id) { return m_map.Where(p => p.Value == id).Select(p => p.Key).FirstOrDefault(); }
        public bool Contains(string key) { return m_map.ContainsKey(key); }
        public ObjectId GetAt(string key)
        {
            ObjectId id;
            if (!m_map.TryGetValue(key, out id))
            {
                throw new Exception("eKeyNotFound");
            }
            return id;
        }
        public ObjectId this[string key] { get { return GetAt(key); } }
        public ObjectId Remove(string key)
        {
            if (!m_write)
            {
                throw new Exception("eNotOpenForWrite");
            }
            ObjectId id = GetAt(key);
            m_map.Remove(key);
            m_db.Undo(() => m_map[key] = id);
            return id;
        }
        /// <summary>
        /// SetAt never checks m_write, unlike Remove and unlike AutoCAD, which throws
        /// eNotOpenForWrite when SetAt is called on a dictionary opened for read.
        /// </summary>
        public ObjectId SetAt(string key, DBObject value)
        {
            if (value.m_id.IsNull)
            {
                m_db.Register(value, this);
            }
            else
            {
                value.m_owner = m_id;
                m_db.Undo(() => m_map.Remove(key));
            }
            m_map[key] = value.Id;
            return value.Id;
        }
        public DbDictionaryEnumerator GetEnumerator() { return new DbDictionaryEnumerator(m_map.Where(p => p.Value.Obj == null || !p.Value.Obj.m_erased).Select(p => new DBDictionaryEntry(p.Key, p.Value)).ToList()); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DbDictionaryEnumerator : IEnumerator
    {
        private List<DBDictionaryEntry> m_entries;
        private int m_i = -1;
        internal DbDictionaryEnumerator(List<DBDictionaryEntry> entries) { m_entries = entries; }
        public DBDictionaryEntry Current { get { return m_entries[m_i]; } }
        object IEnumerator.Current { get { return Current; } }
        public bool MoveNext() { return ++m_i < m_entries.Count; }
        public void Reset() { m_i = -1; }
    }

    public class Xrecord : DBObject
    {
        /// <summary>
        /// The constructor is internal here, whereas AutoCAD's Xrecord has a public parameterless
        /// constructor, so code can create one with new Xrecord().
        /// </summary>
        internal Xrecord() { }
        internal override string RxName { get { return "AcDbXrecord"; } }
        public ResultBuffer Data { get; set; }
    }

    /// <summary>A named group; each member carries the group's id among its persistent reactors.</summary>
    public class Group : DBObject
    {
        internal List<ObjectId> m_members = new List<ObjectId>();
        internal string m_description;
        internal bool m_selectable;
        private string m_name = "";
        public Group(string description, bool selectable) { m_description = description; m_selectable = selectable; }
        internal override string RxName { get { return "AcDbGroup"; } }
        private DBDictionary Dict { get { return m_owner.Obj as DBDictionary; } }
        public string Name
        {
            get { return (Dict == null ? null : Dict.KeyOf(m_id)) ?? m_name; }
            set
            {
                DBDictionary d = Dict;
                string old = d == null ? null : d.KeyOf(m_id);
                if (old != null)
                {
                    d.m_map.Remove(old);
                    d.m_map[value] = m_id;
                }
                m_name = value;
            }
        }
        private void Link(ObjectId id)
        {
            DBObject o = id.Obj;
            if (!m_id.IsNull && o != null && !o.m_reactors.Contains(m_id))
            {
                o.m_reactors.Add(m_id);
            }
        }
        internal override void OnAdded() { m_members.ForEach(Link); }
        public void Append(ObjectId id) { m_members.Add(id); Link(id); }
        public void Append(ObjectIdCollection ids)
        {
            foreach (ObjectId id in ids.m_ids)
            {
                Append(id);
            }
        }
        public ObjectId[] GetAllEntityIds() { return m_members.Where(i => i.Obj != null && !i.Obj.m_erased).ToArray(); }
    }

    public class DBObjectCollection : IEnumerable, IDisposable
    {
        internal List<DBObject> m_items = new List<DBObject>();
        public DBObjectCollection() { }
        public DBObject this[int i] { get { return m_items[i]; } set { m_items[i] = value; } }
        public int Add(DBObject o) { m_items.Add(o); return m_items.Count - 1; }
        public int Count { get { return m_items.Count; } }
        public void Clear() { m_items.Clear(); }
        public void RemoveAt(int index) { m_items.RemoveAt(index); }
        public IEnumerator GetEnumerator() { return m_items.GetEnumerator(); }
        public void Dispose() { }
    }
}
