/*
 * Turns one drawing entity's stored data into a reinforcing-pad shell that is added to model
 * space, and exports the same values as a property set. Initialize must run first: it fills every
 * private field from the entity's group-code list. DrawMe and GetSRGraphics only read those
 * fields. DrawMe builds the pad at the origin with the pipe axis along Y, then moves it onto the
 * stored center, axial and normal directions.
 */
using FenteRix;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;
using static FenteRix.Logger;

public class DEC_AP_Repad : IAPBaseCEntity
{
	/// <summary>
	/// All fields below are written only by Initialize. Any field whose group code is absent keeps
	/// its default, zero or null.
	/// </summary>
	private Point3d mCenter;
	private Vector3d mNormal;
	private double mRadius;
	private double mHoleRadius;
	private Vector3d mAxialVec;
	private double mRadialLen;
	private double mThickness;
	private short   mNDensity;
	private short   mDrawStyle;
	private int mColorIndex;
	private string mLayerName;
	
	public DEC_AP_Repad()
	{
	}

	/// <summary>
	/// One labelled line per geometric field, each ending in a newline. Color and layer are not
	/// included.
	/// </summary>
	public string DebugClassData
	{
		get 
		{
			return PVUtility.PointToStr("Center: ", mCenter) + Environment.NewLine
				+ PVUtility.VectorToStr("Normal: ", mNormal) + Environment.NewLine
				+ PVUtility.VartoStr("Radius: ", mRadius) + Environment.NewLine
				+ PVUtility.VartoStr("Hole Radius: ", mHoleRadius) + Environment.NewLine
				+ PVUtility.VectorToStr("Axial Vector: ", mAxialVec) + Environment.NewLine
				+ PVUtility.VartoStr("Radial Length: ", mRadialLen) + Environment.NewLine
				+ PVUtility.VartoStr("Thickness: ", mThickness) + Environment.NewLine
				+ PVUtility.VartoStr("Apex Radius: ", mNDensity) + Environment.NewLine
				+ PVUtility.VartoStr("Apex Radius: ", mDrawStyle) + Environment.NewLine;
		}
	}

    public string APType
    {
        get
        {
            return "AT_REPAD";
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

    /// <summary>
    /// Walks the typed values read for the entity's ObjectId and stores each recognised group code
    /// in its field. Codes not listed are ignored, and a repeated code keeps its last value. A
    /// value of an unexpected type makes its cast throw, which returns PV_FAIL; fields set before
    /// that point keep their values.
    /// </summary>
    public int Initialize(Entity ent)
    {
        // Read before the try block, so the color is set even when reading the data fails.
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        Point3d tmpPt;
        ObjectId objId = ent.ObjectId;
        try
        {
            TypedValue[] readList = dxfInternalReader.ReadbyObjID(objId);
            foreach (TypedValue objVal in readList)
            {
                switch (objVal.TypeCode)
                {
                    case 10:
                        {
                            mCenter = (Point3d)objVal.Value;
                            break;
                        }
                    // Codes 11 and 12 arrive as points and are kept as vectors from the origin, so
                    // their length and direction are used as stored.
                    case 11:
                        {
                            tmpPt = (Point3d)objVal.Value;
                            mNormal = tmpPt.GetAsVector();
                            break;
                        }
                    case 40:
                        {
                            mRadius = (double)objVal.Value;
                            break;
                        }
                    case 41:
                        {
                            mHoleRadius = (double)objVal.Value;
                            break;
                        }
                    case 12:
                        {
                            tmpPt = (Point3d)objVal.Value;
                            mAxialVec = tmpPt.GetAsVector();
                            break;
                        }
                    case 42:
                        {
                            mRadialLen = (double)objVal.Value;
                            break;
                        }
                    case 43:
                        {
                            mThickness = (double)objVal.Value;
                            break;
                        }
                    case 170:
                        {
                            mNDensity = (short)objVal.Value;
                            break;
                        }
                    case 171:
                        {
                            mDrawStyle = (short)objVal.Value;
                            break;
                        }
                    case 8:
                        {
                            mLayerName = (String)objVal.Value;
                            break;
                        }
                    default:
                        break;
                }
            }
        }
        catch (Exception e)
        {
            return DEC_AP_CONST.PV_FAIL;
        }
        return DEC_AP_CONST.PV_SUCCESS;
    }
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection objIds = new ObjectIdCollection();
        using (var tr = db.TransactionManager.StartTransaction())
        {
            var bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            var btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            Solid3d solid = new Solid3d();
            // Example: radius 50, thickness 10, hole radius 25, radial length 40 gives outerRad
            // 60, totalHgt 65 and padHgt 30.
            double outerRad = mRadius + mThickness;
            double totalHgt = mHoleRadius + mRadialLen;

            double pipeHgt = mHoleRadius;
            double padWidth = mThickness;
            double padHgt = outerRad / 2;
            double totalNormLen = mNormal.Length;

            // draw pipe

            Solid3d oSolid2 = new Solid3d();
            Matrix3d matri = Matrix3d.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin);
            // Inner pipe cylinder: created along Z with length 2 * totalHgt (130 in the example),
            // then turned a quarter turn about X so its axis lies along Y.
            oSolid2.CreateFrustum(2 * totalHgt, mRadius, mRadius, mRadius);

            oSolid2.TransformBy(matri);

            ///draw half torus.
            Ellipse cirTorus = new Ellipse();
            cirTorus.Set(Point3d.Origin, Vector3d.ZAxis * mNormal.Length, Vector3d.YAxis * mAxialVec.Length, mRadialLen / mAxialVec.Length, 0, PVGeometry.DegreesToRadians(360));

            Solid3d oSolid = new Solid3d();
            DBObjectCollection regcol2 = new DBObjectCollection();

            regcol2.Add(cirTorus);

            double diameter = mRadius * 2;

            Region regTorus = Region.CreateFromCurves(regcol2)[0] as Region;

            oSolid.Extrude(regTorus, diameter, 0);

            Solid3d cyl1 = new Solid3d();

            // Outer pipe cylinder of radius outerRad with the same length and rotation.
            // Subtracting the inner one below leaves a tube whose wall is mThickness thick.
            cyl1.CreateFrustum(2 * totalHgt, outerRad, outerRad, outerRad);
            matri = Matrix3d.Rotation(Math.PI / 2, Vector3d.XAxis, Point3d.Origin);

            cyl1.TransformBy(matri);

            Solid3d cyl2 = new Solid3d();
            // Disc of radius totalHgt and height outerRad, shifted up Z by padHgt (half its
            // height). In the example it reaches from the Y axis up to z = 60, past the tube's
            // outer surface.
            cyl2.CreateFrustum(mRadius + mThickness, totalHgt, totalHgt, totalHgt);

            matri = Matrix3d.Displacement(new Vector3d(0, 0, padHgt));
            cyl2.TransformBy(matri);

            Solid3d cyl3 = new Solid3d();
            // Hole cylinder of radius mHoleRadius, sized and shifted like the disc. Subtracting it
            // leaves a ring from 25 to 65 in the example.
            cyl3.CreateFrustum(outerRad, mHoleRadius, mHoleRadius, mHoleRadius);

            matri = Matrix3d.Displacement(new Vector3d(0, 0, padHgt));
            cyl3.TransformBy(matri);

            cyl1.BooleanOperation(BooleanOperationType.BoolSubtract, oSolid2);
            cyl2.BooleanOperation(BooleanOperationType.BoolSubtract, cyl3);
            // Intersecting the tube with the ring keeps only the tube wall on the +Z side that
            // lies within totalHgt of the Z axis and outside the hole, a saddle-shaped pad. cyl1
            // now holds that pad.
            cyl1.BooleanOperation(BooleanOperationType.BoolIntersect, cyl2);

            // The pad is combined into the initially empty solid that is added to the database, so
            // cyl1 can be disposed below.
            solid.BooleanOperation(BooleanOperationType.BoolUnite, cyl1);
            // The helper solids, the ellipse and its region are not in the database and are no
            // longer needed.
            oSolid2.Dispose();
            cyl1.Dispose();
            cyl2.Dispose();
            cyl3.Dispose();
            oSolid.Dispose();
            regTorus.Dispose();
            cirTorus.Dispose();

            // Maps local X, Y and Z to axial × normal, axial and normal, with the origin at
            // mCenter. The pipe axis then follows mAxialVec and the hole faces mNormal. Both
            // vectors must be non-zero and non-parallel, or the cross product has no direction to
            // normalise.
            matri = Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis, mCenter, mAxialVec.CrossProduct(mNormal).GetNormal(), mAxialVec.GetNormal(), mNormal.GetNormal());

            solid.TransformBy(matri);

            solid.ColorIndex = mColorIndex;
            // The layer name comes from the helper, given the stored name, the database and the
            // "SR_" prefix.
            solid.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

            btr.AppendEntity(solid);
            tr.AddNewlyCreatedDBObject(solid, true);

            objIds.Add(solid.ObjectId);

            // Committing keeps the appended solid. Its ObjectId is already in objIds, which is
            // returned after the transaction closes.
            tr.Commit();
        }

