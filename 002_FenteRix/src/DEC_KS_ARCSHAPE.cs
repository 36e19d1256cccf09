using FenteRix;
using SyleVia;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.MyExtensions;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

/// <summary>
/// User defined class that handles the specification rule data of a user selected catalog component. Common to all PS*Reader packages.
/// </summary>
public class DEC_KS_ARCSHAPE : IPSBaseCEntity
{
    private double mSahpeLen;
    private Point3d mMidLineFrom;
    private Point3d mMidLineTo;
    private double mInsertX;
    private double mInsertY;
    private bool mIsMirrored = false;
    private double mRadius;
    private double mStartAngle;
    private double mEndAngle;
    private double mTurnAngle;

    private KS_CompMatrix mCompMat;
    private KS_ShapeCoordinates mShapeCoords;
    private KS_CatalogProps mCatalogProps;

    /// <summary>
    /// A string property to let the developer store any kind of information about this class.
    /// this is used in some debugging utilities
    /// </summary>
    public string DebugClassData
    {
        get { return ""; }
    }
    public string PSTYPE
    {
        get
        {
            return "KS_ARCSHAPE";
        }
    }
    public bool IsMirrored
    {
        get { return mIsMirrored; }
    }

    public CompPropsCollection Properties
    {
        get
        {
            if (mCatalogProps != null)
                return mCatalogProps.ToCompPropsCollection();
            return null;
        }
    }

    public KS_CompMatrix CompMatrix { get { return mCompMat; } }

    /// <summary>
    /// Extracts the variables from the data string sent from the PS*Reader file.
    /// PS*Reader communicates the parameter data for the components in this format.
    /// Some times a particular component may not have the required data in which case they do not send anything.
    /// The developer or the user needs to deal with that
    /// </summary>
    /// <param name="data"></param>
    private void ExtractVariables(string data)
    {
        string patternShapelen = @"Shapelen\s*=\s*([-+]?\d*\.\d+|\d+)";
        Match shapelenMatch = Regex.Match(data, patternShapelen);

        string patternMidlineFrom = @"MidLine from\s*=\s*([\s\S]+?)\s+to";
        Match midlineFromMatch = Regex.Match(data, patternMidlineFrom);

        // The pattern needs "to" and "InsertX" to appear in that order in the data, and it takes
        // the first "to =" anywhere in the text.
        string patternMidlineTo = @"to\s*=\s*([\s\S]+?)\s+InsertX";
        Match midlineToMatch = Regex.Match(data, patternMidlineTo);

        // Extract numbers using regular expressions
        string patternInsertX = @"InsertX\s*=\s*([-+]?(?:\d*\.\d+|\d+))";
        Match insertXMatch = Regex.Match(data, patternInsertX);

        string patternInsertY = @"InsertY\s*=\s*([-+]?(?:\d*\.\d+|\d+))";
        Match insertYMatch = Regex.Match(data, patternInsertY);

        // A missing key leaves its match group empty, so double.Parse throws here and Initialize
        // reports failure by returning 0.
        mSahpeLen = double.Parse(shapelenMatch.Groups[1].Value, CultureInfo.InvariantCulture);
        mMidLineFrom = PSReaderHelper.ExtractPoint3d(midlineFromMatch.Groups[1].Value);
        mMidLineTo = PSReaderHelper.ExtractPoint3d(midlineToMatch.Groups[1].Value);
        mInsertX = double.Parse(insertXMatch.Groups[1].Value, CultureInfo.InvariantCulture);
        mInsertY = double.Parse(insertYMatch.Groups[1].Value, CultureInfo.InvariantCulture);
    }
    /// <summary>
    /// The implementation of the interface method for initializing the data using PS*Reader package
    /// </summary>
    /// <param name="data"></param>
    /// <param name="entity"></param>
    /// <returns></returns>
    public int Initialize(string data, Entity entity)
    {
        try
        {
            mCompMat = new KS_CompMatrix(data);
            mShapeCoords = new KS_ShapeCoordinates(data, PSTYPE);
            mCatalogProps = new KS_CatalogProps(data);
            ExtractVariables(data);
            // The regions must be shifted by the insert offsets only after ExtractVariables has
            // set mInsertX and mInsertY.
            mShapeCoords.OffsetPolygon(mInsertX, mInsertY);
            mIsMirrored = PSReaderHelper.ContainsMirroredLine(data);


            // The DXF-style items are read by fixed position, 50 to 53, as radius and angles, so
            // any change in the entity's DwgOut layout changes these values.
            IList<DwgDataItem> dataitems = entity.DwgOut();
            mRadius = (double)dataitems[50].Value;
            mStartAngle = (double)dataitems[51].Value;
            mEndAngle = (double)dataitems[52].Value;
            mTurnAngle = (double)dataitems[53].Value;
        }
        catch (Exception)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Create the needed 3D shape on the CAD canvas for the basic components.
    /// This function shuld mostly leverage the PSReader package.
    /// </summary>
    /// <returns></returns>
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
                BlockTableRecord btrecord = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;


                Point3d center = mCompMat.Origin;
                Point3d start = mMidLineFrom;
                Point3d end = mMidLineTo;
                Vector3d axisRot = end - start;                                         //axis for rotation
                axisRot = axisRot.GetNormal();

                // Short shapes, with Shapelen 6 or less, get only 3 arc samples instead of 10 so
                // that the spline stays simple.
                int numsamples = 10;
                if (mSahpeLen <= 6.0)
                    numsamples = 3;

                Curve path = new Spline(PVGeometry.Generate3DCirclePoints(center, start, end, numsamples), 6, 0.01);
                
                var arr =mShapeCoords.GetRegions();

                foreach (Region region in arr)
                {
                    // The profile is turned a quarter turn about the midline axis before the
                    // component rotation, so it stands across the sweep path; changing this order
                    // changes the orientation.
                    region.TransformBy(Matrix3d.Rotation(System.Math.PI / 2, axisRot, Point3d.Origin));
                    region.TransformBy(mCompMat.RotationMat(mMidLineFrom));
                    Solid3d ext = new Solid3d();
                    ext.ExtrudeAlongPath(region, path, 0.0);
                    ext.ColorIndex = actual.ColorIndex;
                    ext.Layer = DEC_CADHelper.CreatePVLayer(actual.Layer, db, "SR_");
                    btrecord.AppendEntity(ext);
                    tr.AddNewlyCreatedDBObject(ext, true);
                    ids.Add(ext.ObjectId);
                }
                path.Dispose();

                tr.Commit();

            }
        }
        catch (Exception ex)
        {
            // The transaction was never committed, so the solids added before the failure are
            // discarded and none of their ids is returned.
            ids = new ObjectIdCollection();
            Logger.GLogger.LogError("DEC_KS_ARCSHAPE.DrawMe function failed with Error: {0}", new object[] { ex.ToString() });
        }

        return ids;
    }
}
