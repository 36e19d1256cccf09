/*
 * Builds a 3D solid for a plate from a text record and adds it to the drawing's model space.
 * Initialize must run first: it parses the record into a placement matrix, shape coordinates,
 * catalog properties, a mirror flag and a height. DrawMe then reads this state to build the solid,
 * position it and copy the source entity's colour. If Initialize is skipped, DrawMe throws on the
 * null shape data, logs the error and returns an empty collection.
 */
using FenteRix;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Globalization;


public class DEC_KS_PLATE : IPSBaseCEntity
{
    private double mHeight;
    private KS_CompMatrix mCompMat;
    private KS_ShapeCoordinates mShapeCoords;
    private KS_CatalogProps mCatalogProps;
    private bool mIsMirrored;

    public bool IsMirrored
    {
        get
        {
            return mIsMirrored;
        }
    }

    public KS_CompMatrix CompMatrix
    {
        get
        {
            return mCompMat;
        }
    }

    public string DebugClassData
    {
        get
        {
            return "";
        }
    }

    public string PSTYPE
    {
        get
        {
            return "KS_PLATE";
        }
    }


    public CompPropsCollection Properties
    {
        get
        {
            // Stays null until Initialize has built the catalog properties, including when
            // Initialize failed before that step.
            if (mCatalogProps != null)
            {
                return mCatalogProps.ToCompPropsCollection();
            }
            return null;
        }
    }


    public int Initialize(string data, Entity entity)
    {
        try
        {
            mCompMat = new KS_CompMatrix(data);
            mShapeCoords = new KS_ShapeCoordinates(data, PSTYPE);
            mCatalogProps = new KS_CatalogProps(data);
            mIsMirrored = PSReaderHelper.ContainsMirroredLine(data);

            // Parse PART_NAME
            String[] arr = mCatalogProps.PartName.Split('x');
            mHeight = 0;
            if (arr.Length == 3)
            {
                mHeight = Double.Parse(arr[1], CultureInfo.InvariantCulture);
            }
            return 1;
        }
        catch (Exception)
        {
            // Any parse error, including a bad height number, lands here and reports failure as 0
            // instead of throwing.
            return 0;
        }
    }

    public ObjectIdCollection DrawMe(Database db, Entity actual)
    {
        ObjectIdCollection actualCollection = new ObjectIdCollection();

        try
        {
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord btr = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                // Create solid
                Solid3d resultSolid = mShapeCoords.GetSolid(mHeight);
                if (resultSolid != null)
                {
                    // Shifting by minus half the height before the rotation applies the shift in
                    // the plate's own frame, not along world Z.
                    resultSolid.TransformBy(Matrix3d.Displacement(new Vector3d(0, 0, (-1 * mHeight) * 0.5)));
                    resultSolid.TransformBy(mCompMat.RotationMat());
                    resultSolid.ColorIndex = actual.ColorIndex;
                    resultSolid.Layer = DEC_CADHelper.CreatePVLayer(actual.Layer, db, "SR_");
                    btr.AppendEntity(resultSolid);
                    tr.AddNewlyCreatedDBObject(resultSolid, true);
                    actualCollection.Add(resultSolid.ObjectId);
                }

                // If an exception skips Commit, disposing the transaction aborts it, so nothing is
                // added to model space.
                tr.Commit();
            }
        }
        catch (Exception e)
        {
            Logger.GLogger.LogError("DEC_KS_PLATE.DrawMe function failed with Error: {0}", e.ToString());
        }
        return actualCollection;
    }
}
