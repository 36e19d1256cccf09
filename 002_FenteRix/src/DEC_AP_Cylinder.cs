/*
 * Holds the start point, end point, radius, colour and layer of an AutoPlant cylinder and reads
 * them from the entity's DXF data. It can then rebuild the cylinder as an AutoCAD solid or
 * describe it as an SR_Graphic property set. Initialize must run first, because DrawMe,
 * GetSRGraphics and the getters only report the fields it filled. A fresh object holds origin
 * points, a zero radius, colour index 0 and a null layer.
 */
using FenteRix;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

/// <summary>
/// UI-independent of a Cylinder object.
/// Use Solid3d object to simulate a cylinder.
/// </summary>
public class DEC_AP_Cylinder : IAPBaseCEntity
{
    Point3d mStartPoint;
    Point3d mEndPoint;
    double mRadius;
    int mColorIndex;
    string mLayerName;


    public DEC_AP_Cylinder()
    {
        mStartPoint = new Point3d();
        mEndPoint = new Point3d();
        mColorIndex = 0;
    }

    public string DebugClassData
    {
        get
        {
            string strInfo = "";
            strInfo += PVUtility.PointToStr("Start Point", mStartPoint) + Environment.NewLine;
            strInfo += PVUtility.PointToStr("End Point", mEndPoint) + Environment.NewLine;
            strInfo += PVUtility.VartoStr("Radius", mRadius) + Environment.NewLine;
            return strInfo;
        }
    }

    public string APType
    {
        get
        {
            return "AT_CYLINDER";
        }
    }

    public int ColorIndex
    {
        get
        {
            return this.mColorIndex;
        }
    }

    public string LayerName
    {
        get
        {
            return this.mLayerName;
        }
    }

    /// <summary>
    /// Colour comes from the entity, and the rest comes from DXF group codes: 10 start, 11 end, 40
    /// radius, 8 layer. Other codes are ignored, and a repeated code overwrites the earlier value.
    /// A value of the wrong type makes its cast throw, which returns PV_FAIL and keeps the fields
    /// set so far.
    /// </summary>
    public int Initialize(Entity ent)
    {
        ObjectId objId = ent.ObjectId;

        this.mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        TypedValue[] vValues = dxfInternalReader.ReadbyObjID(objId);
        try
        {
            foreach (var v in vValues)
            {
                switch (v.TypeCode)
                {
                    case 10:
                        this.mStartPoint = (Point3d)v.Value;
                        break;
                    case 11:
                        this.mEndPoint = (Point3d)v.Value;
                        break;
                    case 40:
                        this.mRadius = Convert.ToDouble(v.Value);
                        break;
                    case 8:
                        this.mLayerName = (string)v.Value;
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
    /// Builds the cylinder in a fixed position and then moves it. A circle of the stored radius,
    /// centred at the origin in the XY plane, is extruded along a line up the Z axis of the
    /// computed length. The solid is then transformed so that the base and top of that line land on
    /// the stored start and end points. The returned collection holds only the new solid's id.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {

        ObjectIdCollection oIdCollection = new ObjectIdCollection();

        double totalLength = PVGeometry.CalculateLength(this.mStartPoint, this.mEndPoint);

        using (Transaction oTrans = db.TransactionManager.StartTransaction())
        {
            BlockTable oBt = oTrans.GetObject(db.BlockTableId,
                                     OpenMode.ForRead) as BlockTable;

            BlockTableRecord oBtr = oTrans.GetObject(oBt[BlockTableRecord.ModelSpace],
                                            OpenMode.ForWrite) as BlockTableRecord;

            Point3d pt1 = new Point3d(0, 0, 0);
            Point3d pt2 = new Point3d(0, 0, totalLength);
            Circle c = new Circle(pt1, Vector3d.ZAxis, this.mRadius);
            // The circle and the path are added to model space in this transaction and erased
            // after the extrusion, so only the solid remains when it commits.
            oBtr.AppendEntity(c);
            oTrans.AddNewlyCreatedDBObject(c, true);

            Line path = new Line(pt1, pt2);
            oBtr.AppendEntity(path);
            oTrans.AddNewlyCreatedDBObject(path, true);

            using (Solid3d oSol = new Solid3d())
            {
                DBObjectCollection oRegColl = new DBObjectCollection();
                oRegColl.Add(c);
                // The single closed circle yields one region, taken as the first element of the
                // result.
                Region reg = Region.CreateFromCurves(oRegColl)[0] as Region;
                // A taper angle of 0 keeps the radius constant along the whole path.
                oSol.ExtrudeAlongPath(reg, path, 0);
                oSol.ColorIndex = this.mColorIndex;
                // The layer assigned is the name returned by CreatePVLayer for the stored name and
                // the SR_ argument, not the stored name itself.
                oSol.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");

                //note: normal of circle is z default.
                Matrix3d mTrans = PVGeometry.CalculateTransformationMatrix(pt1, pt2, this.mStartPoint, this.mEndPoint);
                // The transform is applied after extrusion, so the same construction at the origin
                // serves a cylinder in any orientation.
                oSol.TransformBy(mTrans);

                oBtr.AppendEntity(oSol);
                oTrans.AddNewlyCreatedDBObject(oSol, true);
                oIdCollection.Add(oSol.ObjectId);
                // The region was only input to the extrusion and is never added to the database,
                // so it is disposed here.
                reg.Dispose();

                // Both are still open for write from their append, so no UpgradeOpen is needed.
                c.Erase();
                path.Erase();
            }

            oTrans.Commit();
        }

        return oIdCollection;
    }

    public Point3d StartPoint
    {
        get { return this.mStartPoint; }
    }

    public double Radius
    {
        get { return this.mRadius; }
    }

    public Point3d EndPoint
    {
        get { return this.mEndPoint; }
    }

    /// <summary>
    /// Packs the fields as typed properties keyed START_POINT, END_POINT, RADIUS, LAYER and COLOR
    /// under the ST_CYLINDER tag, converting the colour index to an RGB value on the way.
    /// </summary>
    public SyleVia.IFCManager.SR_Graphic GetSRGraphics()
    {
        Dictionary<string, SyleVia.IFCManager.SR_GeomProperty> prop = new Dictionary<string, SyleVia.IFCManager.SR_GeomProperty>();

        prop.Add("START_POINT",
            new SyleVia.IFCManager.SR_GeomProperty("START_POINT",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Point3D,
            new SyleVia.IFCManager.SR_Point3D(this.mStartPoint.X, this.mStartPoint.Y, this.mStartPoint.Z)));

        prop.Add("END_POINT",
            new SyleVia.IFCManager.SR_GeomProperty("END_POINT",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Point3D,
            new SyleVia.IFCManager.SR_Point3D(this.mEndPoint.X, this.mEndPoint.Y, this.mEndPoint.Z)));

        prop.Add("RADIUS",
            new SyleVia.IFCManager.SR_GeomProperty("RADIUS",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Double,
            this.mRadius));

        prop.Add("LAYER",
            new SyleVia.IFCManager.SR_GeomProperty("LAYER",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_String,
            this.mLayerName));

        prop.Add("COLOR",
            new SyleVia.IFCManager.SR_GeomProperty("COLOR",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Color,
            DEC_CADHelper.GetRgbByColorIndex(this.mColorIndex)));

        return new SyleVia.IFCManager.SR_Graphic("ST_CYLINDER", prop);
    }
}
