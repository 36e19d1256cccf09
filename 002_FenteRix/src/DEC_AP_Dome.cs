/*
 * Holds the centre, normal, radius, height, dome type, colour and layer of an AutoPlant dome and
 * reads them from the entity's DXF data. It can then rebuild the dome as an AutoCAD solid or
 * describe it as an SR_Graphic property set. Initialize fills the fields that DrawMe and
 * GetSRGraphics use. The dome type is read and reported, but it plays no part in the drawn shape.
 * DrawMe revolves a closed profile built at the origin and then transforms the solid onto the
 * stored centre and normal.
 */
using FenteRix;
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;

/// <summary>
/// UI-independent of a Sphere object.
/// Use Solid3d object to simulate a Dome.
/// </summary>
public class DEC_AP_Dome : IAPBaseCEntity
{
    Point3d mCenterPoint;
    Vector3d mNormal;

    double mRadius;
    double mHeight;
    short mDomeType;

    int mColorIndex;
    string mLayerName;

    /// <summary>
    /// Every field is left at its default, so points and sizes are zero and the layer is null until
    /// Initialize runs.
    /// </summary>
    public DEC_AP_Dome()
    {
    }

    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection oIdCollection = new ObjectIdCollection();

        using (Transaction oTrans = db.TransactionManager.StartTransaction())
        {
            BlockTable oBt = oTrans.GetObject(db.BlockTableId,
                                     OpenMode.ForRead) as BlockTable;

            BlockTableRecord oBtr = oTrans.GetObject(oBt[BlockTableRecord.ModelSpace],
                                            OpenMode.ForWrite) as BlockTableRecord;

            // Sets the number of segments along the curve. The loop below reads domepts[0] through
            // domepts[ptnum], one more point than this count.
            int ptnum = 8;
            double h = this.mHeight;
            double r = this.mRadius;
            // A zero height falls back to the radius; for example, radius 10 and height 0 give pt1
            // (10,0,0) and pt2 (0,10,0), so both profile semi-axes are 10.
            if (h == 0) h = r;

            Point3d pt1 = new Point3d(h, 0, 0);
            Point3d pt2 = new Point3d(0, r, 0);
            Point3d pt3 = new Point3d(0, 0, 0); //center
            // The profile lies in the XY plane with its height along X and its base radius along
            // Y, so revolving it about X sweeps it into the dome.
            Point3d[] domepts = PVGeometry.Generate3DEllipsePoints(pt3, pt1, pt2, ptnum);

            Line path;
            DBObjectCollection oRegColl = new DBObjectCollection();

            // Builds one closed chain of lines: the centre to the first curve point, each pair of
            // neighbouring curve points, then the last point back to the centre. With ptnum 8 that
            // is ten lines, which CreateFromCurves joins into a single region.
            for (int i = 0; i < ptnum; i++)
            {
                if (i == 0)
                {
                    path = new Line(pt3, domepts[i]);
                    oRegColl.Add(path);
                }

                path = new Line(domepts[i], domepts[i + 1]);
                oRegColl.Add(path);

                if (i == ptnum - 1)
                {
                    path = new Line(domepts[i + 1], pt3); //connect to pt3
                    oRegColl.Add(path);
                }
            }

            using (Solid3d oSol = new Solid3d())
            {
                Region reg = Region.CreateFromCurves(oRegColl)[0] as Region;
                // A full 2π turn about the X axis through the origin gives a closed solid of
                // revolution whose axis runs from the origin toward pt1.
                oSol.Revolve(reg, pt3, Vector3d.XAxis, 2 * Math.PI);
                // The profile lines and the region are not in the database and are no longer
                // needed.
                reg.Dispose();
                foreach (DBObject crv in oRegColl)
                    crv.Dispose();
                oSol.ColorIndex = this.mColorIndex;
                oSol.Layer = DEC_CADHelper.CreatePVLayer(this.mLayerName, db, "SR_");

                //note: normal of circle is z default.
                Point3d pt4 = PVGeometry.CalculateOtherPoint(this.mCenterPoint, h, this.mNormal);
                // pt4 is derived from the stored centre, h and the normal. The matrix maps the
                // profile axis from pt3 to pt1 onto the segment from the centre to pt4, which
                // places and orients the dome in one step.
                Matrix3d mTrans = PVGeometry.CalculateTransformationMatrix(pt3, pt1, this.mCenterPoint, pt4);
                oSol.TransformBy(mTrans);

                // Only the solid is added to model space, and its id is the single entry returned.
                oBtr.AppendEntity(oSol);
                oTrans.AddNewlyCreatedDBObject(oSol, true);
                oIdCollection.Add(oSol.ObjectId);
            }

            oTrans.Commit();
        }

