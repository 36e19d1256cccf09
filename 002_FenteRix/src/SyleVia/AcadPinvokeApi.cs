/*
 * Declares native AutoCAD entry points for reading entity data by AdsName and for turning an
 * ObjectId into an AdsName.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;
using System.Runtime.InteropServices;

using Autodesk.AutoCAD.Runtime;

namespace SyleVia
{
    internal class AcadPinvokeApi
    {
        [DllImport("accore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr acdbEntGet(Autodesk.AutoCAD.DatabaseServices.AdsName objName);

        [DllImport("accore.dll", CallingConvention = CallingConvention.Cdecl)]
        internal static extern IntPtr acdbEntGetX(Autodesk.AutoCAD.DatabaseServices.AdsName objName, IntPtr app);

        /// <summary>
        /// Bound by its C++ mangled export name, so the signature must match that exact export.
        /// </summary>
        [DllImport("acdb24.dll", EntryPoint = "?acdbGetAdsName@@YA?AW4ErrorStatus@Acad@@AEAY01_JVAcDbObjectId@@@Z", CallingConvention = CallingConvention.Cdecl)]
        internal static extern Autodesk.AutoCAD.Runtime.ErrorStatus acdbGetAdsName(out Autodesk.AutoCAD.DatabaseServices.AdsName objName, Autodesk.AutoCAD.DatabaseServices.ObjectId id);
    }
}
