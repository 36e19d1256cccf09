using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices.MyExtensions
{
    /// <summary>
    /// Lists the data an object writes out, one item per DXF group of the object in the order the
    /// database returns them. The filer type only says how the data is asked for; a copy filer
    /// leaves nothing in the log.
    /// </summary>
    public class DwgDataList : IDisposable
    {
        private List<DwgDataItem> mData;

        private DwgDataList()
        {
            mData = new List<DwgDataItem>();
        }

        public IList<DwgDataItem> Data
        {
            get { return mData; }
        }

        public static DwgDataList DwgOut(DBObject obj, FilerType type)
        {
            DwgDataList dataList = new DwgDataList();
            TypedValue[] values = dxfInternalReader.ReadbyObjID(obj.ObjectId);
            if (values != null)
            {
                foreach (TypedValue tv in values)
                {
                    dataList.mData.Add(new DwgDataItem(GetDataType(tv.TypeCode, tv.Value), tv.Value));
                }
            }
            return dataList;
        }

        /// <summary>
        /// Object ids take their kind from the DXF code range: 330 soft pointer, 340 hard pointer,
        /// 350 soft owner, 360 hard owner.
        /// </summary>
        private static DwgDataType GetDataType(short code, object value)
        {
            if (value is double) return DwgDataType.Real;
            if (value is int) return DwgDataType.Int32;
            if (value is short) return DwgDataType.Int16;
            if (value is byte) return DwgDataType.Byte;
            if (value is long) return DwgDataType.Int64;
            if (value is bool) return DwgDataType.Bool;
            if (value is string) return DwgDataType.Text;
            if (value is byte[]) return DwgDataType.ByteArray;
            if (value is Handle) return DwgDataType.Handle;
            if (value is Point3d) return DwgDataType.Point3d;
            if (value is Point2d) return DwgDataType.Point2d;
            if (value is Vector3d) return DwgDataType.Vector3d;
            if (value is ObjectId)
            {
                if (code >= 360) return DwgDataType.HardOwnershipId;
                if (code >= 350) return DwgDataType.SoftOwnershipId;
                if (code >= 340) return DwgDataType.HardPointerId;
                return DwgDataType.SoftPointerId;
            }
            if (value == null) return DwgDataType.Null;
            return DwgDataType.NotRecognized;
        }

        public void Dispose()
        {
            mData = null;
        }
    }
}
