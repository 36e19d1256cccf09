/*
 * Wraps common AutoCAD database chores behind static helpers: layer, block, group and
 * registered-application table edits, reading and writing extended-data properties, color lookups,
 * and bounding-box tests. Most methods open their own transaction on the given database and commit
 * only when they change something. The group and xdata readers work together: isAutoPlantGrp falls
 * back to ReadGroupxDataProp, which reads each member block reference through ReadxDataProperty.
 * ReadCurveObjects decodes a flat DXF-style value array into geometry curves. GetEnityFromCurvObj
 * and GetPoly3DFromCurveList then turn those curves into drawable entities.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using static FenteRix.Logger;
using SyleVia.IFCManager;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MessageBox = System.Windows.Forms.MessageBox;

public static class DEC_CADHelper
{
    public static void UnlockAllLayers(Database db)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
            foreach (ObjectId layerId in lt)
            {
                // Each layer is opened for read and upgraded only when it is locked or frozen, so
                // unchanged layers are never opened for write; it is downgraded again before the
                // loop moves on.
                LayerTableRecord layer = (LayerTableRecord)tr.GetObject(layerId, OpenMode.ForRead);
                if (layer.IsLocked || layer.IsFrozen)
                {
                    layer.UpgradeOpen();
                    layer.IsLocked = false;
                    layer.IsFrozen = false;
                    layer.DowngradeOpen();
                }
            }
            tr.Commit();
        }
    }

    /// <summary>
    /// Outlines the entity's geometric extents as a lightweight polyline added to model space,
    /// whatever space the entity itself lives in.
    /// </summary>
    public static void DrawProxyObject(Entity entity)
    {
        Extents3d extent = entity.GeometricExtents;
        Point3d minPt = extent.MinPoint;
        Point3d maxPt = extent.MaxPoint;
        Point3dCollection pts = new Point3dCollection();
        pts.Add(new Point3d(minPt.X, minPt.Y, minPt.Z));
        pts.Add(new Point3d(maxPt.X, minPt.Y, minPt.Z));
        pts.Add(new Point3d(maxPt.X, maxPt.Y, minPt.Z));
        pts.Add(new Point3d(minPt.X, maxPt.Y, minPt.Z));
        // The fifth point repeats the first so the outline is drawn shut even though the
        // polyline's Closed flag is never set.
        pts.Add(new Point3d(minPt.X, minPt.Y, minPt.Z));

        using (var tr = entity.Database.TransactionManager.StartTransaction())
        {
            var bt = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(entity.Database), OpenMode.ForWrite);
            var bbox_plyne = new Polyline();

            foreach (Point3d pt in pts)
            {
                // Only X and Y are used, so the rectangle is the plan-view footprint at the
                // polyline's default elevation and the extents' Z range is dropped.
                bbox_plyne.AddVertexAt(bbox_plyne.NumberOfVertices, new Point2d(pt.X, pt.Y), 0, 0, 0);
            }

            bt.AppendEntity(bbox_plyne);
            tr.AddNewlyCreatedDBObject(bbox_plyne, true);

            tr.Commit();
        }
    }

    /// <summary>
    /// The test is inclusive on all three axes, so a point lying exactly on a face or corner of the
    /// extents counts as inside.
    /// </summary>
    public static bool IsPointInsideBoundingBox(Point3d point, Entity entity)
    {
        bool isInBBox = false;
        Extents3d extent = entity.GeometricExtents;
        Point3d minPt = extent.MinPoint;
        Point3d maxPt = extent.MaxPoint;

        if ((point.X >= minPt.X && point.X <= maxPt.X) &&
            (point.Y >= minPt.Y && point.Y <= maxPt.Y) &&
            (point.Z >= minPt.Z && point.Z <= maxPt.Z))
            isInBBox = true;

        return isInBBox;
    }
    /// <summary>
    /// Shrinks the extents inward on each side by factor times the box size on that axis before the
    /// inclusive test. For X extents 0..10 and factor 0.1, the margin is 1 and the accepted range
    /// is 1..9. A factor of 0.5 collapses each range to its midpoint, a larger factor leaves no
    /// point inside, and a negative factor grows the box.
    /// </summary>
    public static bool IsPointInsideBoundingBox(Point3d point, Entity entity, double factor)
    {
        bool isInBBox = false;
        Extents3d extent = entity.GeometricExtents;
        Point3d minPt = extent.MinPoint;
        Point3d maxPt = extent.MaxPoint;

        double rgnMinX = (maxPt.X - minPt.X) * factor;
        double rgnMinY = (maxPt.Y - minPt.Y) * factor;
        double rgnMinZ = (maxPt.Z - minPt.Z) * factor;

        double newMinX = minPt.X + rgnMinX;
        double newMinY = minPt.Y + rgnMinY;
        double newMinZ = minPt.Z + rgnMinZ;

        double newMaxX = maxPt.X - rgnMinX;
        double newMaxY = maxPt.Y - rgnMinY;
        double newMaxZ = maxPt.Z - rgnMinZ;


        if ((point.X >= newMinX && point.X <= newMaxX) &&
            (point.Y >= newMinY && point.Y <= newMaxY) &&
            (point.Z >= newMinZ && point.Z <= newMaxZ))
            isInBBox = true;

        return isInBBox;
    }

    /// <summary>
    /// Returns true unless some member entity's RX class is one of the listed AT_ solid classes; it
    /// stops at the first such member. An empty group returns true.
    /// </summary>
    public static bool isNoAPGraphicEntity(Group grp, Transaction tr)
    {
        bool isNoAPGraph = true;
        ObjectId[] ObjectIdArray;
        ObjectIdArray = grp.GetAllEntityIds();
        foreach (ObjectId id in ObjectIdArray)
        {
            Entity ent = (Entity)tr.GetObject(id, OpenMode.ForRead);
            string className = ent.GetRXClass().Name.ToUpper();

            // Block references are skipped outright and never count as graphic members.
            if (className.StartsWith("AcDbBlockReference", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            // className was upper-cased above, so these upper-case labels match regardless of how
            // the class name is cased.
            switch (className)
            {

                case "AT_CYLINDER":
                case "AT_EXTRUDED":
                case "AT_REVOLVED":
                case "AT_TORUS":
                case "AT_REPAD":
                case "AT_SQ2RD":
                case "AT_CONE":
                case "AT_DOME":
                case "AT_BOLT":
                case "AT_DUCT":
                case "AT_BOX":
                case "AT_SPHERE":
                case "AT_MITEREDCYLINDER":
                    isNoAPGraph = false; break;
                default: break;
            }
            if (!isNoAPGraph)
                break;
        }
        return isNoAPGraph;
    }
    /// <summary>
    /// The group name is checked first; only names with neither prefix fall through to the xdata
    /// read, and an empty result from that read yields false.
    /// </summary>
    public static bool isAutoPlantGrp(Group grp)
    {
        if (grp.Name.StartsWith("AT_"))
            return true;
        else if (grp.Name.StartsWith("SR_"))
            return false;
        else
            return ((string)ReadGroupxDataProp(grp, "AT_GRP", "GN")).StartsWith("AT_");

    }
    /// <summary>
    /// The checks run in order and each can overwrite the last. An entity carrying both AT_COMP and
    /// AT_EQP reports Equipment, and AT_PORT_NAMES turns the result into Nozzle only when AT_EQP is
    /// also present. It returns an empty string when no tag matches or when an exception is logged.
    /// </summary>
    public static string GetAPCompType(Entity ent)
    {
        string type = string.Empty;
        try
        {
            if (ent.GetXDataForApplication("AT_COMP") != null)
            {
                type = "Piping";
            }
            if (ent.GetXDataForApplication("AT_EQP") != null)
            {
                type = "Equipment";
                if (ent.GetXDataForApplication("AT_PORT_NAMES") != null)
                {
                    type = "Nozzle";
                }
            }
        }
        catch (System.Exception ex)
        {
            GLogger.LogError("PVCADHelper.GetAPCompType failed determining component type.", ex.HResult, ex.Message);
        }

        return type;
    }

    public static void CreateDummyBlock(Database db)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
            // When the block already exists nothing is committed, and the transaction is simply
            // disposed with no change.
            if (!bt.Has("PVDummy"))
            {
                // The new definition holds no entities; it only reserves the name in the block
                // table.
                BlockTableRecord btr = new BlockTableRecord();
                btr.Name = "PVDummy";

                bt.UpgradeOpen();
                bt.Add(btr);
                tr.AddNewlyCreatedDBObject(btr, true);
                tr.Commit();
            }
        }
    }

    /// <summary>
    /// Copies each value into a new buffer that the caller owns and should dispose; an empty array
    /// gives an empty buffer.
    /// </summary>
    public static ResultBuffer ConvertToResBuffer(TypedValue[] values)
    {
        ResultBuffer buf = new ResultBuffer();
        foreach (TypedValue tv in values)
        {
            buf.Add(new TypedValue((int)tv.TypeCode, tv.Value));
        }
        return buf;
    }
    /// <summary>
    /// Returns 1 both when the layer already exists and when it is created, and 0 only when an
    /// exception is logged. Only a newly created layer becomes the current layer; an existing one
    /// leaves the current layer untouched.
    /// </summary>
    public static int CreateLayer(string layerName, Database db)
    {
        int result = 1;
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                if (lt.Has(layerName))
                    return result;

                LayerTableRecord ltr = new LayerTableRecord();
                ltr.Name = layerName;
                lt.UpgradeOpen();
                ObjectId layerId = lt.Add(ltr);
                tr.AddNewlyCreatedDBObject(ltr, true);
                db.Clayer = layerId;
                tr.Commit();
            }
        }
        catch (System.Exception ex)
        {
            GLogger.LogError("PVCADHelper.CreateLayer failed creating layer [" + layerName + "]", ex.HResult, ex.Message);
            return 0;
        }
        return result;
    }

    public static SR_DT_Color GetRgbByColorIndex(int colorIndex)
    {
        SR_DT_Color color = null;
        using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
        {            
            // Converts the AutoCAD color index to its true-color RGB components and carries the
            // color's name across; the index is narrowed to short first.
            var cacadcolor = Autodesk.AutoCAD.Colors.Color.FromColorIndex(Autodesk.AutoCAD.Colors.ColorMethod.ByAci, (short)colorIndex);
            color = new SR_DT_Color(cacadcolor.ColorValue.R, cacadcolor.ColorValue.G, cacadcolor.ColorValue.B);
            color.Name = cacadcolor.ColorName;
            tr.Commit();
        }
        return color;
    }

    /// <summary>
    /// For ByLayer entities the color index comes from the entity's layer record. Otherwise, or
    /// when the layer lookup fails and is logged, the entity's own index is returned.
    /// </summary>
    public static int GetEntityColorIndex(Entity ent)
    {
        int colorIndex = ent.ColorIndex;
        if (ent.Color.IsByLayer)
        {
            var layerName = ent.Layer;
            try
            {
                var db = ent.Database;
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    LayerTable lyrTbl = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                    if (lyrTbl.Has(layerName))
                    {
                        var layerId = lyrTbl[layerName];
                        var layerRec = tr.GetObject(layerId, OpenMode.ForRead) as LayerTableRecord;
                        if (layerRec != null)
                        {
                            colorIndex = layerRec.Color.ColorIndex;
                        }
                    }                    
                    tr.Commit();
                }
            }
            catch (System.Exception ex)
            {
                GLogger.LogError("PVCADHelper.GetEntityColorIndex failed getting layer color [" + layerName + "]", ex.HResult, ex.Message);
            }
           
        }

        return colorIndex;
    }
    /// <summary>
    /// Builds the prefixed name, for example PIPE becoming SR_PIPE with the default prefix. The
    /// layer is created if missing and becomes current, and the name that now exists is returned.
    /// Any exception is logged and the fixed name BAPDefault is returned instead, so callers always
    /// receive a layer name.
    /// </summary>
    public static string CreatePVLayer(string layerName, Database db, string layerPrefix = "SR_")
    {
        string outLayerName = layerName;
        try
        {
            //Append the layerPrefix to the layer name
            if (!outLayerName.StartsWith(layerPrefix))
            {
                outLayerName = layerPrefix + outLayerName;
            }
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                LayerTable lt = (LayerTable)tr.GetObject(db.LayerTableId, OpenMode.ForRead);
                // An existing prefixed layer is returned as is, without becoming current and
                // without its properties being refreshed from the source layer.
                if (lt.Has(outLayerName))
                    return outLayerName;

                LayerTableRecord ltr = new LayerTableRecord();
                ltr.Name = outLayerName;
                // When layerName already carries the prefix it equals outLayerName, so this copy
                // step only runs for an unprefixed source name.
                if (lt.Has(layerName))
                {
                    // Copy the properties of the unprefixed source layer.
                    var lyrId = lt[layerName];
                    var layer0Rec = tr.GetObject(lyrId, OpenMode.ForRead) as LayerTableRecord;
                    if (layer0Rec != null)
                    {
                        ltr.Color = layer0Rec.Color;
                        ltr.LineWeight = layer0Rec.LineWeight;
                        ltr.LinetypeObjectId = layer0Rec.LinetypeObjectId;
                        ltr.IsPlottable = layer0Rec.IsPlottable;
                    }
                }

                lt.UpgradeOpen();
                ObjectId layerId = lt.Add(ltr);
                tr.AddNewlyCreatedDBObject(ltr, true);
                db.Clayer = layerId;
                tr.Commit();
            }
        }
        catch (System.Exception ex)
        {
            GLogger.LogError("PVCADHelper.CreatePVLayer failed creating layer [" + outLayerName + "]", ex.HResult, ex.Message);
            return "BAPDefault";
        }
        return outLayerName;
    }
    /// <summary>
    /// Registers the application name so that xdata can be attached under it; AutoCAD rejects xdata
    /// for unregistered names. Returns 1 on success or if it was already registered, and 0 after
    /// logging an exception.
    /// </summary>
    public static int AddRegAppTableRecord(string regAppName, Database db)
    {
        try
        {
            using var trans = db.TransactionManager.StartTransaction();
            RegAppTable rat = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
            if (!rat.Has(regAppName))
            {
                rat.UpgradeOpen();
                RegAppTableRecord ratr = new RegAppTableRecord();
                ratr.Name = regAppName;
                rat.Add(ratr);
                trans.AddNewlyCreatedDBObject(ratr, true);
            }
            trans.Commit();
        }
        catch (System.Exception ex)
        {
            GLogger.LogError("PVCADHelper.AddRegAppTableRecord failed creating layer [" + regAppName + "]", ex.HResult, ex.Message);
            return 0;
        }
        return 1;
    }
    /// <summary>
    /// Erases only the group object and its dictionary entry; the member entities stay in the
    /// drawing. When the name is absent the transaction is aborted and nothing changes.
    /// </summary>
    public static void DeleteGroup(Database db, string groupName)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            DBDictionary grDict = tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
            if (grDict.Contains(groupName))
            {
                ObjectId tempId = grDict.GetAt(groupName);
                Group grLnesToRmv = tr.GetObject(tempId, OpenMode.ForWrite) as Group;
                grLnesToRmv.Erase(true);
                grDict.Remove(groupName);
                tr.Commit();
            }
            else
                tr.Abort();
        }
    }
    /// <summary>
    /// Same flow as DeleteGroup, but the member entities are erased first. They must be erased
    /// while the group is still readable, because their ids are taken from the group.
    /// </summary>
    public static void RemoveGroupWithEntities(Database db, string groupName)
    {
        using (Transaction tr = db.TransactionManager.StartTransaction())
        {
            DBDictionary grDict = tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
            if (grDict.Contains(groupName))
            {
                ObjectId groupId = grDict.GetAt(groupName);
                Group grLnesToRmv = tr.GetObject(groupId, OpenMode.ForWrite) as Group;
                EraseEntitiesInsideGroup(tr, grLnesToRmv);
                grLnesToRmv.Erase(true);
                grDict.Remove(groupName);
                tr.Commit();
            }
            else
                tr.Abort();
        }
    }
    /// <summary>
    /// Every member is opened for write inside the caller's transaction, so the erasures commit or
    /// roll back together with the group removal.
    /// </summary>
    private static void EraseEntitiesInsideGroup(Transaction tr, Group group)
    {
        ObjectId[] ObjectIdArray;
        ObjectIdArray = group.GetAllEntityIds();
        foreach (ObjectId id in ObjectIdArray)
        {
            DBObject entityObj = tr.GetObject(id, OpenMode.ForWrite);
            entityObj.Erase(true);
        }
    }
    /// <summary>
    /// Treats the application's xdata as name/value pairs. It finds the first ASCII string equal to
    /// propName and returns the value after it, keeping that value's own type, unless that value is
    /// a control string such as a brace. Example: a buffer of app name, "LEN", 5.0 returns 5.0 for
    /// "LEN". It returns an empty string when the app has no xdata or no pair matches.
    /// </summary>
    public static object ReadxDataProperty(Entity entity, string appName, string propName)
    {
        object propValue = string.Empty;
        ResultBuffer rbxData = entity.GetXDataForApplication(appName);
        if (rbxData != null)
        {
            TypedValue[] tvArray = rbxData.AsArray();
            for (int i = 0; i < tvArray.Length; i++)
            {
                if (tvArray[i].TypeCode == (int)DxfCode.ExtendedDataAsciiString && (string)(tvArray[i].Value) == propName &&
                    tvArray[i + 1].TypeCode != (int)DxfCode.ExtendedDataControlString)
                {
                    propValue = tvArray[i + 1].Value;
                    break;
                }
            }
        }
        return propValue;
    }
    /// <summary>
    /// Rebuilds the entity's entire xdata, covering every application, into a new buffer. Each
    /// value following an ASCII string equal to propName is replaced by the new string, keeping the
    /// old value's type code. Every match is rewritten, not just the first. Assigning XData
    /// requires the entity to be open for write.
    /// </summary>
    public static void WritexDataProperty(Entity entity, string propName, string value)
    {
        TypedValue[] tvArray = entity.XData.AsArray();
        ResultBuffer rbNew = new ResultBuffer();
        for (int i = 0; i < tvArray.Length; i++)
        {
            rbNew.Add(new TypedValue((int)tvArray[i].TypeCode, tvArray[i].Value));
            if (tvArray[i].TypeCode == (int)DxfCode.ExtendedDataAsciiString &&
                tvArray[i].Value.ToString().CompareTo(propName) == 0)
            {
                // Skipping ahead here stops the old value from also being copied on the next pass,
                // so the new value takes its slot.
                i = i + 1;
                rbNew.Add(new TypedValue((int)tvArray[i].TypeCode, value));
            }
        }
        entity.XData = rbNew;
    }

    /// <summary>
    /// Scans the group's block-reference members and returns the GN value under AT_GRP. It stops at
    /// the first value containing _S3; otherwise the last block reference's value wins, and an
    /// empty string is returned when there is none.
    /// </summary>
    public static object ReadGroupxDataProp(Group grp, string appName, string propName)
    {
        object propValue = string.Empty;
        foreach (ObjectId entId in grp.GetAllEntityIds())
        {
            // TransactionManager.GetObject uses the top transaction, so callers must already have
            // a transaction running on the group's database.
            Entity ent = (Entity)grp.Database.TransactionManager.GetObject(entId, OpenMode.ForRead);
            if (ent.GetRXClass().Name.ToUpper().StartsWith("AcDbBlockReference", StringComparison.OrdinalIgnoreCase))
            {
                propValue = (string)ReadxDataProperty(ent, "AT_GRP", "GN");
                if (((string)propValue).Contains("_S3"))
                {
                    break;
                }
            }
        }
        return propValue;
    }

    /// <summary>
    /// Reads one curve starting after currPtr by advancing a cursor with pre-increment. On return,
    /// ptrInc holds how many values were consumed, not an absolute position. For a line segment at
    /// currPtr 10, indices 11 and 12 are read and ptrInc becomes 2. For a polyline, one count value
    /// plus that many points are consumed. Types 50, 52 and any unlisted type consume nothing and
    /// return null.
    /// </summary>
    public static object ReadCurveObjects(short extrusionType, TypedValue[] dxf, int currPtr, out int ptrInc)
    {
        object entity = null;
        ptrInc = currPtr;
        switch (extrusionType)
        {
            case DEC_AP_CONST.REVOLVE_POLYLINE: //Plyne strt
                short numPts = (short)(dxf[++ptrInc].Value);
                Point3dCollection pts = new Point3dCollection();
                for (int j = 0; j < numPts; j++)
                {
                    Point3d pt = (Point3d)(dxf[++ptrInc].Value);
                    pts.Add(pt);
                }
                entity = new PolylineCurve3d(pts);
                break;
            case DEC_AP_CONST.REVOLVE_ARC3D:
                Point3d center = (Point3d)(dxf[++ptrInc].Value);
                // Normal and reference directions are stored as points in the array, so they are
                // converted to vectors here.
                Vector3d normal = ((Point3d)dxf[++ptrInc].Value).GetAsVector();
                Vector3d refVecotr = ((Point3d)dxf[++ptrInc].Value).GetAsVector();
                double radius = (double)(dxf[++ptrInc].Value);
                double startAngle = (double)(dxf[++ptrInc].Value);
                double endAngle = (double)(dxf[++ptrInc].Value);
                entity = new CircularArc3d(center, normal, refVecotr, radius, startAngle, endAngle);
                break;
            case DEC_AP_CONST.REVOLVE_ELLIP3D:
                center = (Point3d)(dxf[++ptrInc].Value);
                Vector3d majAxis = ((Point3d)dxf[++ptrInc].Value).GetAsVector();
                Vector3d minAxis = ((Point3d)dxf[++ptrInc].Value).GetAsVector();
                double majRadius = (double)(dxf[++ptrInc].Value);
                double startAng = (double)(dxf[++ptrInc].Value);
                double endAng = (double)(dxf[++ptrInc].Value);
                double angOff = (double)(dxf[++ptrInc].Value);
                entity = new EllipticalArc3d(center, majAxis, minAxis, majRadius, startAng, endAng, angOff);
                break;
            case DEC_AP_CONST.REVOLVE_LINESED3D:
                Point3d strPt = (Point3d)(dxf[++ptrInc].Value);
                Point3d endPt = (Point3d)(dxf[++ptrInc].Value);
                entity = new LineSegment3d(strPt, endPt);
                break;
            case 50: break;
            case 52: break;
        }
        ptrInc = ptrInc - currPtr;
        return entity;
    }

    /// <summary>
    /// The item types are distinct, so at most one branch applies; unrecognised items give null.
    /// Each returned entity is new and not yet in any database.
    /// </summary>
    public static Entity GetEnityFromCurvObj(object item)
    {
        Entity ent = null;
        if (item is LineSegment3d)
        {
            LineSegment3d segline = (LineSegment3d)item;
            ent = new Line(segline.StartPoint, segline.EndPoint);
        }
        if (item is CircularArc3d)
        {
            CircularArc3d carc = (CircularArc3d)item;
            // A circular arc that closes on itself becomes a full Circle rather than an Arc.
            if (carc.IsClosed())
            {
                ent = new Circle(carc.Center, carc.Normal, carc.Radius);

            }
            else
            {
                // The arc is first built at the origin in the world XY plane using the stored
                // angles. The matrix then maps world X onto the reference vector, world Z onto the
                // normal and the origin onto the center, so the angles end up measured from the
                // reference vector in the arc's own plane.
                Arc arc = new Arc(Point3d.Origin, Vector3d.ZAxis, carc.Radius, carc.StartAngle, carc.EndAngle);

                Matrix3d equalizer = Matrix3d.AlignCoordinateSystem(Point3d.Origin,
                    Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, carc.Center,
                    carc.ReferenceVector,
                    carc.Normal.CrossProduct(carc.ReferenceVector), carc.Normal);
                arc.TransformBy(equalizer);
                ent = arc;
            }
        }
        if (item is EllipticalArc3d)
        {
            EllipticalArc3d ellArc = (EllipticalArc3d)item;
            double startAngle = ellArc.StartAngle;
            double endAngle = ellArc.EndAngle;
            // Start and end angles within 0.0001 of each other are taken as a full ellipse, so 0
            // to 2π is used instead of a near-zero sweep.
            if (Math.Abs(ellArc.StartAngle - ellArc.EndAngle) < 0.0001)
            {
                startAngle = 0;
                endAngle = Math.PI * 2;
            }
            // The major axis vector is scaled by the major radius, and the radius ratio is minor
            // over major, which Ellipse expects in place of absolute radii.
            ent = new Ellipse(ellArc.Center, ellArc.Normal, ellArc.MajorAxis * ellArc.MajorRadius, ellArc.MinorRadius / ellArc.MajorRadius, startAngle, endAngle);                
        }
       
        if (item is PolylineCurve3d)
        {
            PolylineCurve3d polyline = (PolylineCurve3d)item;
            int cptCnt = polyline.NumberOfControlPoints;

            Point3dCollection pts = new Point3dCollection();
            for (int i = 0; i < cptCnt; i++)
            {
                Point3d pt = polyline.ControlPointAt(i);
                pts.Add(pt);
            }
            // The control points become a simple 3D polyline that is closed back to its first
            // point.
            ent = new Polyline3d(Poly3dType.SimplePoly, pts, true);
        }
        return ent;
    }


    /// <summary>
    /// Concatenates points from each curve in list order into one open 3D polyline. Each line adds
    /// both ends, each circular arc adds five sample points, and each polyline curve adds its
    /// control points. Shared end points between neighbouring curves are added twice.
    /// </summary>
    public static Polyline3d GetPoly3DFromCurveList(IList<object> curveList)
    {
        Point3dCollection pts = new Point3dCollection();
        foreach (var crv in curveList)
        {
            Entity item = GetEnityFromCurvObj(crv);
            if (item is Line)
            {
                Line segline = (Line)item;

                pts.Add(segline.StartPoint);
                pts.Add(segline.EndPoint);

            }

            // Arcs are sampled from the original curve rather than the converted entity, since an
            // Arc or Circle has no point list to copy.
            if (crv is CircularArc3d)
            {
                var arcpts = ((CircularArc3d)crv).GetSamplePoints(5);
                foreach (PointOnCurve3d pt in arcpts)
                    pts.Add(pt.Point);
            }

            if (crv is PolylineCurve3d)
            {
                PolylineCurve3d polyline = (PolylineCurve3d)crv;
                int cptCnt = polyline.NumberOfControlPoints;

                for (int i = 0; i < cptCnt; i++)
                {
                    Point3d pt = polyline.ControlPointAt(i);
                    pts.Add(pt);
                }

            }
            // The entity was built only to read its points and is not in the database.
            item?.Dispose();
        }
        return new Polyline3d(Poly3dType.SimplePoly, pts, false);
    }

    /// <summary>
    /// Returns the placement matrix for a block reference directly. For any other entity, its
    /// BlockId is opened and used only when it resolves to a block reference. Everything else gets
    /// the identity matrix. The object is read inside the caller's transaction.
    /// </summary>
    public static Matrix3d GetTransformation(Autodesk.AutoCAD.DatabaseServices.Transaction tr, Autodesk.AutoCAD.DatabaseServices.ObjectId objectId)
    {
        DBObject o = tr.GetObject(objectId, OpenMode.ForRead);

        BlockReference br = o as BlockReference;
        if (br != null)
        {
            return br.BlockTransform;
        }

        Entity e = o as Entity;
        if (e is Entity && e.BlockId != ObjectId.Null)
        {
            BlockReference bref = tr.GetObject(e.BlockId, OpenMode.ForRead) as BlockReference;

            if (bref != null)
            {
                return bref.BlockTransform;
            }
        }
        return Matrix3d.Identity;
    }
}
