/*
 * Turns an entity's stored group-code data into a square-to-round transition: a solid that tapers
 * from a width-by-height rectangle at the start point to a circle at the end point. Initialize
 * reads the entity's values into fields and builds the centerline, which GetCircle and DrawMe both
 * depend on, so Initialize must run first. DrawMe builds the shape around the origin by slicing a
 * box with flat planes, then moves it onto the centerline and adds it to model space.
 * GetSRGraphics and DebugClassData expose the same fields as a keyed property set and as text.
 */
using FenteRix;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;

public class DEC_AP_SQ2RD : IAPBaseCEntity
{
    #region Variables
    private Point3d mStartPt;
    private Point3d mEndPt;
    private Vector3d mBaseVec;
    private double mRadius;
    private Vector3d mRefVec;
    /// <summary>
    /// Selects the group-code layout read by Initialize: 0 reads explicit start and end points, 1
    /// reads a start point followed by an offset.
    /// </summary>
    private short mGeomType;
    private double mHeight;
    private double mWidth;
    private int mColorIndex;
    private string mLayerName;
    /// <summary>
    /// Built only when Initialize gets past parsing without an exception; GetCircle and DrawMe read
    /// its direction, end points and midpoint, so they need Initialize first.
    /// </summary>
    private LineSegment3d mCenterline;
    #endregion

    #region Constructors
    public DEC_AP_SQ2RD() { }
    #endregion

    #region Properties
    public string DebugClassData
    {
        // Lists only the start point, end point and radius, each followed by a line break.
        get
        {
            var sb = PVUtility.PointToStr("Start Point", mStartPt);
            sb += Environment.NewLine;
            sb += PVUtility.PointToStr("End Point", mEndPt);
            sb += Environment.NewLine;
            sb += PVUtility.VartoStr("Radius", mRadius);
            sb += Environment.NewLine;
            return sb;
        }
    }

    /// <summary>
    /// Fixed type tag, distinct from the SR_SQ2RD tag used by GetSRGraphics.
    /// </summary>
    public string APType { get { return "AT_SQ2RD"; } }
    public int ColorIndex { get { return mColorIndex; } }
    public string LayerName { get { return mLayerName; } }
    #endregion

    #region Methods
    /// <summary>
    /// Initialization.
    /// </summary>
    public int Initialize(Entity ent)
    {
        var objId = ent.ObjectId;
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);
        var readResult = dxfInternalReader.ReadbyObjID(objId);
        try
        {
            // Code 280 is looked up first because it decides how the other codes are read, and
            // only its first occurrence counts. If it is absent, mGeomType keeps its current
            // value, which is 0 on a new instance.
            foreach (var item in readResult)
            {
                if (item.TypeCode == 280)
                {
                    // The value is unboxed straight to short, so any other stored type throws and
                    // is reported as PV_FAIL by the catch below.
                    mGeomType = (short)item.Value;
                    break;
                }
            }
            // In this layout code 10 is the start point and code 11 the end point; codes not
            // listed leave their fields unchanged.
            if (mGeomType == 0)
            {
                foreach (var item in readResult)
                {
                    switch (item.TypeCode)
                    {
                        case 9:
                        default:
                            break;
                        case 10:
                            mStartPt = (Point3d)item.Value;
                            break;
                        case 11:
                            mEndPt = (Point3d)item.Value;
                            break;
                        case 12:
                            var tempPt = (Point3d)item.Value;
                            mBaseVec = tempPt.GetAsVector();
                            break;
                        case 40:
                            mRadius = Convert.ToDouble(item.Value);
                            break;
                        case 13:
                            tempPt = (Point3d)item.Value;
                            mRefVec = tempPt.GetAsVector();
                            break;
                        case 41:
                            mHeight = Convert.ToDouble(item.Value);
                            break;
                        case 42:
                            mWidth = Convert.ToDouble(item.Value);
                            break;
                        case 8:
                            mLayerName = (String)item.Value;
                            break;
                    }
                }
            }
            // Here code 11 is ignored and code 10 appears twice: the first gives the start point,
            // the second an offset from it.
            if(mGeomType == 1)
            {
                bool first = true;
                foreach (var item in readResult)
                {
                    switch (item.TypeCode)
                    {
                        case 9:
                        default:
                            break;
                        case 11:
                            break;
                        case 10:
                            if (first)
                            {
                                first = false;
                                mStartPt = (Point3d)item.Value;
                            }
                            else
                            {
                                mEndPt = (Point3d)item.Value;
                                // The offset is added to the start point, e.g. start (1,2,0) and a
                                // second code 10 of (0,0,5) give end (1,2,5).
                                mEndPt = new Point3d(mStartPt.X + mEndPt.X, mStartPt.Y + mEndPt.Y, mStartPt.Z + mEndPt.Z);
                            }
                            break;
                        case 12:
                            var tempPt = (Point3d)item.Value;
                            mBaseVec = tempPt.GetAsVector();
                            break;
                        case 13:
                            tempPt = (Point3d)item.Value;
                            mRefVec = tempPt.GetAsVector();
                            break;
                        case 40:
                            mRadius = Convert.ToDouble(item.Value);
                            break;
                        case 41:
                            mHeight = Convert.ToDouble(item.Value);
                            break;
                        case 42:
                            mWidth = Convert.ToDouble(item.Value);
                            break;
                        case 8:
                            mLayerName = (String)item.Value;
                            break;
                    }
                }
            }
        }
        catch (System.Exception)
        {
            // A cast or conversion failure ends parsing here, before the centerline is built.
            return DEC_AP_CONST.PV_FAIL;
        }

