/*
 * Turns an extruded-body record, read as a flat array of DXF typed values, into AutoCAD solids and
 * swept surfaces in model space. Initialize must run first, because it fills the layer, colour,
 * taper, profile curve list and path curve list that DrawMe reads. Initialize decodes each curve
 * through ReadExtObjects. DrawMe builds the path twice: as a spline fitted through sampled path
 * vertices, and as the path curves joined end to end. It then walks the profiles, extruding the
 * ones that close into a region and sweeping the others.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;
using System.Linq;

public class DEC_AP_Extrude : IAPBaseCEntity
{
    /// <summary>
    /// Profile curves in record order as Ge curve objects; an entry is null where the curve type is
    /// not handled or failed to decode, and DrawMe reads them by index.
    /// </summary>
    IList<Object> mCurveCol;
    /// <summary>
    /// Path curves, read after the profiles with the same decoding and the same null rule.
    /// </summary>
    IList<Object> mPathCol;
    int mColorIndex;
    string mLayerName;
    double mTaperAngle;

    public DEC_AP_Extrude()
    {
        mTaperAngle = 0;
    }

    public string DebugClassData { get { return ""; } }

    public string APType { get { return "AT_EXTRUDED"; } }

    public int ColorIndex { get { return mColorIndex; } }

    public string LayerName { get { return mLayerName; } }

    /// <summary>
    /// Decodes one curve whose type code sits at currPtr. It pre-increments the index to read the
    /// parameters that follow and reports in ptrInc how many entries it consumed, so the caller
    /// lands on the curve's last value. A line segment gives ptrInc 2, a circular arc 6, an
    /// elliptical arc 7, and a polyline with 3 vertices 4 (count plus points). Any other type reads
    /// nothing and returns null with ptrInc 0.
    /// </summary>
    object ReadExtObjects(short extrusionType, TypedValue[] dxf, int currPtr, out int ptrInc)
    {
        Object retVal = null;
        int initPtr = currPtr;
        Point3d p;

        try
        {
            switch (extrusionType)
            {
                case DEC_AP_CONST.EXTRUDE_POLYLINE:
                    // Code 49 is a vertex count followed by that many points, and they are read as
                    // a polyline curve, which GetEnityFromCurvObj draws as a closed 3D polyline.
                    int nPts = (int)dxf[++currPtr].Value;
                    Point3dCollection pl = new Point3dCollection();
                    for (int i = 0; i < nPts; ++i)
                    {
                        p = (Point3d)dxf[++currPtr].Value;
                        pl.Add(p);
                    }
                    retVal = new PolylineCurve3d(pl);
                    break;
                case DEC_AP_CONST.EXTRUDE_ARC3D:
                    // Six values follow the type: centre, normal and reference vector (both stored
                    // as points), radius, start angle and end angle.
                    Point3d c = (Point3d)dxf[++currPtr].Value;
                    p = (Point3d)dxf[++currPtr].Value;
                    Vector3d normal = p.GetAsVector();
                    p = (Point3d)dxf[++currPtr].Value;
                    Vector3d startVec = p.GetAsVector();
                    double radius = (double)dxf[++currPtr].Value;
                    double startAng = (double)dxf[++currPtr].Value;
                    double endAng = (double)dxf[++currPtr].Value;
                    retVal = new CircularArc3d(c, normal, startVec, radius, startAng, endAng);
                    break;
                case DEC_AP_CONST.EXTRUDE_ELLIP3D:
                    // Seven values follow the type and are passed in order to EllipticalArc3d
                    // after the centre: two vectors stored as points, then five doubles.
                    Point3d ellCenter = (Point3d)dxf[++currPtr].Value;
                    p = (Point3d)dxf[++currPtr].Value;
                    Vector3d majVec = p.GetAsVector();
                    p = (Point3d)dxf[++currPtr].Value;
                    Vector3d mijVec = p.GetAsVector();
                    double radRatio = (double)dxf[++currPtr].Value;
                    double startAng1 = (double)dxf[++currPtr].Value;
                    double endAng1 = (double)dxf[++currPtr].Value;
                    double outFlag = (double)dxf[++currPtr].Value;
                    retVal = new EllipticalArc3d(
                        ellCenter, majVec, mijVec, radRatio, startAng1, endAng1, outFlag);
                    break;
                case DEC_AP_CONST.EXTRUDE_LINESED3D:
                    Point3d stPt = (Point3d)dxf[++currPtr].Value;
                    Point3d enPt = (Point3d)dxf[++currPtr].Value;
                    retVal = new LineSegment3d(stPt, enPt);
                    break;
                case 50:
                    break;
                case 52:
                    break;
            }
            // ptrInc counts the entries after the type code; a line segment whose type sits at
            // index 20 ends at 22, giving 2.
            ptrInc = currPtr - initPtr;
            return retVal;
        }
        catch (Exception)
        {
            // A failed unboxing cast or a read past the array end lands here. ptrInc still reports
            // the entries read before the failure, and the null result is stored by the caller,
            // which carries on from that offset.
            ptrInc = currPtr - initPtr;

            return null;
        }
    }

    /// <summary>
    /// Parses the typed values in a fixed order. First the layer (code 8) is read up to the first
    /// code 90, and that 90 gives the profile count. The profile curves follow, then the next code
    /// 90 gives the path count, then the path curves, then the next code 40 gives the taper.
    /// Returns PV_SUCCESS, or PV_FAIL when any step throws; fields set before the failure keep
    /// their values.
    /// </summary>
    public int Initialize(Entity ent)
    {
        ObjectId id = ent.ObjectId;

        this.mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);
        int i = 0;
        try
        {
            TypedValue[] tvArr = dxfInternalReader.ReadbyObjID(id);
            mCurveCol = new List<Object>();
            // The last code 8 before the first code 90 wins. If no code 90 exists, i ends at
            // Length and the read below throws, giving PV_FAIL.
            for (i = 0; i < tvArr.Length; i++)
            {
                if (tvArr[i].TypeCode == (short)8)
                {
                    mLayerName = (string)tvArr[i].Value;
                }
                if (tvArr[i].TypeCode == (short)90)
                    break;
            }
            int nCurves = (int)(tvArr[i].Value);
            // Each pass moves i onto the next type code, decodes the curve, then advances i by
            // ptrInc to that curve's last value. With the count at index 5 and a line segment then
            // an arc, the types sit at 6 and 9 and i ends at 15.
            for (int pCurveCtr = 0; pCurveCtr < nCurves; ++pCurveCtr)
            {
                int ptrInc = 0;
                i++;
                // The type value must be boxed as a short, or this unboxing cast throws and
                // Initialize fails.
                short extrusiionType = (short)(tvArr[i].Value);
                Object extrusionObject = ReadExtObjects(
                    extrusiionType, tvArr, i, out ptrInc);
                mCurveCol.Add(extrusionObject);
                i += ptrInc;

            }
            //get the path curve 
            mPathCol = new List<Object>();

            // Finds the next code 90, the path curve count; the path curves are then decoded
            // exactly as the profiles are.
            for (; i < tvArr.Length; i++)
            {
                if (tvArr[i].TypeCode == (short)90)
                    break;
            }
            nCurves = (int)(tvArr[i].Value);
            for (int pCurveCtr = 0; pCurveCtr < nCurves; ++pCurveCtr)
            {
                int ptrInc = 0;
                i++;
                short extrusiionType = (short)(tvArr[i].Value);
                Object extrusionObject = ReadExtObjects(
                    extrusiionType, tvArr, i, out ptrInc);
                mPathCol.Add(extrusionObject);
                i += ptrInc;

            }
            //search for the taper angle
            for (; i < tvArr.Length; i++)
            {
                if (tvArr[i].TypeCode == (short)40)
                    break;
            }
            mTaperAngle = (double)(tvArr[i].Value);
            // A stored taper of exactly 1 is replaced with 0.
            if (mTaperAngle == 1)
                mTaperAngle = 0;

        }
        catch (Exception)
        {
            return DEC_AP_CONST.PV_FAIL;
        }

        return DEC_AP_CONST.PV_SUCCESS;
    }

    /// <summary>
    /// Collects distinct vertices from lines and 3D polylines and from 5 sample points per arc or
    /// ellipse, then fits an order-6 spline at 0.01 tolerance.
    /// </summary>
    Curve GetPathAsSpline(IList<Object> pathCol)
    {
        HashSet<Point3d> verticesHashSet = new HashSet<Point3d>();

        foreach (var curveObj in pathCol)
        {
            var curve = (Curve)DEC_CADHelper.GetEnityFromCurvObj(curveObj);
            // Lines are tested on the converted entity, but 3D polylines on the raw Ge object,
            // since that branch casts curveObj itself.
            if (curve is Line)
            {
                var line = (Line)curve;
                if (!verticesHashSet.Contains(line.StartPoint))
                {
                    verticesHashSet.Add(line.StartPoint);
                }
                if (!verticesHashSet.Contains(line.EndPoint))
                {
                    verticesHashSet.Add(line.EndPoint);
                }
            }
            else if (curveObj is PolylineCurve3d)
            {
                // A 3D polyline adds its vertices, as lines do.
                var polyline = (PolylineCurve3d)curveObj;
                for (int k = 0; k < polyline.NumberOfControlPoints; k++)
                {
                    verticesHashSet.Add(polyline.ControlPointAt(k));
                }
            }
            else if (curve != null)
            {
                var arcSamples = curve.GetGeCurve().GetSamplePoints(5);
                // The last sample is skipped and the curve end point is added instead. Being a
                // HashSet, it is not duplicated if it is already there.
                for (int k = 0; k < arcSamples.Length - 1; k++)
                {
                    if (!verticesHashSet.Contains(arcSamples[k].Point))
                    {
                        verticesHashSet.Add(arcSamples[k].Point);
                    }
                }
                verticesHashSet.Add(curve.EndPoint);
            }
        }

        // The fit points follow the set's enumeration order.
        Point3dCollection vertexArr = new Point3dCollection();
        foreach (var vertex in verticesHashSet)
        {
            vertexArr.Add(vertex);
        }

        return new Spline(vertexArr, 6, 0.01);
    }

    static Point3d GetClosestPointOnLine(Line line, Point3d point)
    {
        return line.GetClosestPointTo(point, false);
    }

    /// <summary>
    /// Joins the path curves into one spline: the first curve's Spline form, extended with the rest
    /// by JoinEntities. An empty list gives false with null, and a throwing join gives false with
    /// the spline already disposed. A single curve gives true with no join.
    /// </summary>
    static bool TryJoinIntoSpline(IList<Curve> inCurves, out Spline spline)
    {
        IList<Curve> curveCol = null;

        // Only the exact Line, Arc, Line sequence is adjusted. Each line is moved, not stretched,
        // so that its nearest point to the arc's touching end lands on that end. For arc start
        // (0,1,0) and first line (-5,0,0)-(0,0,0), the closest point is (0,0,0) and the offset
        // (0,1,0), so the line moves to (-5,1,0)-(0,1,0).
        var needModifyToFormSpline =
            inCurves.Count == 3
            && inCurves[0] is Line
            && inCurves[1] is Arc
            && inCurves[2] is Line;
        if (needModifyToFormSpline)
        {
            curveCol = new List<Curve>();

            var firstLine = (Line)inCurves[0];
            var arc = (Arc)inCurves[1];
            var secondLine = (Line)inCurves[2];

            var arcStartPoint = arc.StartPoint;
            var arcEndPoint = arc.EndPoint;

            // Extension is off, so the closest points are clamped to the line segments.
            var closestArcStartPointOnLine = GetClosestPointOnLine(firstLine, arcStartPoint);
            var closestArcEndPointOnLine = GetClosestPointOnLine(secondLine, arcEndPoint);

            var firstOffset = arcStartPoint - closestArcStartPointOnLine;
            var lastOffset = arcEndPoint - closestArcEndPointOnLine;

            // The lines are transformed in place, so the caller's curve objects change too.
            firstLine.TransformBy(Matrix3d.Displacement(firstOffset));
            secondLine.TransformBy(Matrix3d.Displacement(lastOffset));

            curveCol.Add(firstLine);
            curveCol.Add(arc);
            curveCol.Add(secondLine);
        }


        if (curveCol == null)
        {
            curveCol = inCurves;
        }

        if (curveCol.Any())
        {
            
            // Curve.Spline gives a new spline form of the first curve, which then absorbs the
            // remaining curves.
            spline = curveCol.First().Spline;

            if (curveCol.Skip(1).Any())
            {
                try
                {

                    spline.JoinEntities(curveCol.Skip(1).ToArray());
                    return true;

                }
                catch
                {
                    spline.Dispose();
                    return false;
                }
            }
            else
            {
                return true;
            }
        }
        else
        {
            spline = null;
            return false;
        }
    }

    /// <summary>
    /// Opens one transaction on model space, builds both paths, then walks the profile curves. Each
    /// solid or surface appended adds its id to the returned collection, and the transaction
    /// commits once at the end.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection idCol = new ObjectIdCollection();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                bt[BlockTableRecord.ModelSpace],
                OpenMode.ForWrite);

            IList<Curve> curves = new List<Curve>();
            //build the path curve
            foreach (Object curveObj in mPathCol)
            {
                // Path objects become database curves in order; these are the objects
                // TryJoinIntoSpline may move.
                Curve crv = (Curve)DEC_CADHelper.GetEnityFromCurvObj(curveObj);
                curves.Add(crv);
            }

            Spline valueSpline;
            bool tryResult = TryJoinIntoSpline(curves, out valueSpline);

            // The fitted spline from GetPathAsSpline is used for solid extrusion, and valueSpline
            // for surface sweeps; a failed join leaves valueSpline disposed or null, so the sweeps
            // then take the fitted spline too.
            var curvePath = GetPathAsSpline(mPathCol);
            Curve sweepPath = tryResult ? valueSpline : curvePath;

            DBObjectCollection dbCol = new DBObjectCollection();
            // dbCol gathers consecutive profile curves until they form a region or are swept, and
            // it is emptied after each extrusion or sweep attempt.
            int nProfLoops = mCurveCol.Count;
            for (int i = 0; i < nProfLoops; ++i)
            {
                Curve crv = (Curve)DEC_CADHelper.GetEnityFromCurvObj(mCurveCol[i]);
                dbCol.Add(crv);
                try
                {
                    // Region creation throws when the gathered curves do not close a loop, which
                    // sends control to the chaining test below. On success the region is extruded
                    // along the fitted path with zero taper.
                    Region region = Region.CreateFromCurves(dbCol)[0] as
                    Region;
                    
                        Solid3d seg = new Solid3d();
                        seg.ExtrudeAlongPath(region, curvePath, 0);
                    
                        seg.ColorIndex = this.mColorIndex;

                        //create layer & Associate its layer
                        seg.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");

                        btr.AppendEntity(seg);
                        trans.AddNewlyCreatedDBObject(seg, true);
                        idCol.Add(seg.ObjectId);

                        dbCol.Clear();
                        continue;
                  
                }
                catch (Exception)
                {
                    // now just bail to next path set   
                }

                // this is the body pass
                if(i < nProfLoops - 1)
                {
                    // When the next profile shares an end point with this one, this curve stays in
                    // dbCol and the next pass retries the region with both. An arc that ends where
                    // the next line starts is kept and tried together with that line.
                    Curve firstCrv = crv;
                    Curve nextCrv = (Curve)DEC_CADHelper.GetEnityFromCurvObj(mCurveCol[i+1]);
                    if (firstCrv.StartPoint == nextCrv.StartPoint || firstCrv.StartPoint == nextCrv.EndPoint
                        || firstCrv.EndPoint == nextCrv.StartPoint || firstCrv.EndPoint == nextCrv.EndPoint)
                    {
                        continue; // good we can sweep and then sweep another
                    }
                }

                // this is end curve
                try
                {
                    // With more than one gathered curve the first is dropped, and only the curve
                    // then at index 0 is swept; gathered [arc, line] sweeps the line.
                    if (dbCol.Count > 1)
                        dbCol.RemoveAt(0);// the 0 is the head arc
                    //create the sweep
                    SweepOptionsBuilder sb = new SweepOptionsBuilder();
                    sb.Align = SweepOptionsAlignOption.TryAlignCurveDriverToSolid;
                    sb.Align = SweepOptionsAlignOption.AlignSweepEntityToPath;
                    // The sweep base point is the start of the sweep path, so the profile is
                    // placed at the path start.
                    sb.BasePoint = sweepPath.StartPoint;
                    sb.Bank = false;// makes the swept path level
                    SweptSurface sws = new SweptSurface();
                    // One profile entity is swept along sweepPath with the options built above.
                    sws.CreateSweptSurface((Entity)dbCol[0], sweepPath, sb.ToSweepOptions());
                    sws.ColorIndex = this.mColorIndex;

                    //create layer & Associate its layer
                    sws.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");

                    btr.AppendEntity(sws);
                    trans.AddNewlyCreatedDBObject(sws, true);
                    idCol.Add(sws.ObjectId);
                    dbCol = new DBObjectCollection();
                    continue;
                }
                catch (Exception)
                {
                }
                    // A failed sweep also starts a fresh collection, so the next profile begins
                    // alone.
                    dbCol = new DBObjectCollection();
              
            }
            trans.Commit();
        }
        return idCol;
    }

    /// <summary>
    /// Built with the parameterless constructor, so none of the parsed geometry is passed in.
    /// </summary>
    public SR_Graphic GetSRGraphics()
    {
        return new SR_Graphic();
    }

}
