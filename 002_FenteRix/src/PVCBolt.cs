/*
 * Reads a bolt entity's geometry from its DXF group codes, redraws it in model space as a stem
 * line plus a head circle, and exports the same values as an SR_Graphic. Initialize must run
 * first, since it fills the private fields that DrawMe, GetSRGraphics and DebugClassData read; a
 * field whose group code is absent keeps its default.
 */
using FenteRix;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using SolvaRia.SharedCode;
using System;
using System.Collections.Generic;
using SyleVia.IFCManager;


public class PVCBolt : IAPBaseCEntity
{
    private Point3d mInsPt;
    private Vector3d mDirVec;
    private double mStemLength;
    private short mDrawStyle;
    private double mRadius;
    private int mColorIndex;
    private string mLayerName;

    public PVCBolt()
    {

    }

    public string DebugClassData
    {
        get
        {
            return PVUtility.PointToStr("Insertion Point", mInsPt)
                + Environment.NewLine + PVUtility.VectorToStr("Direction Vector", mDirVec) + Environment.NewLine +
                PVUtility.VartoStr("Stem Length", mStemLength) + Environment.NewLine +
                PVUtility.VartoStr("Radius", mRadius) + Environment.NewLine +
                PVUtility.VartoStr("DrawStyle", mDrawStyle) + Environment.NewLine;
        }
    }

    public string APType
    {
        get
        {
            return "AT_BOLT";
        }
    }

    public int ColorIndex => mColorIndex;
    public string LayerName => mLayerName;

    /// <summary>
    /// Fills the fields by group code and returns PV_SUCCESS, or PV_FAIL when a cast in the loop
    /// throws; fields read before the failing entry keep their new values.
    /// </summary>
    public int Initialize(Entity ent)
    {
        ObjectId entId = ent.ObjectId;

        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);
      
        TypedValue[] dxf1 = dxfInternalReader.ReadbyObjID(entId);
        try
        {
            foreach (TypedValue dxf in dxf1)
            {
                switch (dxf.TypeCode)
                {
                    case (int)DxfCode.XCoordinate:
                        this.mInsPt = (Point3d)dxf.Value;
                        break;
                    // Group 11 holds a point, taken as a vector from the origin to give the bolt's
                    // direction.
                    case 11:

                        var val = (Point3d)dxf.Value;

                        this.mDirVec = val.GetAsVector();
                        break;
                    case 140:
                        this.mStemLength = (double)dxf.Value;
                        break;
                    case 141:
                        this.mRadius = (double)dxf.Value;
                        break;
                    // The unboxing cast to short needs the stored value to be exactly a short; an
                    // Int32 there throws and the method returns PV_FAIL.
                    case 170:
                        this.mDrawStyle = (short)dxf.Value;
                        break;
                    case (int)DxfCode.LayerName:
                        this.mLayerName = (string)dxf.Value;
                        break;
                }
            }

            return DEC_AP_CONST.PV_SUCCESS;

        }
        catch (System.Exception)
        {
            return DEC_AP_CONST.PV_FAIL;
        }
    }


    /// <summary>
    /// Adds the stem line and head circle to model space in its own transaction and returns their
    /// ids once committed.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db)
    {
        ObjectIdCollection objCollection = new ObjectIdCollection();

        using (Transaction transaction = db.TransactionManager.StartTransaction())
        {
            BlockTable table = transaction.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
            BlockTableRecord entities = transaction.GetObject(table[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

            // Create the line
            Vector3d zAxis = Vector3d.ZAxis;
            // The stem runs perpendicular to the direction in the XY plane: a direction of (0,1,0)
            // gives Z×Y = (-1,0,0), which the x flip below turns into (1,0,0).
            Vector3d baseVec = zAxis.CrossProduct(mDirVec);
            // The cross product is exactly zero when the direction lies along Z or has zero
            // length, so a vector perpendicular to Z is used instead.
            if (baseVec.X == 0 && baseVec.Y == 0 && baseVec.Z == 0)
            {
                baseVec = zAxis.GetPerpendicularVector();
            }

            // Invert x axis
            baseVec = new Vector3d(-baseVec.X, baseVec.Y, baseVec.Z);

            // Displace it so that the end point is fixed to mInsPt
            Point3d stemPoint = mInsPt + (baseVec.GetNormal() * this.mStemLength);
            Line line = new Line(this.mInsPt, stemPoint);
            entities.AppendEntity(line);
            transaction.AddNewlyCreatedDBObject(line, true);

            // The head lies flat in the XY plane unless the direction has a Z component beyond
            // tolerance; then the circle faces the direction.
            Vector3d cirNormal = zAxis;
            if (!zAxis.IsPerpendicularTo(mDirVec))
            {
                cirNormal = mDirVec;
            }

            // The centre sits one radius past the stem end: insertion (0,0,0), stem length 10,
            // radius 2 and a flipped stem vector of (1,0,0) give stem end (10,0,0) and centre
            // (12,0,0).
            Circle circle = new Circle(stemPoint + this.mRadius * baseVec.GetNormal(), cirNormal, this.mRadius);
            entities.AppendEntity(circle);
            transaction.AddNewlyCreatedDBObject(circle, true);


            line.ColorIndex = mColorIndex;
            line.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

            circle.ColorIndex = mColorIndex;
            circle.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");


            objCollection.Add(line.ObjectId);
            objCollection.Add(circle.ObjectId);

            transaction.Commit();
        }
        return objCollection;
    }
    #region IFC
    /// <summary>
    /// Exports the fields as typed properties under fixed keys, with the colour index turned into
    /// RGB; the draw style is not included.
    /// </summary>
    public SR_Graphic GetSRGraphics()
    {
        Dictionary<string, SR_GeomProperty> propDict = new Dictionary<string, SR_GeomProperty>();

        propDict.Add("BOLT_INSPOT", new SR_GeomProperty("BOLT_INSPOT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mInsPt.X, mInsPt.Y, mInsPt.Z)));
        propDict.Add("BOLT_DIRVEC", new SR_GeomProperty("BOLT_DIRVEC", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mDirVec.X, mDirVec.Y, mDirVec.Z)));
        propDict.Add("BOLT_STEMLENGTH", new SR_GeomProperty("BOLT_STEMLENGTH", SR_PropertyType.SR_DT_Double, mStemLength));
        propDict.Add("BOLT_RADIUS", new SR_GeomProperty("BOLT_RADIUS", SR_PropertyType.SR_DT_Double, mRadius));
        propDict.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));
        propDict.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));
        return new SR_Graphic("SR_BOLT", propDict);
    }
    #endregion
}
