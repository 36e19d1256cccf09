using System;

namespace Autodesk.AutoCAD.DatabaseServices.MyExtensions
{
    /// <summary>
    /// One value written out by an object, with the kind of data it is.
    /// </summary>
    public class DwgDataItem
    {
        private DwgDataType mType;
        private object mValue;

        public DwgDataItem(DwgDataType type, object value)
        {
            mType = type;
            mValue = value;
        }

        public object Value
        {
            get { return mValue; }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", mType, mValue);
        }
    }
}
