/*
 * Reads a box's defining values from an entity's DXF data, rebuilds the box as a 3D solid in model
 * space and exports the same values as a property dictionary. Initialize must run first, because
 * DrawMe and GetSRGraphics use only the fields it fills; fields whose codes are absent stay at
 * zero, and the layer stays null. DrawMe builds the solid centred on the origin with its height
 * along Z, then places it between the base and top points with one transform.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using FenteRix;
using SyleVia.IFCManager;

/// <summary>
/// UI-independent of a Box object: a base rectangle and a top rectangle square to the base-to-top
/// axis, with width along the reference vector. Use Solid3d to simulate a box or a tapered box.
/// </summary>
public class DEC_AP_Box : IAPBaseCEntity
{
    Point3d mBasePoint;
    Point3d mTopPoint;
    double mBaseWidth;
    double mBaseLength;
    double mTopWidth;
    double mTopLength;
    Vector3d mOffsetVec;
    /// <summary>
    /// Gives the width direction; DrawMe uses only its part square to the base-to-top axis. It must
    /// not be parallel to that axis, or the cross product that builds the frame is zero.
    /// </summary>
    Vector3d mRefVec;
    int mColorIndex;
    string mLayerName;

    public DEC_AP_Box()
    {
    }

    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Base Point", mBasePoint) + Environment.NewLine
                + PVUtility.PointToStr("Top Point", mTopPoint) + Environment.NewLine
                + PVUtility.VartoStr("Base Width", mBaseWidth) + Environment.NewLine
                + PVUtility.VartoStr("Base Length", mBaseLength) + Environment.NewLine
                + PVUtility.VartoStr("Top Width", mTopWidth) + Environment.NewLine
                + PVUtility.VartoStr("Top Length", mTopLength) + Environment.NewLine
                + PVUtility.VectorToStr("Offset Vector", mOffsetVec) + Environment.NewLine
                + PVUtility.VectorToStr("Reference Vector", mRefVec);
        }
    }

    public string APType
    {
        get { return "AT_BOX"; }
    }

    public int ColorIndex
    {
        get { return mColorIndex; }
    }

    public string LayerName
    {
        get { return mLayerName; }
    }

    /// <summary>
    /// DXF codes: 10 base point, 11 top point, 12 offset vector and 13 reference vector stored as
    /// points, 40 base width, 41 base length, 42 top width, 43 top length, 8 layer. Returns 1 on
    /// success and 0 when a value cannot be read.
    /// </summary>
    public int Initialize(Entity ent)
    {
        // Read before the try, so the colour is kept even when the DXF read fails and 0 is
        // returned.
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        try
        {
            TypedValue[] vValues = dxfInternalReader.ReadbyObjID(ent.ObjectId);
            // A null result from the reader makes this loop throw, and the catch turns that into
            // failure. A code listed twice keeps its last value.
            foreach (TypedValue v in vValues)
            {
                switch (v.TypeCode)
                {
                    case 10:
                        // This is an unboxing cast: a value of another type throws and fails the
                        // whole read.
                        mBasePoint = (Point3d)v.Value;
                        break;
                    case 11:
                        mTopPoint = (Point3d)v.Value;
                        break;
                    case 12:
                        mOffsetVec = ((Point3d)v.Value).GetAsVector();
                        break;
                    case 13:
                        mRefVec = ((Point3d)v.Value).GetAsVector();
                        break;
                    case 40:
                        mBaseWidth = Convert.ToDouble(v.Value);
                        break;
                    case 41:
                        mBaseLength = Convert.ToDouble(v.Value);
                        break;
                    case 42:
                        mTopWidth = Convert.ToDouble(v.Value);
                        break;
                    case 43:
                        mTopLength = Convert.ToDouble(v.Value);
                        break;
                    case 8:
                        mLayerName = (string)v.Value;
                        break;
                }
            }
        }
        catch (System.Exception)
        {
            return DEC_AP_CONST.PV_FAIL;
        }
        return DEC_AP_CONST.PV_SUCCESS;
    }

    /// <summary>
    /// Builds the box centred on the origin with its height along Z, slices the sides of a tapered
    /// box (Slice keeps the side the plane normal points to), then aligns it to the real axes.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection oIdCollection = new ObjectIdCollection();
        double height = PVGeometry.CalculateLength(mBasePoint, mTopPoint);
        double halfHt = height / 2;
        // Example: base width 100 and top width 60 give dx = -20; equal widths give 0, and that
        // pair of sides is not sliced.
        double dx = (mTopWidth - mBaseWidth) / 2;
        double dy = (mTopLength - mBaseLength) / 2;

        using (Transaction oTrans = db.TransactionManager.StartTransaction())
        {
            BlockTable oBt = oTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord oBtr = oTrans.GetObject(oBt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            Solid3d oSol = new Solid3d();
            // Each size is the larger of base and top, so slicing only removes material; the base
            // face is at z = -halfHt and the top face at +halfHt.
            oSol.CreateBox(Math.Max(mBaseWidth, mTopWidth), Math.Max(mBaseLength, mTopLength), height);
            // Each side plane runs from the base edge to the top edge, with its normal pointing
            // into the box.
            if (dx != 0)
            {
                // For base 100, top 60 and height 40, the plane passes through (50, 0, -20) with
                // normal (-40, 0, -20). The top edge point (30, 0, 20) lies on it, because (-20,
                // 0, 40) dotted with the normal is 0.
                oSol.Slice(new Plane(new Point3d(mBaseWidth / 2, 0, -halfHt), new Vector3d(-height, 0, dx)), false);
                oSol.Slice(new Plane(new Point3d(-mBaseWidth / 2, 0, -halfHt), new Vector3d(height, 0, dx)), false);
            }
            // The same cut uses the lengths along Y, so width and length taper independently.
            if (dy != 0)
            {
                oSol.Slice(new Plane(new Point3d(0, mBaseLength / 2, -halfHt), new Vector3d(0, -height, dy)), false);
                oSol.Slice(new Plane(new Point3d(0, -mBaseLength / 2, -halfHt), new Vector3d(0, height, dy)), false);
            }

            Vector3d zAxis = (mTopPoint - mBasePoint).GetNormal();
            // Y is square to both the axis and the reference vector, so X = Y x Z is the reference
            // vector's part square to the axis, normalised. Because CreateBox lays its first size
            // along X, the width follows that direction.
            Vector3d yAxis = zAxis.CrossProduct(mRefVec.GetNormal()).GetNormal();
            Vector3d xAxis = yAxis.CrossProduct(zAxis);
            Point3d midPoint = mBasePoint + (mTopPoint - mBasePoint) * 0.5;
            // Maps the origin to the midpoint and the world axes to the new frame, so the face at
            // z = -halfHt lands on the base point and the opposite face on the top point.
            oSol.TransformBy(Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                midPoint, xAxis, yAxis, zAxis));
            oSol.ColorIndex = mColorIndex;
            oSol.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

            oBtr.AppendEntity(oSol);
            // The transaction takes ownership of the new solid here; without the Commit the solid
            // is discarded.
            oTrans.AddNewlyCreatedDBObject(oSol, true);
            oIdCollection.Add(oSol.ObjectId);

            oTrans.Commit();
        }
        return oIdCollection;
    }

    public SR_Graphic GetSRGraphics()
    {
        // Exports the values that Initialize read, not the built solid's geometry; only the colour
        // index is converted, to RGB.
        Dictionary<string, SR_GeomProperty> prop = new Dictionary<string, SR_GeomProperty>();
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_BASEPOINT, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_BASEPOINT, SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mBasePoint.X, mBasePoint.Y, mBasePoint.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_BASEWIDTH, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_BASEWIDTH, SR_PropertyType.SR_DT_Double, mBaseWidth));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_BASELENGTH, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_BASELENGTH, SR_PropertyType.SR_DT_Double, mBaseLength));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_TOPPOINT, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_TOPPOINT, SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mTopPoint.X, mTopPoint.Y, mTopPoint.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_TOPWIDTH, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_TOPWIDTH, SR_PropertyType.SR_DT_Double, mTopWidth));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_TOPLENGTH, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_TOPLENGTH, SR_PropertyType.SR_DT_Double, mTopLength));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_OFFSETVEC, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_OFFSETVEC, SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mOffsetVec.X, mOffsetVec.Y, mOffsetVec.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_BOX_REFVEC, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_BOX_REFVEC, SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mRefVec.X, mRefVec.Y, mRefVec.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_GRAPHIC_LAYER, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_GRAPHIC_LAYER, SR_PropertyType.SR_DT_String, mLayerName));
        prop.Add(SR_GRAPHIC_CONST.SR_GRAPHIC_COLOR, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_GRAPHIC_COLOR, SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));
        return new SR_Graphic(SR_GRAPHIC_CONST.SR_BOX, prop);
    }
}
