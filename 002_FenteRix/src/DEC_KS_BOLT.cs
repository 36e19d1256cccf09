using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// A steel bolt drawn as its shank: a cylinder of the designation's diameter ("M20" gives 20) and
/// the listed bolt length, from the bolt origin along the part's Z axis (X cross Y).
/// </summary>
public class DEC_KS_BOLT : IPSBaseCEntity
{
    private double mBoltLen;
    private double mDiameter;
    private bool mIsMirrored = false;

    private KS_CompMatrix mCompMat;
    private KS_CatalogProps mCatalogProps;

    public string DebugClassData
    {
        get { return ""; }
    }

    public string PSTYPE
    {
        get { return "KS_BOLT"; }
    }

    public bool IsMirrored
    {
        get { return mIsMirrored; }
    }

    public KS_CompMatrix CompMatrix { get { return mCompMat; } }

    public CompPropsCollection Properties
    {
        get
        {
            if (mCatalogProps != null)
                return mCatalogProps.ToCompPropsCollection();
            return null;
        }
    }

    /// <summary>
    /// Reads "Boltlen=60.000000" and the diameter from "Bezeichnung =M20 x 60 8.8/S". Returns 1 on
    /// success and 0 if either is missing.
    /// </summary>
    public int Initialize(string data, Entity entity)
    {
        try
        {
            mCompMat = new KS_CompMatrix(data);
            mCatalogProps = new KS_CatalogProps(data);
            mIsMirrored = PSReaderHelper.ContainsMirroredLine(data);

            Match lenMatch = Regex.Match(data, @"Boltlen\s*=\s*([-+]?\d*\.?\d+)");
            Match diaMatch = Regex.Match(data, @"Bezeichnung\s*=\s*M(\d*\.?\d+)");
            mBoltLen = double.Parse(lenMatch.Groups[1].Value, CultureInfo.InvariantCulture);
            mDiameter = double.Parse(diaMatch.Groups[1].Value, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return 0;
        }
        return 1;
    }

    public ObjectIdCollection DrawMe(Database db, Entity actual)
    {
        if (mDiameter <= 0)
            return null;

        ObjectIdCollection ids = new ObjectIdCollection();
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                double radius = mDiameter / 2;
                Solid3d shank = new Solid3d();
                // CreateFrustum is centred on the origin, so it is lifted by half its length to
                // start at the bolt origin.
                shank.CreateFrustum(mBoltLen, radius, radius, radius);
                shank.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, mBoltLen / 2)));
                shank.TransformBy(mCompMat.RotationMat());
                shank.ColorIndex = actual.ColorIndex;
                shank.Layer = DEC_CADHelper.CreatePVLayer(actual.Layer, db, "SR_");
                btr.AppendEntity(shank);
                tr.AddNewlyCreatedDBObject(shank, true);
                ids.Add(shank.ObjectId);

                tr.Commit();
            }
        }
        catch (Exception ex)
        {
            FenteRix.Logger.GLogger.LogError("DEC_KS_BOLT.DrawMe function failed with Error: {0}", ex.ToString());
        }
        return ids;
    }
}
