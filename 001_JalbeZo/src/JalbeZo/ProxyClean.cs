/*
 * Both walks run inside one transaction and share EraseIfProxy. It checks each object's runtime
 * class name, and only on a match upgrades the object from read to write and erases it. Model
 * space is searched for proxy entities and the named-object dictionary tree for proxy objects. The
 * two counts are printed after the commit.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace JalbeZo
{
    /// <summary>
    /// Erases the proxy entities of model space and the proxy objects of the named-object
    /// dictionary (searched through its sub-dictionaries) in the active drawing.
    /// </summary>
    public static class ProxyClean
    {
        public static void searchAndEraseProxy()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            int entities = 0;
            int objects = 0;
            // Erasures persist only through the Commit below. If an exception occurs before it,
            // the transaction is disposed uncommitted and every erasure is aborted.
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                foreach (ObjectId id in (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {
                    entities += EraseIfProxy(tr.GetObject(id, OpenMode.ForRead), "AcDbProxyEntity");
                }
                objects = EraseProxyObjects((DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead), tr);
                tr.Commit();
            }
            doc.Editor.WriteMessage("\n{0} proxy entities and {1} proxy objects erased.\n", entities, objects);
        }

        private static int EraseProxyObjects(DBDictionary dict, Transaction tr)
        {
            int count = 0;
            foreach (DBDictionaryEntry entry in dict)
            {
                DBObject obj = tr.GetObject(entry.Value, OpenMode.ForRead);
                count += obj is DBDictionary ? EraseProxyObjects((DBDictionary)obj, tr) : EraseIfProxy(obj, "AcDbProxyObject");
            }
            return count;
        }

        private static int EraseIfProxy(DBObject obj, string proxyClass)
        {
            if (obj.GetRXClass().Name != proxyClass)
                return 0;
            // Objects arrive opened for read, and Erase needs write access, so only matching
            // objects are upgraded.
            obj.UpgradeOpen();
            obj.Erase();
            return 1;
        }
    }
}
