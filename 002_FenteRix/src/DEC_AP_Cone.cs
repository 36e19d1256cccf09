/*
 * Reads a cone or truncated cone from an entity's DXF data, rebuilds it as a 3D solid in model
 * space and exports the same values as a property dictionary. Initialize fills every field that
 * DrawMe and GetSRGraphics use, so it must run first. Codes it does not find leave points and
 * radii at zero and the layer null. DrawMe builds the solid along Z in a local frame and places it
 * onto the base-to-apex segment with one transform.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using FenteRix;
using SyleVia.IFCManager;

/// <summary>
/// UI-independent of a Cone object.
/// Use Solid3d frustum to simulate a cone or a truncated cone.
/// </summary>
public class DEC_AP_Cone : IAPBaseCEntity
{
    Point3d mBasePoint;
    Point3d mApexPoint;
    Vector3d mOffsetVec;
    /// <summary>
    /// Together with mApexRadius, it sets the shape: an apex radius of 0 gives a pointed cone, and
    /// a non-zero one gives a truncated cone.
    /// </summary>
    double mBaseRadius;
    double mApexRadius;
    int mColorIndex;
    string mLayerName;

    public DEC_AP_Cone()
    {
    }

    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Base Point", mBasePoint) + Environment.NewLine
                + PVUtility.PointToStr("Apex Point", mApexPoint) + Environment.NewLine
                + PVUtility.VectorToStr("Offset Vector", mOffsetVec) + Environment.NewLine
                + PVUtility.VartoStr("Base Radius", mBaseRadius) + Environment.NewLine
                + PVUtility.VartoStr("Apex Radius", mApexRadius);
        }
    }

    public string APType
    {
        get { return "AT_CONE"; }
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
    /// DXF codes: 10 base point, 11 apex point, 12 offset vector stored as a point, 40 base radius,
    /// 41 apex radius, 8 layer. Returns 1 on success and 0 when a value cannot be read.
    /// </summary>
    public int Initialize(Entity ent)
    {
        // Taken before the try, so it is set even when the DXF read fails.
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        try
        {
            TypedValue[] vValues = dxfInternalReader.ReadbyObjID(ent.ObjectId);
            // A null reader result throws here, and the catch reports it as failure. A repeated
            // code keeps its last value, and a value whose type does not match its cast also ends
            // the read with failure.
            foreach (TypedValue v in vValues)
            {
                switch (v.TypeCode)
                {
                    case 10:
                        mBasePoint = (Point3d)v.Value;
                        break;
                    case 11:
                        mApexPoint = (Point3d)v.Value;
                        break;
                    case 12:
                        mOffsetVec = ((Point3d)v.Value).GetAsVector();
                        break;
                    case 40:
                        mBaseRadius = Convert.ToDouble(v.Value);
                        break;
                    case 41:
                        mApexRadius = Convert.ToDouble(v.Value);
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
    /// Builds the frustum along Z from the origin, then maps that axis onto base-to-apex.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection oIdCollection = new ObjectIdCollection();
        // Straight-line distance between the base and apex points; for example, base (0, 0, 0) and
        // apex (3, 4, 0) give 5.
        double height = PVGeometry.CalculateLength(mBasePoint, mApexPoint);

        using (Transaction oTrans = db.TransactionManager.StartTransaction())
        {
            BlockTable oBt = oTrans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord oBtr = oTrans.GetObject(oBt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            Solid3d oSol = new Solid3d();
            // CreateFrustum is centred on the origin, so it is lifted by half its height first.
            oSol.CreateFrustum(height, mBaseRadius, mBaseRadius, mApexRadius);
            // Continuing the example, the frustum spans z = -2.5 to 2.5, and this step moves it to
            // 0 to 5, so the base circle sits on the origin before placement.
            oSol.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, height / 2)));
            // The source segment is the frustum's own axis, from the origin to (0, 0, height), so
            // the base-radius end goes to mBasePoint and the apex-radius end to mApexPoint.
            oSol.TransformBy(PVGeometry.CalculateTransformationMatrix(Point3d.Origin, new Point3d(0, 0, height), mBasePoint, mApexPoint));
            oSol.ColorIndex = mColorIndex;
            // The colour is the one read from the source entity, and the layer is made through
            // CreatePVLayer from the read layer name with the "SR_" argument.
            oSol.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

            oBtr.AppendEntity(oSol);
            // Ownership passes to the transaction here; the new solid is kept only through the
            // Commit that follows.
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
        prop.Add(SR_GRAPHIC_CONST.SR_CONE_BASEPOINT, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_CONE_BASEPOINT, SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mBasePoint.X, mBasePoint.Y, mBasePoint.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_CONE_BASERADIUS, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_CONE_BASERADIUS, SR_PropertyType.SR_DT_Double, mBaseRadius));
        prop.Add(SR_GRAPHIC_CONST.SR_CONE_APEXPOINT, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_CONE_APEXPOINT, SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mApexPoint.X, mApexPoint.Y, mApexPoint.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_CONE_APEXRADIUS, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_CONE_APEXRADIUS, SR_PropertyType.SR_DT_Double, mApexRadius));
        prop.Add(SR_GRAPHIC_CONST.SR_CONE_OFFSETVEC, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_CONE_OFFSETVEC, SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mOffsetVec.X, mOffsetVec.Y, mOffsetVec.Z)));
        prop.Add(SR_GRAPHIC_CONST.SR_GRAPHIC_LAYER, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_GRAPHIC_LAYER, SR_PropertyType.SR_DT_String, mLayerName));
        prop.Add(SR_GRAPHIC_CONST.SR_GRAPHIC_COLOR, new SR_GeomProperty(SR_GRAPHIC_CONST.SR_GRAPHIC_COLOR, SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));
        return new SR_Graphic(SR_GRAPHIC_CONST.SR_CONE, prop);
    }
}
