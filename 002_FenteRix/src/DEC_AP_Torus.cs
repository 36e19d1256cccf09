/*
 * Reads a torus segment from a CAD entity's DXF group codes, works out its start and end points,
 * and then either rebuilds it in model space as a solid or reports it as a keyed property set.
 * Initialize must run first, because it fills every field that DrawMe, GetSRGraphics and the
 * getters read. DrawMe revolves a circular profile about the centre and normal. If any step in
 * DrawMe throws, it falls back to DrawMeForBend, which builds a whole torus at the origin, slices
 * it down to the sweep, and moves it into place. GetSRGraphics packs the same fields, including
 * the derived points, into one graphic.
 */
using FenteRix;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

public class DEC_AP_Torus : IAPBaseCEntity
{
    #region Private Fields

    /// <summary>
    /// Centre of the bend; the start and end points turn about the line through it along mNormal.
    /// </summary>
    private Point3d mCenterPoint;
    /// <summary>
    /// Distance from the centre to the tube's centreline; it places the start point and is the
    /// major radius in DrawMeForBend.
    /// </summary>
    private double mRadius;
    /// <summary>
    /// Read from group 11 as a point taken as a vector; it is the axis for both rotations and for
    /// the revolve.
    /// </summary>
    private Vector3d mNormal;
    /// <summary>
    /// Read from group 12; it is normalised only in CalculateStartPt and is used unscaled as the x
    /// axis in DrawMeForBend.
    /// </summary>
    private Vector3d mStartAxis;

    /// <summary>
    /// Angles are in radians, as shown by RotateBy and by the 360-degree shift in DrawMeForBend.
    /// </summary>
    private double mStartAngle;
    private double mSweepAngle;
    /// <summary>
    /// Both solids use only the start tube radius; the end radius is only stored and reported.
    /// </summary>
    private double mTubeStartRadius;
    private double mTubeEndRadius;

    /// <summary>
    /// The end point is the start point turned about the normal by the sweep angle.
    /// </summary>
    private Point3d mStartPnt;
    private Point3d mEndPnt;
    /// <summary>
    /// Taken from the entity, not from the DXF groups; it is applied to the solid and converted to
    /// RGB for the graphic.
    /// </summary>
    private int mColorIndex;
    /// <summary>
    /// Group 8; it stays null when that group is absent.
    /// </summary>
    private string mLayerName;

    #endregion

    #region Constructor
    /// <summary>
    /// Every geometric field starts at zero, so the getters return zeros until Initialize runs;
    /// mLayerName is left null.
    /// </summary>
    public DEC_AP_Torus()
    {
        mCenterPoint = new Point3d();
        mRadius = 0;
        mNormal = new Vector3d();
        mStartAxis = new Vector3d();
        mStartAngle = 0;
        mSweepAngle = 0;
        mTubeStartRadius = 0;
        mTubeEndRadius = 0;
        mStartPnt = new Point3d();
        mEndPnt = new Point3d();
        mColorIndex = 0;
    }

