/*
 * Reads a torus segment with a rectangular cross section from an entity's DXF group codes into
 * private fields. It rebuilds that segment as a revolved 3D solid in model space and exports the
 * same fields as a named property set. Initialize must run first, because DrawMe and GetSRGraphics
 * only read the fields it fills, and any field it does not set stays zero or empty. DrawMe sweeps
 * a rectangle, offset by the radius, around the Z axis. It then moves the solid into the frame
 * given by the center, start axis and normal, and turns it by the start angle.
 */
using FenteRix;
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;


using static FenteRix.Logger;
using SyleVia.IFCManager;

/// <summary>
/// Holds one torus segment between the Initialize call and the later DrawMe or GetSRGraphics calls;
/// all state lives in the private fields, which start as zero points, zero vectors, zeros and an
/// empty layer name.
/// </summary>
public class DEC_AP_RTorus : IAPBaseCEntity
{
    /// <summary>
    /// Center of the sweep; DrawMe maps the world origin here, so the revolve axis passes through
    /// this point.
    /// </summary>
    private Point3d mCenterPoint = new Point3d(0, 0, 0); 
    /// <summary>
    /// Distance from the center to the middle of the cross section; DrawMe shifts the rectangle
    /// this far along X before revolving it.
    /// </summary>
    private double mRadius = 0.0;

    private Vector3d mNormal = new Vector3d(0, 0, 0);          // The normal defining the plane of the arc
    private Vector3d mStartAxis = new Vector3d(0, 0, 0);       // The start axis of the arc
    private double mStartAngle = 0.0;     // The start angle of the arc
    private double mSweepAngle = 0.0;     // The sweep angle of the arc
    
    /// <summary>
    /// Widths lie along the radius and heights along the normal once the solid is placed; DrawMe
    /// uses only the larger of the start and end values for each, halved.
    /// </summary>
    private double mTubeStartWidth = 0.0;       // tube start width
    private double mTubeStartHeight = 0.0;       // tube start height
    private double mTubeEndWidth = 0.0;       // tube end width
    private double mTubeEndHeight = 0.0;       // tube end height

