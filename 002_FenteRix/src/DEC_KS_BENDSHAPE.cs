/*
 * Builds swept 3D solids for a bent profile component. Initialize parses a text record into a
 * component matrix, profile regions, catalog properties, insertion offsets and a list of path
 * vertices. DrawMe then sweeps each profile region along a 3D polyline through those vertices into
 * model space. If that sweep throws, DrawMe aborts and falls back to DrawMeViaSpline, which
 * rebuilds the path from the stored text as a chain of lines and arcs and sweeps the region once
 * per segment. Initialize must run before either drawing method, and both return null when no
 * shape coordinates were built.
 */
using FenteRix;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// User defined class that handles the specification rule data of a user selected catalog component. Common to all PS*Reader packages.
/// </summary>
public class DEC_KS_BENDSHAPE : IPSBaseCEntity
{
    /// <summary>
    /// Parsed from the Shapelen entry; ExtractVariables throws when that entry is absent.
    /// </summary>
    private double mSahpeLen;
    private Point3d mMidLineFrom;
    private Point3d mMidLineTo;
    /// <summary>
    /// The insertion offsets are applied to the profile polygon by Initialize before any region is
    /// built.
    /// </summary>
    private double mInsertX;
    private double mInsertY;
    private bool mIsMirrored = false;

    private KS_CompMatrix mCompMat;
    private KS_ShapeCoordinates mShapeCoords;
    private KS_CatalogProps mCatalogProps;
    /// <summary>
    /// Every vertex Position in the record, in text order; DrawMe uses these as the polyline sweep
    /// path.
    /// </summary>
    private Point3dCollection mPathPoints;
    /// <summary>
    /// Every Center entry in the record, collected separately from the positions, so index i here
    /// matches position i only if every vertex carries a center.
    /// </summary>
    private Point3dCollection mCenterPoints;
    /// <summary>
    /// The raw record is kept so DrawMeViaSpline can parse it again with each vertex paired to its
    /// center.
    /// </summary>
    private string mDataString;
    public bool IsMirrored
    {
        get { return mIsMirrored; }
    }

