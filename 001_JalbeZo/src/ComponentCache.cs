using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop.Common;
using FenteRix;
using System.Collections.Generic;

/// <summary>
/// Two-level lookup: a one-entry memo of the last object asked about, backed by a dictionary keyed
/// on the COM ObjectID. Entries are never evicted, so a stale group stays until the process ends.
/// </summary>
public class ComponentCache
{
    private static Dictionary<long, SR_CompGroup> mCompCache;
    private static long mObjectID;
    private static SR_CompGroup mCurrComp;

    private static SR_CompGroup AddtoCache(AcadObject obj)
    {
        SR_CompGroup comp;

        if (mCompCache != null)
        {
            if (mCompCache.TryGetValue(obj.ObjectID, out comp))
                return comp;
        }
        else
            mCompCache = new Dictionary<long, SR_CompGroup>();

        // The COM ObjectID is the native pointer value, so it can be wrapped straight into a
        // managed ObjectId.
        comp = SR_CompGroup.GetSRGrp(new ObjectId((System.IntPtr)obj.ObjectID));
        mCompCache.Add(obj.ObjectID, comp);
        return comp;

    }

    private static SR_CompGroup SearchEntity(AcadObject obj)
    {
        SR_CompGroup comp = null;

        if (obj != null)
        {
            // Repeated property queries for the same entity skip the dictionary entirely;
            // mObjectID starts at 0, so an object whose ID is 0 would hit the empty memo and yield
            // null.
            if (mObjectID == obj.ObjectID)
            {
                comp = mCurrComp;
            }
            else
            {
                comp = AddtoCache(obj);
                mCurrComp = comp;
                mObjectID = obj.ObjectID;
            }
        }


        return comp;
    }


    public static object GetEntityProperty(object pUnk, string propName)
    {
        // A non-AcadObject argument becomes null and yields null rather than throwing.
        SR_CompGroup comp = SearchEntity(pUnk as AcadObject);

        if (comp != null)
            return comp.GetMProperty(propName);

        return null;
    }

    public static string GetEntityType(object pUnk)
    {
        SR_CompGroup comp = SearchEntity(pUnk as AcadObject);

        if (comp != null)
            return comp.CompType;

        return "Unknown";
    }
}
