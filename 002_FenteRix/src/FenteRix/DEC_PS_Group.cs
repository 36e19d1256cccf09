/*
 * Wraps one AutoCAD entity of a supported shape class in a shape-specific object and redraws it as
 * a named group. Initialize must run first. It picks the wrapper from the entity's runtime class
 * name, passes it the component data and builds the group name. ACADDraw then asks the wrapper to
 * draw and creates the group in the database's group dictionary. It inserts a "PVDummy" block at
 * the wrapper's origin carrying its properties, and appends the block and the drawn objects. Both
 * methods report failure by returning false rather than throwing.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;



namespace FenteRix
{
    public class DEC_PS_Group
    {
        private Entity mActualEntity;
        private IPSBaseCEntity mPSObject;
        private string m_Name;
        private TypedValue[] mXData;
        Dictionary<string, Object> mP3DMappedProps;
        Dictionary<string, Object> mP3DLineProps;
        Dictionary<string, Object> mAPProps;
        public DEC_PS_Group() { mP3DMappedProps = null; }



        /// <summary>
        /// Returns null for any class name not listed, which Initialize treats as an unsupported
        /// entity.
        /// </summary>
        static private IPSBaseCEntity CreatePSObject(string shapeName)
        {
            IPSBaseCEntity ret = null;
            switch (shapeName)
            {
                case "KS_SHAPE":
                    {
                        ret = new DEC_KS_SHAPE();
                        break;
                    }
                case "KS_ARCSHAPE":
                    ret = new DEC_KS_ARCSHAPE();
                    break;
                case "KS_PLATE":
                    ret = new DEC_KS_PLATE();
                    break;
                case "KS_BOLT":
                    ret = new DEC_KS_BOLT();
                    break;
                case "KS_BENDSHAPE":
                    ret = new DEC_KS_BENDSHAPE();
                    break;
                default:
                    break;
            }
            return ret;
        }

        public bool Initialize(Entity entity, ShapeData shapeData, string newGrpCode)
        {
            bool ret = false;
            try
            {
                mActualEntity = entity;
                // Uppercased so it matches the upper-case case labels, e.g. "ks_plate" still
                // selects DEC_KS_PLATE.
                string cname = entity.GetRXClass().Name.ToUpper();
                mPSObject = CreatePSObject(cname);
                if (mPSObject != null)
                {
                    mPSObject.Initialize(shapeData.CompData, entity);
                    // Example: group code "A1" and handle 2F give "SR_A1_2F"; the handle makes the
                    // name differ per entity.
                    m_Name = "SR_" + newGrpCode + "_" + entity.Handle.ToString();
                    ret = true;
                }
            }

            catch
            {
                // Any exception, such as one from a null shapeData or from the wrapper's own
                // Initialize, ends as false.
                ret = false;

            }

            return ret;
        }

        public bool ACADDraw(Database db, Transaction tr)
        {
            bool ret = false;
            try
            {
                Logger.GLogger.LogInformation("Object loaded");
                ObjectIdCollection objids = mPSObject.DrawMe(db, mActualEntity);
                Logger.GLogger.LogInformation("Object Drawn");
                if (objids != null && (objids.Count > 0))
                {
                    DBDictionary GroupDict = tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite) as DBDictionary;
                    BlockTable lclBT = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord lclBTR = tr.GetObject(lclBT[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                    Group group = new Group(m_Name, true);
                    GroupDict.SetAt(m_Name, group);
                    tr.AddNewlyCreatedDBObject(group, true);
                    ObjectId oId = CADGroupHelper.InsertBlock(db, lclBTR, mPSObject.CompMatrix.Origin, "PVDummy", mPSObject.Properties);
                    // The drawn objects are appended only after the block insert succeeds, so true
                    // means the group holds the block and the drawn objects.
                    if (oId != ObjectId.Null)
                    {
                        group.Append(oId);
                        group.Append(objids);
                        Logger.GLogger.LogInformation("Group created {0}", m_Name);
                        ret = true;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from drawing or database access are swallowed here and are not
                // logged.
                ret = false;
            }

            return ret;
        }




    }
}