        // An mGeomType other than 0 or 1 skips both loops, so the centerline is built from
        // whatever points the fields already hold.
        mCenterline = new LineSegment3d(mStartPt, mEndPt);
        return DEC_AP_CONST.PV_SUCCESS;
    }
    /// <summary>
    /// The circle sits at the end point with its normal along the centerline and its zero angle
    /// along mRefVec; DrawMe keeps only its radius and re-places it in local coordinates.
    /// </summary>
    public CircularArc3d GetCircle()
    {
        var tempCir = new CircularArc3d()
        {
            Radius = mRadius,
            Center = mEndPt,
        };
        tempCir.SetAxes(
            mCenterline.Direction,
            mRefVec);
        return tempCir;
    }
    /// <summary>
    /// Draw solid.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection ObjIdCol = new ObjectIdCollection();
        // Nothing is committed unless every step succeeds; on failure the transaction is disposed
        // without Commit and the returned collection stays empty.
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btr = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            Solid3d solid = new Solid3d();
            try
            {
                var tempCir = GetCircle();
                var tempRadius = tempCir.Radius;
                var tempDia = tempRadius * 2;
                var recWidth = mWidth;
                var halfWid = recWidth / 2;
                var recHeight = mHeight;
                var halfHt = recHeight / 2;

                // The box is grown to at least the circle's diameter on each side so the circle
                // fits inside it before slicing, e.g. width 100, height 60 and radius 40 give a
                // box 100 by 80.
                var recWidthEx = Math.Max(recWidth, tempDia);
                var recHeightEx = Math.Max(recHeight, tempDia);
                double len = PVGeometry.CalculateLength(mStartPt, mEndPt);
                double halfLen = len / 2;
                var halfLenP = halfLen;
                var halfLenN = -halfLen;
                // The solid is built in a local frame with the rectangle end at z = -halfLen and
                // the circle end at z = +halfLen, since CreateBox centers the box on the origin.
                tempCir.Set(new Point3d(0, 0, halfLenP), Vector3d.ZAxis, tempRadius);
                int sampleDivide = 16;
                // 16 divisions give 17 points, used below as four runs of four chords, one run per
                // rectangle corner.
                var tempsamples = tempCir.GetSamplePoints(sampleDivide + 1);
                List<Point3d> pts = new List<Point3d>();
                for (int i = 0; i < tempsamples.Length; i++)
                {
                    pts.Add(tempsamples[i].Point);
                }
                // Slicing like cross
                solid.CreateBox(recWidthEx, recHeightEx, len);
                // posX and negX
                var planeWork = new Plane(new Point3d(-halfWid, halfHt, halfLenN), new Point3d(-halfWid, -halfHt, halfLenN), new Point3d(-tempRadius, 0, halfLenP));
                // Slice with false keeps one half and discards the other, so the order of the
                // three plane points, which sets the normal, decides which side survives. Each of
                // the four planes runs from one rectangle edge at the near end to where the circle
                // meets the matching axis at the far end.
                bool solidOrSurface = false;
                solid.Slice(planeWork, solidOrSurface);
                planeWork = new Plane(new Point3d(tempRadius, 0, halfLenP), new Point3d(halfWid, -halfHt, halfLenN), new Point3d(halfWid, halfHt, halfLenN));
                solid.Slice(planeWork, solidOrSurface);
                // posY and negY
                planeWork = new Plane(new Point3d(-halfWid, -halfHt, halfLenN), new Point3d(halfWid, -halfHt, halfLenN), new Point3d(0, -tempRadius, halfLenP));
                solid.Slice(planeWork, solidOrSurface);
                planeWork = new Plane(new Point3d(0, tempRadius, halfLenP), new Point3d(halfWid, halfHt, halfLenN), new Point3d(-halfWid, halfHt, halfLenN));
                solid.Slice(planeWork, solidOrSurface);

                // Slicing like cylinder in corner
                int sliceCount = pts.Count / 4;
                // sliceCount is 17 / 4 = 4, so the loop reads samples up to index 16; the first
                // sample is appended after them, giving 18 points.
                pts.Add(tempsamples[0].Point);
                for (int i = 0; i < sliceCount; i++)
                {
                    // Each plane passes through one chord of the sampled circle and a rectangle
                    // corner at the near end, so four flat facets per corner stand in for the
                    // curved surface between corner and arc. Offsets 0, 4, 8 and 12 pair each run
                    // of chords with corners (+w,+h), (-w,+h), (-w,-h) and (+w,-h).
                    planeWork = new Plane(pts[i + 1], pts[i], new Point3d(halfWid, halfHt, halfLenN));
                    solid.Slice(planeWork, solidOrSurface);
                    planeWork = new Plane(pts[i + 1 + 4], pts[i + 4], new Point3d(-halfWid, halfHt, halfLenN));
                    solid.Slice(planeWork, solidOrSurface);
                    planeWork = new Plane(pts[i + 1 + 8], pts[i + 8], new Point3d(-halfWid, -halfHt, halfLenN));
                    solid.Slice(planeWork, solidOrSurface);
                    planeWork = new Plane(pts[i + 1 + 12], pts[i + 12], new Point3d(halfWid, -halfHt, halfLenN));
                    solid.Slice(planeWork, solidOrSurface);
                }
                // The axis runs from start to end, so local +z, the circle end, lands on the end
                // point where GetCircle places the circle.
                var axis = mCenterline.EndPoint - mCenterline.StartPoint;
                Matrix3d cs2wcs = new Matrix3d();
                // Maps the local origin to the centerline midpoint, local x to mRefVec and local z
                // to the axis. The vectors are used as given, so the frame is only orthonormal
                // when mRefVec is perpendicular to the centerline.
                cs2wcs = Matrix3d.AlignCoordinateSystem(Point3d.Origin,
                                                                Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
                                                                mCenterline.MidPoint,
                                                                mRefVec.GetNormal(), mRefVec.CrossProduct(axis).GetNormal(), axis.GetNormal()
                                                                );
                solid.TransformBy(cs2wcs);

                solid.ColorIndex = mColorIndex;
                // The layer comes from CreatePVLayer with the SR_ argument rather than straight
                // from mLayerName.
                solid.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");
                btr.AppendEntity(solid);
                trans.AddNewlyCreatedDBObject(solid, true);

                // The ObjectId is read only after AppendEntity, once the solid belongs to the
                // database.
                ObjIdCol.Add(solid.ObjectId);
                trans.Commit();
            }
            catch (Exception ex)
            {
                Logger.GLogger.LogError("PVCSQ2RD.Draw failed:", ex.HResult, ex.Message);
                // The solid never reached the database, so it is released here.
                solid.Dispose();
            }
        }
        return ObjIdCol;
    }
    public SR_Graphic GetSRGraphics()
    {
        // Each key is a distinct constant, so the Add calls cannot collide; the color index is
        // turned into RGB before it is stored.
        Dictionary<string, SR_GeomProperty> Properties = new Dictionary<string, SR_GeomProperty>();

        Properties.Add("SQ2RD_STARTPT", new SR_GeomProperty("SQ2RD_STARTPT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mStartPt.X, mStartPt.Y, mStartPt.Z)));
        Properties.Add("SQ2RD_ENDPT", new SR_GeomProperty("SQ2RD_ENDPT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mEndPt.X, mEndPt.Y, mEndPt.Z)));
        Properties.Add("SQ2RD_BASEVEC", new SR_GeomProperty("SQ2RD_BASEVEC", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mBaseVec.X, mBaseVec.Y, mBaseVec.Z)));
        Properties.Add("SQ2RD_RADIUS", new SR_GeomProperty("SQ2RD_RADIUS", SR_PropertyType.SR_DT_Double, mRadius));
        Properties.Add("SQ2RD_REFVEC", new SR_GeomProperty("SQ2RD_REFVEC", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mRefVec.X, mRefVec.Y, mRefVec.Z)));
        Properties.Add("SQ2RD_GEOMTYPE", new SR_GeomProperty("SQ2RD_GEOMTYPE", SR_PropertyType.SR_DT_Short, mGeomType));
        Properties.Add("SQ2RD_HEIGHT", new SR_GeomProperty("SQ2RD_HEIGHT", SR_PropertyType.SR_DT_Double, mHeight));
        Properties.Add("SQ2RD_WIDTH", new SR_GeomProperty("SQ2RD_WIDTH", SR_PropertyType.SR_DT_Double, mWidth));
        Properties.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));
        Properties.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));

        // Values are whatever Initialize last set, or zero and null if it never ran.
        return new SR_Graphic("SR_SQ2RD", Properties);
    }
    #endregion
}