        return oIdCollection;
    }

    public string DebugClassData
    {
        get
        {
            string str;
            str = PVUtility.PointToStr("Center Point", this.mCenterPoint) + Environment.NewLine;
            str += PVUtility.VectorToStr("Normal", this.mNormal) + Environment.NewLine;
            str += PVUtility.VartoStr("Radius", this.mRadius) + Environment.NewLine;
            str += PVUtility.VartoStr("Height", this.mHeight) + Environment.NewLine;
            // The dome type is turned into text before formatting, and this last line ends without
            // a newline.
            str += PVUtility.VartoStr("Dome Type", this.mDomeType.ToString());
            return str;
        }
    }

    public string APType
    {
        get
        {
            return "AT_DOME";
        }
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
    /// Colour comes from the entity, and the rest comes from DXF group codes: 10 centre, 11 normal,
    /// 140 radius, 141 height, 170 dome type, 8 layer. Reading the data happens inside the try, so
    /// a failed read and a value of the wrong type both return PV_FAIL.
    /// </summary>
    public int Initialize(Entity ent)
    {
        ObjectId objId = ent.ObjectId;

        this.mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        try
        {
            TypedValue[] vValues = dxfInternalReader.ReadbyObjID(objId);
            foreach (var v in vValues)
            {
                switch (v.TypeCode)
                {
                    case 10:
                        this.mCenterPoint = (Point3d)v.Value;
                        break;
                    case 11:
                        Point3d pt = (Point3d)v.Value;
                        // The normal arrives as a point and is kept as the vector from the origin
                        // to that point.
                        this.mNormal = pt.GetAsVector();
                        break;
                    case 140:
                        // These are direct unboxing casts: 140 and 141 must hold boxed doubles and
                        // 170 a boxed short, or an InvalidCastException ends the read.
                        this.mRadius = (double)v.Value;
                        break;
                    case 141:
                        this.mHeight = (double)v.Value;
                        break;
                    case 170:
                        this.mDomeType = (short)v.Value;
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
    /// Packs the fields as typed properties under the SR_DOME tag. The dome type goes out as
    /// SR_DT_Int, and the colour index is turned into an RGB value.
    /// </summary>
    public SyleVia.IFCManager.SR_Graphic GetSRGraphics()
    {
        Dictionary<string, SyleVia.IFCManager.SR_GeomProperty> prop = new Dictionary<string, SyleVia.IFCManager.SR_GeomProperty>();

        prop.Add("DOME_CENTERPOINT",
            new SyleVia.IFCManager.SR_GeomProperty("DOME_CENTERPOINT",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Point3D,
            new SyleVia.IFCManager.SR_Point3D(this.mCenterPoint.X, this.mCenterPoint.Y, this.mCenterPoint.Z)));

        prop.Add("DOME_NORMAL",
            new SyleVia.IFCManager.SR_GeomProperty("DOME_NORMAL",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Vector3D,
            new SyleVia.IFCManager.SR_Vector3D(this.mNormal.X, this.mNormal.Y, this.mNormal.Z)));

        prop.Add("DOME_RADIUS",
            new SyleVia.IFCManager.SR_GeomProperty("DOME_RADIUS",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Double,
            this.mRadius));

        prop.Add("DOME_HEIGHT",
            new SyleVia.IFCManager.SR_GeomProperty("DOME_HEIGHT",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Double,
            this.mHeight));

        prop.Add("DOME_DOMETYPE",
            new SyleVia.IFCManager.SR_GeomProperty("DOME_DOMETYPE",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Int,
            this.mDomeType));

        prop.Add("LAYER",
            new SyleVia.IFCManager.SR_GeomProperty("LAYER",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_String,
            this.mLayerName));

        prop.Add("COLOR",
            new SyleVia.IFCManager.SR_GeomProperty("COLOR",
            SyleVia.IFCManager.SR_PropertyType.SR_DT_Color,
            DEC_CADHelper.GetRgbByColorIndex(this.mColorIndex)));

        return new SyleVia.IFCManager.SR_Graphic("SR_DOME", prop);
    }
    
}
