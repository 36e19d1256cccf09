/*
 * Reads a duct's two end points, cross-section sizes, direction vectors, layer and color from an
 * entity's group-coded data, then either rebuilds the duct as a 3D solid in model space or packs
 * the same values into a keyed property set. Initialize must run first, because DrawMe and
 * GetSRGraphics only read the fields it fills. Any group code missing from the data leaves its
 * field at the default: zero points, sizes and vectors, and a null layer name. DrawMe builds a
 * centred profile at the origin and extrudes it along Z. It then turns the solid about Z by the
 * reference vector's angle and maps the local axis onto the stored end points.
 */
using FenteRix;
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System.Runtime.ExceptionServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Collections.Generic;
using SyleVia.IFCManager;

/// <summary>
/// Holds one duct's values, which Initialize fills from the entity's group-coded data.
/// </summary>
internal class DEC_AP_Duct : IAPBaseCEntity
{
    // key properties 
    Point3d mStartPoint;
    Point3d mEndPoint;
    double mWidth;
    double mHeight;
    double mEndWidth;
    double mEndHeight;

    /// <summary>
    /// DrawMe uses only the X and Y of the reference vector, to set the profile's roll about the
    /// duct axis. The start and end vectors and the end sizes are only reported and exported; the
    /// solid always has the constant mWidth by mHeight section.
    /// </summary>
    Vector3d mRefVec;
    Vector3d mStartVec;
    Vector3d mEndVec;

    int mColorIndex;
    string mLayerName;