    #endregion
    /// <summary>
    /// Builds a multi-line text dump with one labelled value per line, covering the derived start
    /// and end points.
    /// </summary>
    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Center Point", mCenterPoint) + Environment.NewLine
            + PVUtility.VectorToStr("Normal", mNormal) + Environment.NewLine
            + PVUtility.VectorToStr("Start Axis", mStartAxis) + Environment.NewLine
            + PVUtility.VartoStr("Radius", mRadius) + Environment.NewLine
            + PVUtility.VartoStr("Start Angle", mStartAngle) + Environment.NewLine
            + PVUtility.VartoStr("Sweep Angle", mSweepAngle) + Environment.NewLine
            + PVUtility.VartoStr("Start Radius", mTubeStartRadius) + Environment.NewLine
            + PVUtility.VartoStr("End Radius", mTubeEndRadius) + Environment.NewLine
            + PVUtility.PointToStr("Start Point", mStartPnt) + Environment.NewLine
            + PVUtility.PointToStr("End Point", mEndPnt);
        }
    }

    #region IAPBaseCEntity Members

    public string APType
    {
        // Fixed type tag that identifies this entity kind.
        get { return "AT_TORUS"; }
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
    /// Find Start point in 3D space
    /// </summary>
    private void CalculateStartPt()
    {
        // Worked example: a start axis of (2,0,0) normalises to (1,0,0), times a radius of 5 gives
        // (5,0,0), and adding a centre of (10,0,0) gives (15,0,0), which is then turned by the
        // start angle.
        Vector3d xAxis = mStartAxis.GetNormal();
        xAxis = xAxis.MultiplyBy(this.mRadius);
        xAxis = xAxis.Add(mCenterPoint.GetAsVector());
        mStartPnt = new Point3d(xAxis.X, xAxis.Y, xAxis.Z);
        mStartPnt = PVGeometry.RotatePointAroundLine(mStartPnt, this.mCenterPoint, this.mNormal, this.mStartAngle);
    }

    /// <summary>
    /// Returns PV_SUCCESS or PV_FAIL. The colour lookup and the DXF read sit outside the try, so
    /// exceptions from them reach the caller instead of producing PV_FAIL.
    /// </summary>
    public int Initialize(Entity ent)
    {
        ObjectId objID = ent.ObjectId;
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        // Get entity info from dxf
        TypedValue[] tv = dxfInternalReader.ReadbyObjID(objID);

        try
        {
            // for each typevalue, pull the useful parts
            foreach (TypedValue item in tv)
            {
                // Codes not listed here are ignored. If a code repeats, the last value wins.
                switch (item.TypeCode)
                {
                    case 9:
                        break;
                    case 10:
                        // Each cast throws if a value has an unexpected type; the catch below
                        // turns that into PV_FAIL.
                        mCenterPoint = (Point3d)item.Value;
                        break;
                    case 140:
                        mRadius = (Double)item.Value;
                        break;
                    case 11:
                        // Groups 11 and 12 arrive as points and are read as vectors from the
                        // origin.
                        Point3d p0 = (Point3d)item.Value;
                        this.mNormal = p0.GetAsVector();
                        break;
                    case 12:
                        Point3d p1 = (Point3d)item.Value;
                        this.mStartAxis = p1.GetAsVector();
                        break;
                    case 141:
                        mStartAngle = (Double)item.Value;
                        break;
                    case 142:
                        mSweepAngle = (Double)item.Value;
                        break;
                    case 143:
                        mTubeStartRadius = (Double)item.Value;
                        break;
                    case 144:
                        mTubeEndRadius = (Double)item.Value;
                        break;
                    case 8:
                        mLayerName = (string)item.Value;
                        break;
                    default:
                        break;
                }
            }

            // These run only after the loop, because they need the centre, radius, axis, normal,
            // start and sweep angles, and the group codes can come in any order.
            CalculateStartPt();
            // Turning the start point by the sweep angle about the same axis gives the end of the
            // bend.
            mEndPnt = PVGeometry.RotatePointAroundLine(mStartPnt, this.mCenterPoint, this.mNormal, this.mSweepAngle);
        }
        catch (Exception e)
        {
            // The entity handle is logged so the failing object can be found in the drawing.
            Logger.GLogger.LogError($"PVCTorus.Initialize failed while processing [{objID.Handle.ToString()}]", e.HResult, e.Message);
            return DEC_AP_CONST.PV_FAIL;
        }

        // It's all good, return 1
        return DEC_AP_CONST.PV_SUCCESS;
    }

    /// <summary>
    /// This method is for drawing a torus in the drawing
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        // Returns the new solid's id. If the revolve path throws, it returns whatever the fallback
        // returns, which can be an empty collection.
        ObjectIdCollection newObjs = new ObjectIdCollection();
        try
        {
            using (Transaction myT = db.TransactionManager.StartTransaction())
            {
                BlockTable openedBT = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                // Get a drawing brush
                BlockTableRecord openedBTR = myT.GetObject(openedBT[BlockTableRecord.ModelSpace],
                    OpenMode.ForWrite) as BlockTableRecord;

                // Prepare circle at the start point, facing along the bend there
                Circle circle = new Circle(mStartPnt, this.mNormal.CrossProduct(mStartPnt - mCenterPoint).GetNormal(), this.mTubeStartRadius);
                // Worked example: with the normal on Z, a centre of (10,0,0) and a start point of
                // (15,0,0), the radial direction is +X, and Z cross X is +Y, so the circle lies in
                // the XZ plane across the bend.
                openedBTR.AppendEntity(circle);
                myT.AddNewlyCreatedDBObject(circle, true);

                // Tube is overrevolving axis, so we need to create Region and revolve it on a new axis
                using (Solid3d solid = new Solid3d())
                {
                    DBObjectCollection curveCollection = new DBObjectCollection();
                    curveCollection.Add(circle);
                    // Only the first region is used; if no region is built, the index throws and
                    // DrawMe falls back.
                    Region rg = Region.CreateFromCurves(curveCollection)[0] as Region;

                    RevolveOptionsBuilder optRev = new RevolveOptionsBuilder();
                    optRev.CloseToAxis = false;
                    optRev.DraftAngle = 0.0;
                    optRev.TwistAngle = 0.0;

                    // The profile revolves about the line through the centre along the normal,
                    // from its own position (start 0) through the sweep angle, so the solid begins
                    // at mStartPnt.
                    solid.CreateRevolvedSolid(rg, mCenterPoint, this.mNormal, this.mSweepAngle, 0.0, optRev.ToRevolveOptions());
                    solid.ColorIndex = mColorIndex;
                    // The name returned by CreatePVLayer, built with the "SR_" prefix, becomes the
                    // solid's layer.
                    solid.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");
                    openedBTR.AppendEntity(solid);
                    myT.AddNewlyCreatedDBObject(solid, true);
                    newObjs.Add(solid.ObjectId);

                    // Cleanup circle entity
                    rg.Dispose();
                    // The circle was only needed to build the region, so it is erased once the
                    // solid exists and only the solid id is returned. It is still open for write
                    // from its append.
                    circle.Erase();
                }

                // Without Commit, disposing the transaction aborts it, and the solid and circle
                // are discarded.
                myT.Commit();
            }
        }
        catch (Exception)
        {
            // Any exception lands here after the transaction has been disposed without commit, so
            // the fallback starts from an unchanged model space.
            newObjs = DrawMeForBend(db);
        }

        return newObjs;
    }

    /// <summary>
    /// Builds the bend at the origin around Z, trims it to the sweep, turns it to the start angle,
    /// and then aligns that frame to the centre, start axis and normal. On failure it logs and
    /// returns an empty collection.
    /// </summary>
    private ObjectIdCollection DrawMeForBend(Database db)
    {
        ObjectIdCollection newObjs = new ObjectIdCollection();
        try
        {
            using (Transaction myT = db.TransactionManager.StartTransaction())
            {
                BlockTable openedBT = myT.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord openedBTR = myT.GetObject(openedBT[BlockTableRecord.ModelSpace],
                    OpenMode.ForWrite) as BlockTableRecord;

                Solid3d solid = new Solid3d();
                // Full torus centred at the origin about Z, with mRadius as the major radius and
                // the start tube radius as the minor radius.
                solid.CreateTorus(this.mRadius, this.mTubeStartRadius);
                // Determine Slice first plane to start from 0 angle.
                Vector3d upHill = Vector3d.YAxis;
                // The first cut is the plane through the origin with normal Y; Slice keeps one
                // half, so the remaining part begins on the X axis at angle zero.
                Plane plane = new Plane(Point3d.Origin, upHill);
                solid.Slice(plane, false);
                // Worked example: for a sweep of pi/2, Y rotated about Z gives (-1,0,0), and the
                // negation gives (1,0,0), so the second cut leaves the quarter between +X and +Y.
                upHill = -upHill.RotateBy(mSweepAngle, Vector3d.ZAxis);
                plane = new Plane(Point3d.Origin, upHill);
                solid.Slice(plane, false);
                // A negative start angle is shifted by a full turn, so -pi/2 becomes 3pi/2; both
                // give the same rotation.
                double rotateAngle = mStartAngle < 0 ? mStartAngle + PVGeometry.DegreesToRadians(360) : mStartAngle;
                solid.TransformBy(Matrix3d.Rotation(rotateAngle, Vector3d.ZAxis, Point3d.Origin));

                Matrix3d trans;
                var xAxis = this.mStartAxis;
                var zAxis = this.mNormal;
                // The y axis is normal cross start axis, which completes the target frame used by
                // the alignment.
                var yAxis = zAxis.CrossProduct(xAxis);

                // Maps the origin and the world axes onto the centre and the start-axis, y and
                // normal frame, carrying the trimmed torus into place.
                trans = Matrix3d.AlignCoordinateSystem(
                    Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                    mCenterPoint, xAxis, yAxis, zAxis);
                solid.TransformBy(trans);
                solid.ColorIndex = mColorIndex;
                openedBTR.AppendEntity(solid);
                myT.AddNewlyCreatedDBObject(solid, true);
                newObjs.Add(solid.ObjectId);

                myT.Commit();
            }
        }
        catch (Exception e)
        {
            // The error is logged and execution continues, so the caller gets an empty collection.
            Logger.GLogger.LogError("PCTorus.DrawMeForBend failed while processing ", e.HResult, e.Message);
        }
        return newObjs;
    }
    #endregion

    public double Radius
    {
        get { return this.mRadius; }
    }

    public Vector3d StartAxis
    {
        get { return this.mStartAxis; }
    }

    public double StartAngle
    {
        get { return this.mStartAngle; }
    }

    public double SweepAngle
    {
        get { return this.mSweepAngle; }
    }

    public double TubeStartRadius
    {
        get { return this.mTubeStartRadius; }
    }

    public double TubeEndRadius
    {
        get { return this.mTubeEndRadius; }
    }

    /// <summary>
    /// This is the point computed in Initialize; before Initialize runs it is the origin.
    /// </summary>
    public Point3d StartPoint
    {
        get { return this.mStartPnt; }
    }
    /// <summary>
    /// Every key is a fixed string, and each is added once; the layer value can be null, and the
    /// colour index is converted to RGB before it is stored.
    /// </summary>
    public SyleVia.IFCManager.SR_Graphic GetSRGraphics()
    {
        var geomProperties = new Dictionary<string, SyleVia.IFCManager.SR_GeomProperty>();
        geomProperties.Add("TORUS_CENTERPOINT", new SyleVia.IFCManager.SR_GeomProperty("TORUS_CENTERPOINT", SyleVia.IFCManager.SR_PropertyType.SR_DT_Point3D, new SyleVia.IFCManager.SR_Point3D(mCenterPoint.X, mCenterPoint.Y, mCenterPoint.Z)));
        geomProperties.Add("TORUS_RADIUS", new SyleVia.IFCManager.SR_GeomProperty("TORUS_RADIUS", SyleVia.IFCManager.SR_PropertyType.SR_DT_Double, mRadius));
        geomProperties.Add("TORUS_NORMAL", new SyleVia.IFCManager.SR_GeomProperty("TORUS_NORMAL", SyleVia.IFCManager.SR_PropertyType.SR_DT_Vector3D, new SyleVia.IFCManager.SR_Vector3D(mNormal.X, mNormal.Y, mNormal.Z)));
        geomProperties.Add("TORUS_STARTAXIS", new SyleVia.IFCManager.SR_GeomProperty("TORUS_STARTAXIS", SyleVia.IFCManager.SR_PropertyType.SR_DT_Vector3D, new SyleVia.IFCManager.SR_Vector3D(mStartAxis.X, mStartAxis.Y, mStartAxis.Z)));
        geomProperties.Add("TORUS_STARTANGLLE", new SyleVia.IFCManager.SR_GeomProperty("TORUS_STARTANGLLE", SyleVia.IFCManager.SR_PropertyType.SR_DT_Double, mStartAngle));
        geomProperties.Add("TORUS_SWEEPNGLLE", new SyleVia.IFCManager.SR_GeomProperty("TORUS_SWEEPNGLLE", SyleVia.IFCManager.SR_PropertyType.SR_DT_Double, mSweepAngle));
        geomProperties.Add("TORUS_TUBESTARTRADIUS", new SyleVia.IFCManager.SR_GeomProperty("TORUS_TUBESTARTRADIUS", SyleVia.IFCManager.SR_PropertyType.SR_DT_Double, mTubeStartRadius));
        geomProperties.Add("TORUS_TUBEENDRADIUS", new SyleVia.IFCManager.SR_GeomProperty("TORUS_TUBEENDRADIUS", SyleVia.IFCManager.SR_PropertyType.SR_DT_Double, mTubeEndRadius));
        geomProperties.Add("TORUS_TUBESTARTPOINT", new SyleVia.IFCManager.SR_GeomProperty("TORUS_TUBESTARTPOINT", SyleVia.IFCManager.SR_PropertyType.SR_DT_Point3D, new SyleVia.IFCManager.SR_Point3D(mStartPnt.X, mStartPnt.Y, mStartPnt.Z)));
        geomProperties.Add("TORUS_TUBEENDPOINT", new SyleVia.IFCManager.SR_GeomProperty("TORUS_TUBEENDPOINT", SyleVia.IFCManager.SR_PropertyType.SR_DT_Point3D, new SyleVia.IFCManager.SR_Point3D(mEndPnt.X, mEndPnt.Y, mEndPnt.Z)));
        geomProperties.Add("LAYER", new SyleVia.IFCManager.SR_GeomProperty("LAYER", SyleVia.IFCManager.SR_PropertyType.SR_DT_String, mLayerName));
        geomProperties.Add("COLOR", new SyleVia.IFCManager.SR_GeomProperty("COLOR", SyleVia.IFCManager.SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));
        return new SyleVia.IFCManager.SR_Graphic("SR_TORUS", geomProperties);
    }

}
