// Stand-in for the AutoCAD .NET API (Autodesk.AutoCAD.DatabaseServices): the in-memory database, ids, handles, transactions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public enum UnitsValue
    {
        Inches = 1,
        Millimeters = 4,
        Meters = 6
    }

    public enum FilerType
    {
        CopyFiler = 2
    }

    /// <summary>The ADS name of an entity: two pointer-sized words, the first holding the object id's value.</summary>
    public struct AdsName
    {
        private IntPtr m_name1;
        private IntPtr m_name2;
    }

    public struct Handle
    {
        private long m_value;
        internal Handle(long value) { m_value = value; }
        internal long Value { get { return m_value; } }
        public override string ToString() { return m_value.ToString("X"); }
    }

    /// <summary>An object id: one pointer-sized value, so it can be passed by value to native code.</summary>
    public struct ObjectId
    {
        private IntPtr m_id;
        public ObjectId(IntPtr p) { m_id = p; }
        internal long Value { get { return (long)m_id; } }
        internal DBObject Obj { get { DBObject o; return Database.s_objects.TryGetValue((long)m_id, out o) ? o : null; } }
        public bool IsNull { get { return m_id == IntPtr.Zero; } }
        public bool IsValid { get { return Obj != null; } }
        public Handle Handle { get { DBObject o = Obj; return o == null ? new Handle(0) : o.Handle; } }
        public static ObjectId Null { get { return new ObjectId(IntPtr.Zero); } }
        public static bool operator ==(ObjectId a, ObjectId b) { return a.m_id == b.m_id; }
        public static bool operator !=(ObjectId a, ObjectId b) { return a.m_id != b.m_id; }
        public override bool Equals(object obj) { return obj is ObjectId && ((ObjectId)obj).m_id == m_id; }
        public override int GetHashCode() { return m_id.GetHashCode(); }
        public override string ToString() { return "(" + (long)m_id + ")"; }
    }

    public class ObjectIdCollection : IEnumerable
    {
        internal List<ObjectId> m_ids = new List<ObjectId>();
        public ObjectIdCollection() { }
        public int Add(ObjectId id) { m_ids.Add(id); return m_ids.Count - 1; }
        public int Count { get { return m_ids.Count; } }
        public IEnumerator GetEnumerator() { return m_ids.GetEnumerator(); }
    }

    public class Database : IDisposable
    {
        internal static readonly Dictionary<long, DBObject> s_objects = new Dictionary<long, DBObject>();
        private static long s_nextId = 0x10000;
        private long m_nextHandle = 0x20;
        internal List<Transaction> m_transactions = new List<Transaction>();
        internal BlockTable m_blockTable = new BlockTable();
        internal LayerTable m_layerTable = new LayerTable();
        internal RegAppTable m_regAppTable = new RegAppTable();
        internal DBDictionary m_nod = new DBDictionary();
        internal DBDictionary m_groups = new DBDictionary();
        internal BlockTableRecord m_modelSpace;
        internal string m_filename = "";
        internal ObjectId m_clayer;
        internal UnitsValue m_insunits = UnitsValue.Inches;
        internal Autodesk.ProcessPower.DataObjects.PnPDatabase m_pnp;
        private TransactionManager m_tm;

        /// <summary>
        /// The constructor is internal in this stub, whereas AutoCAD code can create a database
        /// with the public Database(bool, bool) constructor.
        /// </summary>
        internal Database()
        {
            m_tm = new TransactionManager(this);
            Register(m_blockTable, null, 1);
            Register(m_layerTable, null, 2);
            Register(m_regAppTable, null, 9);
            Register(m_nod, null, 0xC);
            m_nextHandle = 0xD;
            m_nod.SetAt("ACAD_GROUP", m_groups);
            m_modelSpace = new BlockTableRecord { Name = BlockTableRecord.ModelSpace };
            m_blockTable.Add(m_modelSpace);
            m_blockTable.Add(new BlockTableRecord { Name = "*Paper_Space" });
            m_clayer = m_layerTable.Add(new LayerTableRecord { Name = "0" });
            m_regAppTable.Add(new RegAppTableRecord { Name = "ACAD" });
            m_nextHandle = 0x20;
        }

        internal IEnumerable<DBObject> Objects { get { return s_objects.Values.Where(o => o.m_db == this); } }

        internal void Reserve(long handle) { m_nextHandle = Math.Max(m_nextHandle, handle + 1); }

        internal Dictionary<long, DBObject> m_handles = new Dictionary<long, DBObject>();

        internal DBObject ByHandle(long handle) { DBObject o; return m_handles.TryGetValue(handle, out o) ? o : null; }

        /// <summary>Makes the object database-resident: id, handle (the given one when free), owner.</summary>
        internal ObjectId Register(DBObject o, DBObject owner, long handle = 0)
        {
            if (!o.m_id.IsNull)
            {
                return o.m_id;
            }
            if (handle <= 0 || ByHandle(handle) != null)
            {
                handle = m_nextHandle;
            }
            m_nextHandle = Math.Max(m_nextHandle, handle + 1);
            o.m_db = this;
            o.m_handle = new Handle(handle);
            o.m_owner = owner == null ? ObjectId.Null : owner.m_id;
            o.m_id = new ObjectId(new IntPtr(s_nextId++));
            s_objects[o.m_id.Value] = o;
            m_handles[handle] = o;
            Undo(() => { o.m_erased = true; if (owner != null) owner.Detach(o); });
            o.m_write = false;
            Transaction.OpenForWrite(o);
            o.OnAdded();
            return o.m_id;
        }

        internal void Undo(Action a)
        {
            if (m_transactions.Count > 0)
            {
                m_transactions[m_transactions.Count - 1].m_undo.Add(a);
            }
        }

        internal Autodesk.ProcessPower.DataObjects.PnPDatabase Pnp
        {
            get { return m_pnp ?? (m_pnp = new Autodesk.ProcessPower.DataObjects.PnPDatabase()); }
        }

        public ObjectId BlockTableId { get { return m_blockTable.Id; } }
        public ObjectId LayerTableId { get { return m_layerTable.Id; } }
        public ObjectId RegAppTableId { get { return m_regAppTable.Id; } }
        public ObjectId NamedObjectsDictionaryId { get { return m_nod.Id; } }
        public ObjectId GroupDictionaryId { get { return m_groups.Id; } }
        public ObjectId Clayer { get { return m_clayer; } set { m_clayer = value; } }
        public string Filename { get { return m_filename; } }
        public TransactionManager TransactionManager { get { return m_tm; } }
        public UnitsValue Insunits { get { return m_insunits; } set { m_insunits = value; } }

        public void Dispose()
        {
            foreach (DBObject o in Objects.ToList())
            {
                s_objects.Remove(o.m_id.Value);
            }
        }
    }

    public class TransactionManager
    {
        private Database m_db;
        internal TransactionManager(Database db) { m_db = db; }
        public Transaction StartTransaction()
        {
            Transaction t = new Transaction(m_db);
            m_db.m_transactions.Add(t);
            return t;
        }
        /// <summary>
        /// This returns an ordinary Transaction, not AutoCAD's OpenCloseTransaction, so objects are
        /// released only when the transaction ends.
        /// </summary>
        public Transaction StartOpenCloseTransaction() { return StartTransaction(); }
        /// <summary>
        /// The object opens even when no transaction has been started. AutoCAD's
        /// TransactionManager.GetObject works through the top transaction and needs one to be
        /// active.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode) { return Transaction.Open(id, false, mode); }
    }

    /// <summary>
    /// Abort, or Dispose without Commit, undoes the objects added and the erasures made in it. Objects
    /// opened for write (or added) in it are open for write until it ends.
    /// </summary>
    public class Transaction : IDisposable
    {
        private Database m_db;
        private bool m_done;
        internal List<Action> m_undo = new List<Action>();
        private List<DBObject> m_written = new List<DBObject>();
        internal Transaction(Database db) { m_db = db; }

        internal static void OpenForWrite(DBObject o)
        {
            List<Transaction> open = o.m_db.m_transactions;
            if (!o.m_write && open.Count > 0)
            {
                o.m_write = true;
                open[open.Count - 1].m_written.Add(o);
            }
        }

        internal static DBObject Open(ObjectId id, bool openErased, OpenMode mode)
        {
            DBObject o = id.Obj;
            if (o == null)
            {
                throw new Exception(id.IsNull ? "eNullObjectId" : "eUnknownHandle");
            }
            if (o.m_erased && !openErased)
            {
                throw new Exception("eWasErased");
            }
            if (mode == OpenMode.ForWrite)
            {
                OpenForWrite(o);
            }
            return o;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode) { return Open(id, false, mode); }
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) { return Open(id, openErased, mode); }
        /// <summary>
        /// forceOpenOnLockedLayer is ignored, and no open in this stub checks for locked layers.
        /// AutoCAD refuses to open an entity on a locked layer for write unless this flag is true.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) { return Open(id, openErased, mode); }

        /// <summary>
        /// An object that is not yet in the database is registered here with no owner. In AutoCAD
        /// the object must already have been added, for example by AppendEntity or SetAt, before
        /// this call.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && obj.m_id.IsNull)
            {
                m_db.Register(obj, null);
            }
        }

        private void End(bool commit)
        {
            if (m_done)
            {
                return;
            }
            m_done = true;
            m_written.ForEach(o => o.m_write = false);
            int i = m_db.m_transactions.IndexOf(this);
            if (i >= 0)
            {
                m_db.m_transactions.RemoveAt(i);
            }
            if (commit)
            {
                if (i > 0)
                {
                    m_db.m_transactions[i - 1].m_undo.AddRange(m_undo);
                }
                return;
            }
            // Only the actions recorded through Database.Undo are rolled back, so property changes
            // made inside the transaction stay. AutoCAD's Abort restores every object opened for
            // write.
            for (int k = m_undo.Count - 1; k >= 0; k--)
            {
                m_undo[k]();
            }
        }

        public void Commit() { End(true); }
        public void Abort() { End(false); }
        public void Dispose() { End(false); }
    }

    public class HostApplicationServices
    {
        internal HostApplicationServices() { }
        private static HostApplicationServices s_current = new HostApplicationServices();
        public static Database WorkingDatabase { get; set; }
        public static HostApplicationServices Current { get { return s_current; } }
        /// <summary>
        /// This is a fixed key in the stub, whereas AutoCAD returns the key of the running
        /// installation.
        /// </summary>
        public string UserRegistryProductRootKey { get { return @"Software\Autodesk\AutoCAD\R24.3\ACAD-7101:409"; } }
    }

    public static class SymbolUtilityServices
    {
        public static ObjectId GetBlockModelSpaceId(Database db) { return db.m_modelSpace.Id; }
    }
}