    public DEC_AP_Duct()
	{ }
    /// <summary>
    /// Builds one text line per geometric field; layer and color are not included.
    /// </summary>
    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Start Point: ", mStartPoint) +
                            System.Environment.NewLine +
                            PVUtility.PointToStr("End Point: ", mEndPoint) +
                            System.Environment.NewLine +
                            PVUtility.VartoStr("Width: ", mWidth) +
                            System.Environment.NewLine +
                            PVUtility.VartoStr("Height: ", mHeight) +
                            System.Environment.NewLine +
                            PVUtility.VartoStr("End Width: ", mEndWidth) +
                            System.Environment.NewLine +
                            PVUtility.VartoStr("End Height: ", mEndHeight) +
                            System.Environment.NewLine +
                            PVUtility.VectorToStr("Reference Vector: ", mRefVec) +
                            System.Environment.NewLine +
                            PVUtility.VectorToStr("Start Vector: ", mStartVec) +
                            System.Environment.NewLine +
                            PVUtility.VectorToStr("End Vector: ", mEndVec) +
                            System.Environment.NewLine;
        }
    }

    public string APType
    {
        get
        {
            return "AT_DUCT";
        }
    }

    public string LayerName
    {
        get
        {
            return mLayerName;
        }
    }

    public int ColorIndex
    {
        get
        {
            return mColorIndex;
        }
    }

    /// <summary>
    /// Returns PV_SUCCESS, or PV_FAIL if reading or any cast throws, for example when a code
    /// carries a value of an unexpected type. On failure, the fields read before the throw keep
    /// their new values, and mColorIndex is always set because it is read before the try.
    /// </summary>
    public int Initialize(Entity ent)
    {
        ObjectId oid = ent.ObjectId;

        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        TypedValue[] Attrs;
        try
        {
            // Codes 10 and 11 are the end points, 40 to 43 the sizes, 12 to 14 the vectors stored
            // as points, and 8 the layer. A code that appears twice leaves the last value.
            Attrs = dxfInternalReader.ReadbyObjID(oid);
            foreach (TypedValue tv_result in Attrs)
            {
                switch (tv_result.TypeCode)
                {
                    case 9:
                        continue;
                    case 10:
                        mStartPoint = (Point3d)tv_result.Value;
                        continue;
                    case 11:
                        mEndPoint = (Point3d)tv_result.Value;
                        continue;
                    case 40:
                        mWidth = (double)tv_result.Value;
                        continue;
                    case 41:
                        mHeight = (double)tv_result.Value;
                        continue;
                    case 42:
                        mEndWidth = (double)tv_result.Value;
                        continue;
                    case 43:
                        mEndHeight = (double)tv_result.Value;
                        continue;
                    case 12:
                        // GetAsVector turns the stored point into the vector from the origin to
                        // that point.
                        mRefVec = ((Point3d)tv_result.Value).GetAsVector();
                        continue;
                    case 13:
                        mStartVec = ((Point3d)tv_result.Value).GetAsVector();
                        continue;
                    case 14:
                        mEndVec = ((Point3d)tv_result.Value).GetAsVector();
                        continue;
                    case 8:
                        mLayerName = (string)tv_result.Value;
                        continue;
                    default:
                        continue;
                }
            }

        }
        catch (Exception)
        {
            return DEC_AP_CONST.PV_FAIL;
        }
        return DEC_AP_CONST.PV_SUCCESS;
    }

    /// <summary>
    /// Adds one extruded solid to model space in its own transaction and returns a collection
    /// holding only that solid's id.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection objIdCol = new ObjectIdCollection();

        var trayLength = PVGeometry.CalculateLength(mStartPoint, mEndPoint);

        using (var trans = db.TransactionManager.StartTransaction())
        {
            BlockTable blockTable = trans.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord BTRecord = trans.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // The path runs from the origin along +Z, so the profile drawn in the XY plane is
            // perpendicular to it.
            Point3d basePoint = new Point3d(0.0, 0.0, 0.0);
            Point3d endPoint = new Point3d(0.0, 0.0, trayLength);

            Line line = new Line(basePoint, endPoint);

            double height = mHeight;
            double width = mWidth;
            // Fixed wall thickness in drawing units, independent of the duct size.
            double thickness = 0.25;

            Point3dCollection points = GenerateTrayVertices(height, width, thickness);

            Line line1;
            DBObjectCollection lines = new DBObjectCollection();
            // Nine points give eight segments, and the ninth point repeats the first, so the
            // curves form the closed loop that the region needs.
            for (int i = 0; i < 8; i++)
            {
                line1 = new Line(points[i], points[(i + 1)]);
                lines.Add(line1);
            }

            using (Solid3d soll = new Solid3d())
            {
                // Takes the first region built from the loop.
                Region profile = Region.CreateFromCurves(lines)[0] as Region;

                // A taper angle of 0.0 keeps the cross-section constant along the whole length.
                soll.ExtrudeAlongPath(profile, line, 0.0);
                // The path, the profile lines and the region are not in the database and are no
                // longer needed.
                profile.Dispose();
                line.Dispose();
                foreach (DBObject crv in lines)
                    crv.Dispose();

                // For example, a reference vector of (0,1,0) gives atan2(1,0) = π/2, which is 90
                // degrees. RotateSolid converts it back to radians.
                var angle = AngleFromVector(mRefVec);
                var angleDegrees = angle * 180 / System.Math.PI;
                RotateSolid(soll, Point3d.Origin, angleDegrees);

      
                // Maps the local segment from the origin to (0,0,length) onto the real start and
                // end points. The roll is applied before this step, so it turns the solid about
                // its own axis rather than about the world Z axis.
                var midtransform = PVGeometry.CalculateTransformationMatrix(basePoint, endPoint, mStartPoint, mEndPoint);
                soll.TransformBy(midtransform);

                soll.ColorIndex = mColorIndex;
                soll.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

                BTRecord.AppendEntity(soll);
                trans.AddNewlyCreatedDBObject(soll, true);
                objIdCol.Add(soll.ObjectId);
            }
            trans.Commit();
        }
        return objIdCol;
    }


    /// <summary>
    /// Returns true only for the three positive unit axes; negated axes and all other vectors give
    /// false.
    /// </summary>
    private static bool isIdentityVector(Vector3d vec)
    {
        if (vec == Vector3d.XAxis)
        {
            return true;
        }
        if (vec == Vector3d.YAxis)
        {
            return true;
        }
        if (vec == Vector3d.ZAxis)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Dividing both components by the same positive length leaves the angle unchanged; Z is
    /// ignored. The result lies in (-π, π], so (1,1,0) gives π/4.
    /// </summary>
    private static double AngleFromVector(Vector3d vector)
    {
        return System.Math.Atan2(vector.Y / vector.Length, vector.X / vector.Length);
    }

    /// <summary>
    /// Rotates about a line parallel to world Z through axisPoint; the angle is given in degrees.
    /// </summary>
    private static void RotateSolid(Solid3d solid, Point3d axisPoint, double rotationAngle)
    {
        Vector3d rotationAxis = Vector3d.ZAxis;
        Matrix3d rotationMatrix = Matrix3d.Rotation(
                                     PVGeometry.DegreesToRadians(rotationAngle),
                                     rotationAxis,
                                     axisPoint
                                  );

        solid.TransformBy(rotationMatrix);
    }

    /// <summary>
    /// Both outlines are centred on the origin, so the later rotation about the origin turns the
    /// profile about its own centre. For width 10, height 4 and thickness 0.25, the corner offsets
    /// are x = -5 and y = -2, so the outline spans -5..5 by -2..2.
    /// </summary>
    private static Point3dCollection GenerateTrayVertices(double height, double width, double thickness)
    {
        // extract profile
        // Profile here for Tray

        var x = (-width / 2);
        var y = (-height / 2);


        Point3dCollection points = new Point3dCollection();
        points.Add(new Point3d(x + 0, y + 0, 0));
        points.Add(new Point3d(x + width, y + 0, 0));
        points.Add(new Point3d(x + width, y + height, 0));
        points.Add(new Point3d(x + width - thickness, y + height, 0));
        points.Add(new Point3d(x + width - thickness, y + thickness, 0));
        points.Add(new Point3d(x + thickness, y + thickness, 0));
        points.Add(new Point3d(x + thickness, y + height, 0));
        points.Add(new Point3d(x + 0, y + height, 0));
        points.Add(new Point3d(x + 0, y + 0, 0));

        // This returned outline is a top plate with two side walls, open at the bottom. In the
        // example above, its inner cut runs from X -4.75 to 4.75 and from Y -2 up to 1.75.
        Point3dCollection points1 = new Point3dCollection();

        points1.Add(new Point3d(x + 0, y + height, 0));
        points1.Add(new Point3d(x + width, y + height, 0));
        points1.Add(new Point3d(x + width, y, 0));
        points1.Add(new Point3d(x + width - thickness, y, 0));
        points1.Add(new Point3d(x + width - thickness, y + height - thickness, 0));
        points1.Add(new Point3d(x + thickness, y + height - thickness, 0));
        points1.Add(new Point3d(x + thickness, y + 0, 0));
        points1.Add(new Point3d(x + 0, y + 0, 0));
        points1.Add(new Point3d(x + 0, y + height, 0));

        return points1;
    }



    /// <summary>
    /// Stores each field under its own fixed key with a type tag and wraps them all as an "SR_DUCT"
    /// graphic. Points and vectors are copied component by component.
    /// </summary>
    public SR_Graphic GetSRGraphics()
    {
        var dict = new Dictionary<string, SR_GeomProperty>();
        dict.Add("DUCT_STARTPOINT", new SR_GeomProperty("DUCT_STARTPOINT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mStartPoint.X, mStartPoint.Y, mStartPoint.Z)));
        dict.Add("DUCT_ENDPOINT", new SR_GeomProperty("DUCT_ENDPOINT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mEndPoint.X, mEndPoint.Y, mEndPoint.Z)));

        dict.Add("DUCT_WIDTH", new SR_GeomProperty("DUCT_WIDTH", SR_PropertyType.SR_DT_Double, mWidth));
        dict.Add("DUCT_HEIGHT", new SR_GeomProperty("DUCT_HEIGHT", SR_PropertyType.SR_DT_Double, mHeight));
        dict.Add("DUCT_ENDWIDTH", new SR_GeomProperty("DUCT_ENDWIDTH", SR_PropertyType.SR_DT_Double, mEndWidth));
        dict.Add("DUCT_ENDHEIGHT", new SR_GeomProperty("DUCT_ENDHEIGHT", SR_PropertyType.SR_DT_Double, mEndHeight));

        dict.Add("DUCT_REFVEC", new SR_GeomProperty("DUCT_REFVEC", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mRefVec.X, mRefVec.Y, mRefVec.Z)));
        dict.Add("DUCT_STARTVEC", new SR_GeomProperty("DUCT_STARTVEC", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mStartVec.X, mStartVec.Y, mStartVec.Z)));
        dict.Add("DUCT_ENDVEC", new SR_GeomProperty("DUCT_ENDVEC", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mEndVec.X, mEndVec.Y, mEndVec.Z)));

        dict.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));
        // The color is exported as RGB, converted from the stored color index.
        dict.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));

        return new SR_Graphic("SR_DUCT", dict);
    }
}
