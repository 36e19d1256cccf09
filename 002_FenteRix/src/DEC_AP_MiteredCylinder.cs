/*
 * Rebuilds a cylinder whose two ends are cut by inclined planes from an entity's DXF typed values,
 * and draws it either as a solid or as a polygon mesh. Initialize must run first: it reads the
 * axis end points, the radius and layer, and, after the subclass marker, the two end-plane
 * normals. DrawMe makes an over-long cylinder along the axis and slices it with the two end
 * planes. DrawMeAsMesh instead projects a tessellated circle onto each end plane. GetSRGraphics
 * exports the same fields as named properties.
 */
using FenteRix;
using System;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;

public class DEC_AP_MiteredCylinder : IAPBaseCEntity
{
    Point3d mStartPoint;
    Point3d mEndPoint;
    /// <summary>
    /// Normals of the start and end cutting planes, stored as points in the record; DrawMe sets
    /// their sign itself when slicing.
    /// </summary>
    Vector3d mStartVector;
    Vector3d mEndVector;
    double mRadius;
    int mColorIndex;
    string mLayerName;

    public DEC_AP_MiteredCylinder()
    {
    }

    /// <summary>
    /// Lists start point, end point and radius, one per line; the plane normals are left out.
    /// </summary>
    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Start Point", mStartPoint) + Environment.NewLine
                  + PVUtility.PointToStr("End Point", mEndPoint) + Environment.NewLine
                  + PVUtility.VartoStr("Radius", mRadius) + Environment.NewLine;
        }
    }

    public string APType
    {
        get { return "AT_MITEREDCYLINDER"; }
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
        get { return mLayerName; }
    }

    /// <summary>
    /// Reads every typed value in one pass. Codes 10 and 11 before the code-100 AT_MITEREDCYLINDER
    /// marker (compared ignoring case) are the axis end points. From the marker on, an inner loop
    /// consumes the rest of the array and takes 10 and 11 as the plane normals, which ends the
    /// outer loop too. A later value of the same code overwrites an earlier one.
    /// </summary>
    public int Initialize(Autodesk.AutoCAD.DatabaseServices.Entity ent)
    {
        var id = ent.ObjectId;
        this.mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);
        // This read sits outside the try, so its exceptions reach the caller instead of becoming
        // PV_FAIL.
        var tvArr = dxfInternalReader.ReadbyObjID(id);
        try
        {
            for (int i = 0; i < tvArr.Length; i++)
            {
                switch (tvArr[i].TypeCode)
                {
                    case 9:
                        break;
                    case 10:
                        mStartPoint = (Point3d)tvArr[i].Value;
                        break;
                    case 11:
                        mEndPoint = (Point3d)tvArr[i].Value;
                        break;
                    case 40:
                        mRadius = Convert.ToDouble(tvArr[i].Value);
                        break;
                    case 8:
                        mLayerName = (String)tvArr[i].Value;
                        break;
                    case 100:

                        string apType = (string)tvArr[i].Value;

                        if (String.Compare(apType, "AT_MITEREDCYLINDER", true) == 0)
                        {
                            while (++i < tvArr.Length)
                            {
                                switch (tvArr[i].TypeCode)
                                {
                                    case 10:
                                        var Vector1 = (Point3d)tvArr[i].Value;
                                        mStartVector = Vector1.GetAsVector();
                                        break;
                                    case 11:
                                        var Vector2 = (Point3d)tvArr[i].Value; 
                                        mEndVector = Vector2.GetAsVector();
                                        break;
                                }
                            }
                        }

                        break;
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
    /// Returns two rings of points for the mesh: a circle of mRadius around the start point, normal
    /// to the axis, projected along the axis first onto the start plane and then onto the end
    /// plane. With tesNum 12 there are 13 samples plus a repeat of the first, giving 14 points per
    /// ring and 28 in all.
    /// </summary>
    private Point3dCollection GetVertexList(short tesNum)
    {
        tesNum++;
        //extrude along the unit vector
        var axisVec = mEndPoint - mStartPoint;

        //creates arc within radius
        var arcSamples = (new CircularArc3d(mStartPoint, axisVec, mRadius)).GetSamplePoints(tesNum);

        Point3dCollection vertexArr = new Point3dCollection();
        for (int i = 0; i < arcSamples.Length; i++)
            vertexArr.Add(arcSamples[i].Point);

        vertexArr.Add(arcSamples[0].Point);

        int nVertices = vertexArr.Count;

        //Extrude along the Y Extrusion (Start Vector, End Vector)
        var fromPlane = new Plane(mStartPoint, mStartVector);
        var toPlane = new Plane(mEndPoint, mEndVector);

        Point3dCollection pgArr = new Point3dCollection();
        for (int i = 0; i < nVertices; i++)
        {
            // Projection runs along the axis, so each circle point slides along its own line
            // parallel to the axis until it meets the plane.
            pgArr.Add(vertexArr[i].Project(fromPlane, axisVec));
        }

        for (int i = 0; i < nVertices; i++)
        {
            pgArr.Add(vertexArr[i].Project(toPlane, axisVec));
        }

        return pgArr;
    }

    /// <summary>
    /// Builds a simple mesh 2 by 14 from the two rings, closed around the circumference and open
    /// along the axis, in one transaction.
    /// </summary>
    public ObjectIdCollection DrawMeAsMesh(Database db)
    {
        ObjectIdCollection idCol = new ObjectIdCollection();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                bt[BlockTableRecord.ModelSpace],
                OpenMode.ForWrite);

            //this is the quality of the circle vert points should be about 24 or more is better
            short tesNum = 12;

            Point3dCollection pointArr = GetVertexList(tesNum);

            // The mesh N size is tesNum + 2, the ring length GetVertexList returns.
            PolygonMesh pgm = new PolygonMesh(
                PolyMeshType.SimpleMesh,
                2,  //two flat faces
                tesNum + 2, // starting point at end
                pointArr,
                false, // Not Closed in the M direction
                true // Closed in the N direction
            );

            pgm.ColorIndex = this.mColorIndex;

            //create layer & Associate its layer
            pgm.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");

            btr.AppendEntity(pgm);
            trans.AddNewlyCreatedDBObject(pgm, true);
            idCol.Add(pgm.ObjectId);
            trans.Commit();
        }
        return idCol;
    }

    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection idCol = new ObjectIdCollection();
        using (Transaction trans = db.TransactionManager.StartTransaction())
        {
            BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
            BlockTableRecord btr = (BlockTableRecord)trans.GetObject(
                bt[BlockTableRecord.ModelSpace],
                OpenMode.ForWrite);

            double height = mEndPoint.DistanceTo(mStartPoint);

            var frustrum = new Solid3d();

            // With equal radii the frustum is a cylinder twice the axis length centred on the
            // origin along Z. Shifting it by half the length makes it span -h/2 to 3h/2, so once
            // placed it overhangs each end by h/2 for the cuts; h 10 spans -5 to 15.
            frustrum.CreateFrustum(height * 2, mRadius, mRadius, mRadius);

            frustrum.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, (height / 2))));

            Vector3d zDir1 = (mEndPoint - mStartPoint).GetNormal();

            // PlaneToWorld turns Z onto the axis direction, which must happen before the move to
            // the start point because the rotation is about the origin.
            frustrum.TransformBy(Matrix3d.PlaneToWorld(zDir1));

            frustrum.TransformBy(Matrix3d.Displacement(mStartPoint.GetAsVector()));

            var e = 0.0020645;
            var faceZero = false;

            // Each cutting plane is moved inward along the axis by radius times e; for radius 100
            // that is about 0.206.
            var normalDelta = zDir1 * mRadius * e;

            // The sign of each stored normal does not matter: the start plane's normal ends up
            // pointing along the axis and the end plane's against it, so both face the body
            // between them.
            var SlicingVec = Math.Abs(zDir1.GetAngleTo(mStartVector)) < Math.PI / 2 ? -mStartVector : mStartVector;
            // faceZero false keeps one half of the solid at each cut and returns no second solid.
            frustrum.Slice(new Plane(mStartPoint + normalDelta, -SlicingVec), faceZero);

            SlicingVec = Math.Abs(zDir1.GetAngleTo(mEndVector)) < Math.PI / 2 ? mEndVector : -mEndVector;
            frustrum.Slice(new Plane(mEndPoint - normalDelta, -SlicingVec), faceZero);


            frustrum.ColorIndex = this.mColorIndex;
            //create layer & Associate its layer
            frustrum.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");

            btr.AppendEntity(frustrum);
            trans.AddNewlyCreatedDBObject(frustrum, true);
            idCol.Add(frustrum.ObjectId);
            trans.Commit();
        }
        return idCol;
    }

    public Point3d StartPoint { get { return mStartPoint; } }

    public double Radius { get { return mRadius; } }

    public Point3d EndPoint { get { return mEndPoint; } }

    /// <summary>
    /// Exports start and end points, both plane normals, radius, layer and the colour converted to
    /// RGB as properties under fixed distinct keys, tagged SR_MITEREDCYLINDER.
    /// </summary>
    public SR_Graphic GetSRGraphics()
    {
        var prop = new System.Collections.Generic.Dictionary<string, SR_GeomProperty>();
        prop.Add("MITEREDCYLINDER_STARTPOINT", new SR_GeomProperty("MITEREDCYLINDER_STARTPOINT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mStartPoint.X, mStartPoint.Y, mStartPoint.Z)));
        prop.Add("MITEREDCYLINDER_ENDPOINT", new SR_GeomProperty("MITEREDCYLINDER_ENDPOINT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mEndPoint.X, mEndPoint.Y, mEndPoint.Z)));
        prop.Add("MITEREDCYLINDER_STARTVECTOR", new SR_GeomProperty("MITEREDCYLINDER_STARTVECTOR", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mStartVector.X, mStartVector.Y, mStartVector.Z)));
        prop.Add("MITEREDCYLINDER_ENDVECTOR", new SR_GeomProperty("MITEREDCYLINDER_ENDVECTOR", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mEndVector.X, mEndVector.Y, mEndVector.Z)));
        prop.Add("MITEREDCYLINDER_RADIUS", new SR_GeomProperty("MITEREDCYLINDER_RADIUS", SR_PropertyType.SR_DT_Double, mRadius));
        prop.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));

        prop.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));

        return new SR_Graphic("SR_MITEREDCYLINDER", prop);
    }

}
