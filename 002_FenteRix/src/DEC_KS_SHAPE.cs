using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// A straight steel section: the listed profile polygons extruded by the shape length along the
/// member axis, starting at the midline's first point.
/// </summary>
public class DEC_KS_SHAPE : IPSBaseCEntity
{
    private double mShapeLen;
    private Point3d mMidLineFrom;
    private bool mIsMirrored = false;

    private KS_CompMatrix mCompMat;
    private KS_ShapeCoordinates mShapeCoords;
    private KS_CatalogProps mCatalogProps;

    public string DebugClassData
    {
        get { return ""; }
    }

    public string PSTYPE
    {
        get { return "KS_SHAPE"; }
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
    /// Reads the shape length and the midline start, e.g. "Shapelen     = 3672.0000" and
    /// "MidLine from =  164.0000, 4000.0000, 5798.5000".
    /// </summary>
    private void ExtractVariables(string data)
    {
        Match shapelenMatch = Regex.Match(data, @"Shapelen\s*=\s*([-+]?\d*\.?\d+)");
        Match midlineFromMatch = Regex.Match(data, @"MidLine from\s*=\s*([-+\d\.]+)\s*,\s*([-+\d\.]+)\s*,\s*([-+\d\.]+)");

        mShapeLen = double.Parse(shapelenMatch.Groups[1].Value, CultureInfo.InvariantCulture);
        mMidLineFrom = new Point3d(
            double.Parse(midlineFromMatch.Groups[1].Value, CultureInfo.InvariantCulture),
            double.Parse(midlineFromMatch.Groups[2].Value, CultureInfo.InvariantCulture),
            double.Parse(midlineFromMatch.Groups[3].Value, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Returns 1 on success and 0 if any part of the listing cannot be read.
    /// </summary>
    public int Initialize(string data, Entity entity)
    {
        try
        {
            mCompMat = new KS_CompMatrix(data);
            mShapeCoords = new KS_ShapeCoordinates(data, PSTYPE);
            mCatalogProps = new KS_CatalogProps(data);
            ExtractVariables(data);
            mIsMirrored = PSReaderHelper.ContainsMirroredLine(data);
        }
        catch (Exception)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// The profile, centred on the section's gravity point, is extruded along the part's Z axis
    /// (X cross Y) and placed on the midline, which runs through that gravity point.
    /// </summary>
    public ObjectIdCollection DrawMe(Database db, Entity actual)
    {
        if (mShapeCoords == null)
            return null;

        ObjectIdCollection ids = new ObjectIdCollection();
        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                foreach (Solid3d solid in mShapeCoords.GetSolids(mShapeLen))
                {
                    solid.TransformBy(mCompMat.RotationMat(mMidLineFrom));
                    solid.ColorIndex = actual.ColorIndex;
                    solid.Layer = DEC_CADHelper.CreatePVLayer(actual.Layer, db, "SR_");
                    btr.AppendEntity(solid);
                    tr.AddNewlyCreatedDBObject(solid, true);
                    ids.Add(solid.ObjectId);
                }

                tr.Commit();
            }
        }
        catch (Exception ex)
        {
            FenteRix.Logger.GLogger.LogError("DEC_KS_SHAPE.DrawMe function failed with Error: {0}", ex.ToString());
        }
        return ids;
    }
}