    public KS_CompMatrix CompMatrix { get { return mCompMat; } }
    public CompPropsCollection Properties
    {
        get
        {
            // This is null until Initialize has built the catalog properties.
            if (mCatalogProps != null)
                return mCatalogProps.ToCompPropsCollection();
            return null;
        }
    }
    /// <summary>
    /// A string property to let the developer store any kind of information about this class.
    /// this is used in some debugging utilities
    /// </summary>
    public string DebugClassData
    {
        get { return ""; }
    }
    public string PSTYPE
    {
        get
        {
            return "KS_BENDSHAPE";
        }
    }
    /// <summary>
    /// Extracts the variables from the data string sent from the PS*Reader file.
    /// PS*Reader communicates the parameter data for the components in this format.
    /// Some times a particular component may not have the required data in which case they do not send anything.
    /// The developer or the user needs to deal with that
    /// </summary>
    /// <param name="data"></param>
    private void ExtractVariables(string data)
    {
        // The group is an alternation: either a signed number with a decimal point or an unsigned
        // integer. A missing key leaves the group empty, the double.Parse below throws, and
        // Initialize turns that into a 0 result.
        string patternShapelen = @"Shapelen\s*=\s*([-+]?\d*\.\d+|\d+)";
        Match shapelenMatch = Regex.Match(data, patternShapelen);

        // The lazy capture stops at the first whitespace followed by "to", so the from point is
        // the text between "=" and that word.
        string patternMidlineFrom = @"MidLine from\s*=\s*([\s\S]+?)\s+to";
        Match midlineFromMatch = Regex.Match(data, patternMidlineFrom);

        // Matches the first "to" followed by optional spaces and "=", and needs InsertX to come
        // after the point; if the record orders them differently, the match fails and parsing
        // throws.
        string patternMidlineTo = @"to\s*=\s*([\s\S]+?)\s+InsertX";
        Match midlineToMatch = Regex.Match(data, patternMidlineTo);

        // Extract numbers using regular expressions
        string patternInsertX = @"InsertX\s*=\s*([-+]?(?:\d*\.\d+|\d+))";
        Match insertXMatch = Regex.Match(data, patternInsertX);

        string patternInsertY = @"InsertY\s*=\s*([-+]?(?:\d*\.\d+|\d+))";
        Match insertYMatch = Regex.Match(data, patternInsertY);

        mSahpeLen = double.Parse(shapelenMatch.Groups[1].Value, CultureInfo.InvariantCulture);
        mMidLineFrom = PSReaderHelper.ExtractPoint3d(midlineFromMatch.Groups[1].Value);
        mMidLineTo = PSReaderHelper.ExtractPoint3d(midlineToMatch.Groups[1].Value);
        mInsertX = double.Parse(insertXMatch.Groups[1].Value, CultureInfo.InvariantCulture);
        mInsertY = double.Parse(insertYMatch.Groups[1].Value, CultureInfo.InvariantCulture);
    }
    private static void RecordVertexPositions(string multilineString, ref Point3dCollection pointCollection, ref Point3dCollection centerCollection)
    {
       
        // Each number must contain a decimal point and may carry only a minus sign, so a
        // coordinate written as 5 makes that vertex be skipped rather than rejected.
        Regex pPattern = new Regex(@"Vertex \d+ from \d+\s+Position=(-?\d+\.\d+),(-?\d+\.\d+),(-?\d+\.\d+)");
        // Matches any "Center=" anywhere in the text, not only one that follows a Position.
        Regex cPattern = new Regex(@"Center=(-?\d+\.\d+),(-?\d+\.\d+),(-?\d+\.\d+)");

        MatchCollection pMatches = pPattern.Matches(multilineString);
        foreach (Match match in pMatches)
        {
            if (match.Success)
            {
                double pX = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                double pY = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                double pZ = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
                pointCollection.Add(new Point3d(pX, pY, pZ));
            }
        }

        MatchCollection cMatches = cPattern.Matches(multilineString);
        foreach (Match match in cMatches)
        {
            if (match.Success)
            {
                double cX = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                double cY = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                double cZ = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
                centerCollection.Add(new Point3d(cX, cY, cZ));
            }
        }
    }
    /// <summary>
    /// The implementation of the interface method for initializing the data using PS*Reader package
    /// </summary>
    /// <param name="data"></param>
    /// <param name="entity"></param>
    /// <returns></returns>
    public int Initialize(string data, Entity entity)
    {
        try
        {
            // Kept for the fallback drawing path, which parses the text again.
            this.mDataString = data;
            this.mCompMat = new KS_CompMatrix(data);
            this.mShapeCoords = new KS_ShapeCoordinates(data, PSTYPE);
            this.mCatalogProps = new KS_CatalogProps(data);
            // Must run before OffsetPolygon because it sets the insertion offsets.
            ExtractVariables(data);
            this.mShapeCoords.OffsetPolygon(mInsertX, mInsertY);
            this.mIsMirrored = PSReaderHelper.ContainsMirroredLine(data);
            // Fresh collections on each call keep a re-initialization from appending to an earlier
            // path.
            mPathPoints = new Point3dCollection();
            mCenterPoints = new Point3dCollection();
            RecordVertexPositions(data, ref mPathPoints, ref mCenterPoints);
        }
        catch (Exception)
        {
            // Any parse or construction failure returns 0. Fields assigned before the failure keep
            // their values, so mShapeCoords can be non-null after a 0 result.
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Create the needed 3D shape on the CAD canvas for the basic components.
    /// This function shuld mostly leverage the PSReader package.
    /// </summary>
    /// <returns></returns>
    public ObjectIdCollection DrawMe(Database db, Entity actual)
    {
        // Null, rather than an empty collection, signals that the shape coordinates were never
        // built.
        if (mShapeCoords == null)
            return null;

        ObjectIdCollection ids = new ObjectIdCollection();
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btrecord = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            var arr = mShapeCoords.GetRegions();

            // The path polyline is added to model space so that it is database-resident during the
            // sweep; it is erased once the solids are made.
            Curve path = new Polyline3d(Poly3dType.SimplePoly, mPathPoints, false);
            btrecord.AppendEntity(path);
            tr.AddNewlyCreatedDBObject(path, true);
            
            // With no regions, the transaction is disposed without Commit, so the appended path is
            // rolled back and an empty collection is returned.
            if (arr != null)
            {
                try
                {
                    foreach (var region in arr)
                    {
                        Solid3d ext = new Solid3d();
                        // The region is swept where it lies along the polyline; only the resulting
                        // solid is then moved by the component rotation matrix.
                        ext.ExtrudeAlongPath(region, path, 0.0);
                        ext.TransformBy(mCompMat.RotationMat());
                        ext.ColorIndex = actual.ColorIndex;
                        // Each solid goes on the layer that CreatePVLayer returns for the source
                        // entity's layer and the SR_ prefix.
                        ext.Layer = DEC_CADHelper.CreatePVLayer(actual.Layer, db, "SR_");
                        btrecord.AppendEntity(ext);
                        tr.AddNewlyCreatedDBObject(ext, true);

                        ids.Add(ext.ObjectId);
                    }
                    path.Erase();
                    tr.Commit();
                }
                catch (Exception ex)
                {
                    // Aborting discards the path and every solid added so far, so the ids gathered
                    // here are dropped and the fallback starts from an unchanged database.
                    tr.Abort();
                    Logger.GLogger.LogError("DEC_KS_BENDSHAPE.DrawMe function failed with Error: {0}. Trying to draw with Spline.", new object[] { ex.ToString() });

                    // The fallback's result is returned in place of this method's ids.
                    return this.DrawMeViaSpline(db, actual);
                }
            }
        }
        return ids;
    }
    /// <summary>
    /// A fallback that sweeps the profile separately along each line or arc from CreatePath, making
    /// one solid per region per segment. Each region is first rotated by the component matrix and
    /// added to model space itself, then moved to the start of each successive segment before being
    /// swept. A failure part-way is only logged; the transaction is still committed, so solids made
    /// before the failure stay in the drawing and their ids are returned.
    /// </summary>
    public ObjectIdCollection DrawMeViaSpline(Database db, Entity actual)
    {
        if (mShapeCoords == null)
            return null;

        ObjectIdCollection ids = new ObjectIdCollection();

        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord btrecord = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // The path is built from the stored raw text rather than mPathPoints so that arcs can
            // be paired with their centers. This call is outside the try, so an exception here
            // propagates to the caller.
            var curveList = CreatePath(mDataString, actual);
            Editor edit = Application.DocumentManager.MdiActiveDocument.Editor;
           
            var arr = mShapeCoords.GetRegions();
            // With no regions there is no commit, so nothing from this call persists.
            if (arr != null)
            {
                try
                {
                    foreach (var region in arr)
                    {
                        // The profile region itself stays in model space with this color index,
                        // alongside the solids.
                        region.ColorIndex = 1;

                        region.TransformBy(mCompMat.RotationMat());
                        btrecord.AppendEntity(region);
                        tr.AddNewlyCreatedDBObject(region, true);

                        // comp origin = csPos 
                        Point3d csPos = mCompMat.Origin;
                        foreach (Curve path in curveList)
                        {
                            Solid3d ext = new Solid3d();

                            // get the required translation vector to move region to path start point
                            Point3d pathStartPoint = path.StartPoint;
                            // csPos tracks where the region currently sits, starting at the
                            // component origin, and each step moves the region by the difference
                            // to the next segment's start. Example: origin (0,0,0) and segments
                            // starting at (10,0,0) and then (10,5,0) give moves of (10,0,0) and
                            // then (0,5,0), keeping the region's offset from csPos.
                            Vector3d displacement = pathStartPoint - csPos;

                            // replace old position with new position
                            csPos = pathStartPoint;

                            Matrix3d transMat = Matrix3d.Displacement(displacement);

                            // translate region to path start point
                            region.TransformBy(transMat);

                            // extrude another segment along the path
                            ext.ExtrudeAlongPath(region, path, 0.0);

                            // append extrusion to block table
                            btrecord.AppendEntity(ext);
                            tr.AddNewlyCreatedDBObject(ext, true);

                            ext.ColorIndex = actual.ColorIndex;
                            ext.Layer = DEC_CADHelper.CreatePVLayer(actual.Layer, db, "SR_");
                            ids.Add(ext.ObjectId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.GLogger.LogError("DEC_KS_BENDSHAPE.DrawMeViaSpline function failed with Error: {0}", new object[] { ex.ToString() });
                }
                tr.Commit();
            }
        }
        return ids;
    }

    /// <summary>
    /// Turns the vertex list into consecutive segments: N vertices give N-1 curves, and fewer than
    /// two give an empty list. A vertex with a center starts an arc to the next vertex; any other
    /// vertex starts a straight line.
    /// </summary>
    private List<Curve> CreatePath(string multilineString, Entity actual)
    {
        List<Curve> curveList = new List<Curve>();

        List<Point3d> vertices = ExtractVertices(multilineString);
        Dictionary<Point3d, Point3d> vertexCenterMap = ExtractVertexCenterMap(multilineString);

        for (int i = 0; i < vertices.Count - 1; i++)
        {
            if (vertexCenterMap.ContainsKey(vertices[i]))
            {
                Point3d v1 = vertices[i];
                Point3d v2 = vertices[i + 1];
                Point3d center = vertexCenterMap[v1];
                // The radius comes from the first vertex only, and the second vertex is used just
                // for its angle, so the arc ends on the ray toward v2 at this radius.
                double radius = v1.DistanceTo(center);
                bool isPointInsideBoundingBox = DEC_CADHelper.IsPointInsideBoundingBox(center, actual, 0.1);
                // Angles use only X and Y, and the Arc is built with the Z axis as its normal, so
                // the arc lies in the horizontal plane through the center.
                double startAngle = Math.Atan2(v1.Y - center.Y, v1.X - center.X);
                double endAngle = Math.Atan2(v2.Y - center.Y, v2.X - center.X);
                // An Arc runs counterclockwise about its normal from the start angle to the end
                // angle. Example: center (0,0), v1 (5,0) and v2 (0,5) give 0 to π/2, a quarter
                // turn. When IsPointInsideBoundingBox reports the center inside the entity's box
                // (tolerance argument 0.1), the angles swap to π/2 and 0, giving the other three
                // quarters.
                if (isPointInsideBoundingBox)
                {
                    var tmp = startAngle;
                    startAngle = endAngle;
                    endAngle = tmp;
                }
                Arc arc = new Arc(center, Vector3d.ZAxis, radius, startAngle, endAngle);

                curveList.Add(arc);
            }
            else
            {
                Line line = new Line(vertices[i], vertices[i + 1]);
                curveList.Add(line);
            }
        }

        return curveList;
    }

    private static List<Point3d> ExtractVertices(string multilineString)
    {
        // Regular expression pattern to match vertex positions
        string pattern = @"Vertex \d+ from \d+\s+Position=(-?\d+\.\d+),(-?\d+\.\d+),(-?\d+\.\d+)";
        Regex regex = new Regex(pattern);

        List<Point3d> vertices = new List<Point3d>();

        // Find matches in the multiline string
        MatchCollection vertexMatches = regex.Matches(multilineString);
        foreach (Match match in vertexMatches)
        {
            if (match.Success)
            {
                double x = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                double y = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                double z = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
                vertices.Add(new Point3d(x, y, z));
            }
        }

        return vertices;
    }

    private static Dictionary<Point3d, Point3d> ExtractVertexCenterMap(string multilineString)
    {
        Dictionary<Point3d, Point3d> vertexCenterMap = new Dictionary<Point3d, Point3d>();

        // Regular expression pattern to match vertex positions and centers
        string pattern = @"Vertex \d+ from \d+\s+Position=(-?\d+\.\d+),(-?\d+\.\d+),(-?\d+\.\d+)\s+Center=(-?\d+\.\d+),(-?\d+\.\d+),(-?\d+\.\d+)";
        // Center must follow its Position with only whitespace between them; vertices without that
        // pattern are left out of the map and become straight lines in CreatePath.
        Regex regex = new Regex(pattern);

        // Find matches in the multiline string
        MatchCollection vertexMatches = regex.Matches(multilineString);
        foreach (Match match in vertexMatches)
        {
            if (match.Success)
            {
                double fromX = double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                double fromY = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
                double fromZ = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);

                double centerX = double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
                double centerY = double.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture);
                double centerZ = double.Parse(match.Groups[6].Value, CultureInfo.InvariantCulture);

                Point3d vertexPos = new Point3d(fromX, fromY, fromZ);
                Point3d centerPos = new Point3d(centerX, centerY, centerZ);

                // Keys are exact Point3d values, and CreatePath finds a center because both lists
                // parse the same text the same way. A repeated vertex position that has a center
                // makes Add throw.
                vertexCenterMap.Add(vertexPos, centerPos);
            }
        }

        return vertexCenterMap;
    }


}