        return objIds;
    }

    /// <summary>
    /// Exports the raw fields under fixed keys, without building any geometry. Every key is
    /// distinct, so no Add call hits a duplicate. The color index is converted to RGB by the
    /// helper.
    /// </summary>
    public SR_Graphic GetSRGraphics()
    {
        Dictionary<string, SR_GeomProperty> propColl = new Dictionary<string, SR_GeomProperty>();

        propColl.Add("REPAD_CENTER", new SR_GeomProperty("REPAD_CENTER", SR_PropertyType.SR_DT_Point3D,
            new SR_Point3D(mCenter.X, mCenter.Y, mCenter.Z)));
        propColl.Add("REPAD_NORMAL", new SR_GeomProperty("REPAD_NORMAL", SR_PropertyType.SR_DT_Vector3D,
            new SR_Vector3D(mNormal.X, mNormal.Y, mNormal.Z)));
        propColl.Add("REPAD_RADIUS", new SR_GeomProperty("REPAD_RADIUS", SR_PropertyType.SR_DT_Double, mRadius));
        propColl.Add("REPAD_HOLERADIUS", new SR_GeomProperty("REPAD_HOLERADIUS", SR_PropertyType.SR_DT_Double, mHoleRadius));
        propColl.Add("REPAD_AXIALVEC", new SR_GeomProperty("REPAD_AXIALVEC", SR_PropertyType.SR_DT_Vector3D,
            new SR_Vector3D(mAxialVec.X, mAxialVec.Y, mAxialVec.Z)));
        propColl.Add("REPAD_RADIALLEN", new SR_GeomProperty("REPAD_RADIALLEN", SR_PropertyType.SR_DT_Double, mRadialLen));
        propColl.Add("REPAD_THICKNESS", new SR_GeomProperty("REPAD_THICKNESS", SR_PropertyType.SR_DT_Double, mThickness));
        propColl.Add("REPAD_NDENSITY", new SR_GeomProperty("REPAD_NDENSITY", SR_PropertyType.SR_DT_Short, mNDensity));
        propColl.Add("REPAD_DRAWSTYLE", new SR_GeomProperty("REPAD_DRAWSTYLE", SR_PropertyType.SR_DT_Short, mDrawStyle));
        propColl.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));
        propColl.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));

        return new SR_Graphic("SR_REPAD", propColl);
    }
}
