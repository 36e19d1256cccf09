/*
 * Defines the integer codes that tag each kind of value a DWG property can hold, from scalars and
 * text through object ids, points, vectors and unsigned integers. The enum's note says these names
 * and codes feed a JSON mapping, so renaming or renumbering one changes that mapping.
 */
using System;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DatabaseServices.MyExtensions
{
    /// <summary>
    /// propName_TypeCode are used in JSON mapping function, be careful while changing it.
    /// </summary>
    public enum DwgDataType : int
    {
        Null = 0,
        Real = 1,
        Int32 = 2,
        Int16 = 3,
        Int8 = 4,
        Text = 5,
        BChunk = 6,
        Handle = 7,
        HardOwnershipId = 8,
        SoftOwnershipId = 9,
        HardPointerId = 10,
        SoftPointerId = 11,
        Real3 = 12,
        Int64 = 13,
        /// <summary>
        /// Codes 14 through 18 are unassigned, so numbering jumps from Int64 at 13 to 19 here.
        /// </summary>
        NotRecognized = 19,
        Point3d = 20,
        Point2d = 21,
        ByteArray = 22,
        Byte = 23,
        Bool = 24,
        Ptr = 25,
        Scale3d = 26,
        Vector3d = 27,
        Vector2d = 28,
        UInt16 = 29,
        UInt32 = 30,
        UInt64 = 31
    }
    
}