    /// <summary>
    /// Taken from the entity itself in Initialize, not from the group codes.
    /// </summary>
    private int mColorIndex = 0;
    private String mLayerName = "";



    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Center Point", mCenterPoint) + System.Environment.NewLine
                    + PVUtility.VectorToStr("Normal", mNormal) + System.Environment.NewLine
                    + PVUtility.VectorToStr("Start Axis", mStartAxis) + System.Environment.NewLine
                    + PVUtility.VartoStr("Radius", mRadius) + System.Environment.NewLine
                    + PVUtility.VartoStr("Start Angle", mStartAngle) + System.Environment.NewLine
                    + PVUtility.VartoStr("Sweep Angle", mSweepAngle) + System.Environment.NewLine
                    + PVUtility.VartoStr("Start Radius", mTubeStartWidth) + System.Environment.NewLine
                    + PVUtility.VartoStr("End Radius", mTubeStartHeight) + System.Environment.NewLine
                    + PVUtility.VartoStr("Start Point", mTubeEndWidth) + System.Environment.NewLine
                    + PVUtility.VartoStr("End Point", mTubeEndHeight);

        }
    }



    public string APType
    {
        get
        {
            return "AT_RTORUS";
        }
    }


    public int ColorIndex
    {
        get
        {
            return mColorIndex;
        }
    }

    public string LayerName
    {
        get
        {
            return mLayerName;
        }
    }


    public DEC_AP_RTorus()
    {
    }


    private void CalculateStartPt()
    {
        Vector3d lvec = this.mStartAxis.GetNormal();
        lvec = lvec.MultiplyBy(mRadius);
        lvec = lvec.Add(this.mCenterPoint.GetAsVector());

    }

    /// <summary>
    /// Fills the fields from the group codes of one entity and returns PV_SUCCESS, or PV_FAIL when
    /// a value cannot be cast to the type its code expects.
    /// </summary>
    public Int32 Initialize(Entity ent)
    {
        ObjectId entID = ent.ObjectId;
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);
        // Called outside the try, so an exception from this read reaches the caller instead of
        // turning into PV_FAIL.
        TypedValue[] ltv = dxfInternalReader.ReadbyObjID(entID);

        try
        {
            // Unknown codes are ignored, a missing code leaves the field's default, and a repeated
            // code keeps its last value.
            foreach (TypedValue tv in ltv)
            {
                switch (tv.TypeCode)
                {
                    case 10:
                        {
                            mCenterPoint = (Point3d)tv.Value;
                            break;
                        }

                    case 140:
                        {
                            mRadius = (Double)tv.Value;
                            break;
                        }

                    case 11:    //Normal
                        {
                            // The value arrives as a point, so it becomes a vector from the origin
                            // with the same coordinates.
                            Point3d Pt = (Point3d)tv.Value;
                            mNormal = Pt.GetAsVector();
                            break;
                        }

                    case 12:    //Start Axis
                        {
                            Point3d Pt = (Point3d)tv.Value;
                            mStartAxis = Pt.GetAsVector();
                            break;
                        }

                   case 141:
                        {
                            // Used in radians by Matrix3d.Rotation in DrawMe.
                            mStartAngle = (Double)tv.Value;
                            break;
                        }
                   case 142:
                        {
                            // Passed straight to Solid3d.Revolve as the sweep in radians.
                            mSweepAngle = (Double)tv.Value;
                            break;
                        }
                    case 143:
                        {
                            mTubeStartWidth = (Double)tv.Value;
                            break;
                        }
                    case 144:
                        {
                            mTubeStartHeight = (Double)tv.Value;
                            break;
                        }
                    case 145:
                        {
                            mTubeEndWidth = (Double)tv.Value;
                            break;
                        }
                    case 146:
                        {
                            mTubeEndHeight = (Double)tv.Value;
                            break;
                        }
                    case 8:    //Layer Name
                        {
                            mLayerName = (String)tv.Value;
                            break;
                        }
                }
            }
        }
        catch (System.Exception exp)
        {
            // A failed cast stops the loop, and the fields set before it keep their new values.
            GLogger.LogError("PVCTorus.Initialize failed while processing [" + entID.Handle.ToString() + "]", exp.HResult, exp.Message);
            return DEC_AP_CONST.PV_FAIL;
        }

        return DEC_AP_CONST.PV_SUCCESS;
    }

    /// <summary>
    /// Builds the solid inside one transaction and returns a collection holding its id, or an empty
    /// collection if any step throws.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection lentCol = new ObjectIdCollection();

        try
        {
            using (var objTr = db.TransactionManager.StartTransaction())
            {
                var btRecord = objTr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var brecMod = objTr.GetObject(btRecord[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                Solid3d sol3d = new Solid3d();

                // Create a 2D rectangle to be revolved. Start by creating the four corners of 
                // the rectangle using the larger of the start and end tube sizes for the cross section

                double maxTubeWidth = Math.Max(mTubeStartWidth, mTubeEndWidth) / 2;
                double maxTubeHeight = Math.Max(mTubeStartHeight, mTubeEndHeight) / 2;

                // With half-width 3 and half-height 1, the corners are (-3,0,-1), (3,0,-1),
                // (3,0,1) and (-3,0,1): a rectangle in the XZ plane centered on the origin.
                Point3d pt1 = new Point3d(0 - maxTubeWidth, 0, 0 - maxTubeHeight);
                Point3d pt2 = new Point3d(maxTubeWidth, 0, 0 - maxTubeHeight);
                Point3d pt3 = new Point3d(maxTubeWidth, 0, maxTubeHeight);
                Point3d pt4 = new Point3d(0 - maxTubeWidth, 0, maxTubeHeight);

                // With radius 10, this moves the corners to X = 7 and X = 13, so the revolve about
                // Z below leaves a hole of radius 7.
                Matrix3d mat = Matrix3d.Displacement(new Vector3d(mRadius, 0, 0));
                pt1 = pt1.TransformBy(mat);
                pt2 = pt2.TransformBy(mat);
                pt3 = pt3.TransformBy(mat);
                pt4 = pt4.TransformBy(mat);

                Line linePt1Pt2 = new Line(pt1, pt2);
                Line linePt2Pt3 = new Line(pt2, pt3);
                Line linePt3Pt4 = new Line(pt3, pt4);
                Line linePt4Pt1 = new Line(pt4, pt1);

                DBObjectCollection crv2ds = new DBObjectCollection();

                crv2ds.Add(linePt1Pt2);
                crv2ds.Add(linePt2Pt3);
                crv2ds.Add(linePt3Pt4);
                crv2ds.Add(linePt4Pt1);
                crv2ds.Add(linePt1Pt2);
                crv2ds.Add(linePt2Pt3);
                crv2ds.Add(linePt3Pt4);
                crv2ds.Add(linePt4Pt1);

                // Takes the first region built from the curves; an empty result throws here, and
                // the catch logs it.
                Region reg = Region.CreateFromCurves(crv2ds)[0] as Region;

                // If the first result is not a Region, the revolve is skipped and the solid goes
                // on to be placed as created.
                if (reg != null)
                {
                    // Call the Revolve method on the 2D rectangle using the parameters 
                    // extracted from the file
                    sol3d.Revolve(reg, Point3d.Origin, Vector3d.ZAxis, mSweepAngle);
                    reg.Dispose();
                }
                // The edges are not in the database and are no longer needed.
                linePt1Pt2.Dispose();
                // Each line was created with new and never appended to the database, so it has to
                // be disposed here.
                linePt2Pt3.Dispose();
                linePt3Pt4.Dispose();
                linePt4Pt1.Dispose();



                // Maps the world origin to the center, X to the start axis, Y to normal × start
                // axis and Z to the normal, so the ring that was swept about Z now lies in the
                // plane of the normal and starts along the start axis.
                mat = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                                    mCenterPoint, mStartAxis, mNormal.CrossProduct(mStartAxis), mNormal);
                sol3d.TransformBy(mat);

                // Applied after the alignment because the axis and point are in world coordinates:
                // the solid turns about the normal through the center, so the sweep begins
                // mStartAngle past the start axis.
                mat = Matrix3d.Rotation(mStartAngle, mNormal, mCenterPoint);
                sol3d.TransformBy(mat);

                sol3d.ColorIndex = mColorIndex;
                // The layer name assigned is the one the helper returns for the stored name, not
                // the stored name itself.
                sol3d.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

                brecMod.AppendEntity(sol3d);
                // The solid must be appended to model space before it is registered with the
                // transaction, or its ObjectId would not be valid for the collection.
                objTr.AddNewlyCreatedDBObject(sol3d, true);

                lentCol.Add(sol3d.ObjectId);

                objTr.Commit();
            }
        }
        catch (System.Exception exp)
        {
            // Commit was not reached, so disposing the transaction discards the solid, and the
            // returned collection is empty.
            GLogger.LogError("RTorus.DrawMe failed while processing ", exp.HResult, exp.Message);
        }


        return lentCol;

    }

    /// <summary>
    /// Exports every stored field under a fixed key, and the key is repeated inside each property;
    /// Dictionary.Add throws on a duplicate, so each key must stay unique.
    /// </summary>
    public SR_Graphic GetSRGraphics()
    {
        var tempdict = new Dictionary<string, SR_GeomProperty>();
        tempdict.Add("RTORUS_CENTERPOINT", new SR_GeomProperty("RTORUS_CENTERPOINT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mCenterPoint.X, mCenterPoint.Y, mCenterPoint.Z)));
        tempdict.Add("RTORUS_RADIUS", new SR_GeomProperty("RTORUS_RADIUS", SR_PropertyType.SR_DT_Double, mRadius));
        tempdict.Add("RTORUS_NORMAL", new SR_GeomProperty("RTORUS_NORMAL", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mNormal.X, mNormal.Y, mNormal.Z)));
        tempdict.Add("RTORUS_STARTAXIS", new SR_GeomProperty("RTORUS_STARTAXIS", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mStartAxis.X, mStartAxis.Y, mStartAxis.Z)));
        tempdict.Add("RTORUS_STARTANGLE", new SR_GeomProperty("RTORUS_STARTANGLE", SR_PropertyType.SR_DT_Double, mStartAngle));
        tempdict.Add("RTORUS_SWEEPANGLE", new SR_GeomProperty("RTORUS_SWEEPANGLE", SR_PropertyType.SR_DT_Double, mSweepAngle));
        tempdict.Add("RTORUS_TUBESTARTWIDTH", new SR_GeomProperty("RTORUS_TUBESTARTWIDTH", SR_PropertyType.SR_DT_Double, mTubeStartWidth));
        tempdict.Add("RTORUS_TUBESTARTHEIGHT", new SR_GeomProperty("RTORUS_TUBESTARTHEIGHT", SR_PropertyType.SR_DT_Double, mTubeStartHeight));
        tempdict.Add("RTORUS_TUBEENDWIDTH", new SR_GeomProperty("RTORUS_TUBEENDWIDTH", SR_PropertyType.SR_DT_Double, mTubeEndWidth));
        tempdict.Add("RTORUS_TUBEENDHEIGHT", new SR_GeomProperty("RTORUS_TUBEENDHEIGHT", SR_PropertyType.SR_DT_Double, mTubeEndHeight));
        tempdict.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));
        // The color index is converted to RGB through the helper, while the raw index is kept only
        // in the field.
        tempdict.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));

        return new SR_Graphic("SR_RTORUS", tempdict);
    }
}
