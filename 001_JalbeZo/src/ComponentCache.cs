using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Interop.Common;
using FenteRix;
using System.Collections.Generic;

/// <summary>
/// Two-level store: a one-entry memo of the last object asked about, backed by a dictionary keyed
/// on the COM ObjectID. Every query reads the group afresh and replaces both, since the group's data
/// can change and a closed drawing's pointer values can be reused by another drawing's objects.
/// </summary>
public class ComponentCache
{
    private static Dictionary<long, SR_CompGroup> mCompCache;
    private static long mObjectID;
    private static SR_CompGroup mCurrComp;

    private static SR_CompGroup AddtoCache(AcadObject obj)
    {
        SR_CompGroup comp;

        if (mCompCache == null)
            mCompCache = new Dictionary<long, SR_CompGroup>();

        // The COM ObjectID is the native pointer value, so it can be wrapped straight into a
        // managed ObjectId.
        comp = SR_CompGroup.GetSRGrp(new ObjectId((System.IntPtr)obj.ObjectID));
        mCompCache[obj.ObjectID] = comp;
        return comp;

    }

    private static SR_CompGroup SearchEntity(AcadObject obj)
    {
        SR_CompGroup comp = null;

        if (obj != null)
        {
            comp = AddtoCache(obj);
            mCurrComp = comp;
            mObjectID = obj.ObjectID;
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
