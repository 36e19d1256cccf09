/*
 * Rebuilds a revolved solid from an entity's stored data. Initialize reads a list of profile
 * curves, an axis given by two points, and a sweep value. DrawMe joins the curves into a closed 3D
 * polyline, turns it into a region and revolves it about that axis into a solid in model space.
 * DebugClassData and GetSRGraphics return empty values.
 */
using System;
using System.Collections.Generic;
using SyleVia.IFCManager;
using static FenteRix.Logger;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

public class DEC_AP_Revolve : IAPBaseCEntity
{
    /// <summary>
    /// Curve objects returned by the helper, in the order their code-281 entries appear. The list
    /// is recreated on each Initialize.
    /// </summary>
    IList<object> mCurveCol;
    Point3d mEndPt;
    Point3d mStartPt;
    double mSweep;
    int mColorIndex;
    string mLayerName;

    public DEC_AP_Revolve()
    {
    }

    public string DebugClassData
    {
        get 
        {
            return "";
        }
    }

    public string APType
    {
        get
        {
            return "AT_REVOLVED";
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

    public int Initialize(Entity ent)
    {
        mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

        try
        {
            // One index-based pass is used so the curve reader can consume several following
            // entries at once.
            TypedValue[] readList = dxfInternalReader.ReadbyObjID(ent.ObjectId);
            mCurveCol = new List<object>();
            for (int i = 0; i < readList.Length; i++)
            {
                switch (readList[i].TypeCode)
                {
                    case 170:
                        {
                            // The value is only cast and discarded. A non-short value makes the
                            // cast throw, so Initialize returns PV_FAIL.
                            _ = (short)readList[i].Value;
                            break;
                        }
                    case 281:
                        {
                            // The helper gets the whole list and the current index and reports how
                            // many following entries belong to this curve. A null result adds
                            // nothing.
                            Object retObj = DEC_CADHelper.ReadCurveObjects(
                                (short)readList[i].Value, readList, i, out int skipCount);
                            if (retObj != null)
                            {
                                mCurveCol.Add(retObj);
                            }

                            // Skipping those entries keeps curve data from being read again by
                            // this switch; otherwise a point inside a curve could overwrite
                            // mStartPt or mEndPt. The loop's own i++ then moves to the next unread
                            // entry.
                            i += skipCount;

                            break;
                        }
                    case 11:
                        {
                            mStartPt = (Point3d)readList[i].Value;
                            break;
                        }
                    case 12:
                        {
                            mEndPt = (Point3d)readList[i].Value;
                            break;
                        }
                    case 141:
                        {
                            mSweep = (double)readList[i].Value;
                            break;
                        }
                    case 8:
                        {
                            mLayerName = (string)readList[i].Value;
                            break;
                        }
                    default:
                        break;
                }
            }
        }
        catch (Exception ex)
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

            Polyline3d prof = DEC_CADHelper.GetPoly3DFromCurveList(mCurveCol);

            // Forced closed so the profile bounds an area from which a region can be made.
            prof.Closed = true;

            DBObjectCollection regCol = new DBObjectCollection();

            regCol.Add(prof);

            try
            {
                using (Solid3d oSolid = new Solid3d())
                {
                    Region region0 = Region.CreateFromCurves(regCol)[0] as
                        Region;

                    RevolveOptionsBuilder revBuilder = new RevolveOptionsBuilder();

                    revBuilder.CloseToAxis = false;
                    revBuilder.DraftAngle = 0;
                    revBuilder.TwistAngle = 0;

                    // The axis runs from mStartPt toward mEndPt and the profile sweeps mSweep from
                    // a start angle of 0. Zero draft and twist keep the cross-section unchanged
                    // along the sweep.
                    oSolid.CreateRevolvedSolid(region0, mStartPt, mEndPt - mStartPt, mSweep,
                        0, revBuilder.ToRevolveOptions());
                    // The region is not in the database and is no longer needed.
                    region0.Dispose();

                    oSolid.ColorIndex = mColorIndex;

                    oSolid.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

                    btr.AppendEntity(oSolid);

                    tr.AddNewlyCreatedDBObject(oSolid, true);

                    objIds.Add(oSolid.ObjectId);
                }
            }
            catch (Exception e)
            {
                // Failures in region or solid creation are only logged. The transaction is still
                // committed, and objIds holds only what was added before the failure.
                GLogger.LogError("PVCRevolve function failed with Error: {0}", e.ToString());
            }
            // The profile is not in the database and is no longer needed.
            prof.Dispose();

            tr.Commit();
        }

        return objIds;
    }

    public SR_Graphic GetSRGraphics()
    {
        return new SR_Graphic();
    }
}
