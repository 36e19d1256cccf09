/*
 * Converts an ObjectId to an ADS name, fetches that entity's result-buffer list and returns it as
 * TypedValue pairs, or null on failure.
 */
using SyleVia;
using System; using Autodesk.AutoCAD.DatabaseServices;using Autodesk.AutoCAD.Runtime;
public class dxfInternalReader
{
	public static TypedValue[] ReadbyObjID(ObjectId oID)
	{
		TypedValue[] tvs = null;
		AdsName adsName;
		ErrorStatus status = AcadPinvokeApi.acdbGetAdsName(out adsName, oID);
		if (status != ErrorStatus.OK) return tvs;
		IntPtr objlist=AcadPinvokeApi.acdbEntGet(adsName);
		// A zero pointer from acdbEntGet leaves the result null.
		if (objlist != IntPtr.Zero)
		{
		// The true argument lets the ResultBuffer own the native list, so disposing it releases
		// that memory.
		using (ResultBuffer resultBuffer = ResultBuffer.Create(objlist, true))
		{
			tvs = resultBuffer.AsArray();
		}
		}
		return tvs;
	}
}
