/*
 * Reads a sphere's center, radius, normal and layer from an entity's DXF group codes and then
 * either draws it as a 3D solid in model space or exports those values as a property set.
 * Initialize must run before DrawMe or GetSRGraphics, because both only read the fields it fills.
 */
using FenteRix;
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;

using static FenteRix.Logger;
using SyleVia.IFCManager;

namespace SolidReviveCADPlugin
{
    /// <summary>
    /// Implements the same entity interface as the torus class, with state held only in the private
    /// fields filled by Initialize.
    /// </summary>
    class DEC_AP_Sphere : IAPBaseCEntity
    {
        private Point3d mCenterPoint = new Point3d(0, 0, 0);
        private Vector3d mNormal = new Vector3d(0, 0, 0);
        private double mRadius = 0.0;

        private int mColorIndex = 0;
        private String mLayerName = "";

        public string DebugClassData
        {
            get
            {
                    return PVUtility.PointToStr("Center Point: ", mCenterPoint) + System.Environment.NewLine
                            + PVUtility.VectorToStr("Normal: ", mNormal) + System.Environment.NewLine
                            + PVUtility.VartoStr("Radius: ", mRadius);
            }
        }

        public string APType
        {
            get
            {
                return "AT_SPHERE";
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
        /// Returns PV_SUCCESS after reading the group codes, or PV_FAIL if reading or casting
        /// throws; the color index is taken from the entity before parsing starts.
        /// </summary>
        public Int32 Initialize(Entity ent)
        {
            ObjectId entID = ent.ObjectId;
            mColorIndex = DEC_CADHelper.GetEntityColorIndex(ent);

            try
            {
                // Called inside the try, so a failed read returns PV_FAIL rather than throwing to
                // the caller.
                TypedValue[] ltv = dxfInternalReader.ReadbyObjID(entID);

                // Unknown codes are ignored, missing codes leave the defaults, and a repeated code
                // keeps its last value.
                foreach (TypedValue tv in ltv)
                {
                    switch (tv.TypeCode)
                    {
                        case 10:
                            {
                                mCenterPoint = (Point3d)tv.Value;
                                break;
                            }

                        case 140:
                            {
                                mRadius = (Double)tv.Value;
                                break;
                            }
                        case 11:    //Normal
                            {
                                // The normal arrives as a point and is turned into a vector with
                                // the same coordinates.
                                Point3d Pt = (Point3d)tv.Value;
                                mNormal = Pt.GetAsVector();
                                break;
                            }
                        case 8:    //Layer Name
                            {
                                mLayerName = (String)tv.Value;
                                break;
                            }
                    }
                }

            }
            catch (System.Exception)
            {
                // The exception is discarded without being logged, and fields set before it keep
                // their values.
                return DEC_AP_CONST.PV_FAIL;
            }

            return DEC_AP_CONST.PV_SUCCESS;
        }

        /// <summary>
        /// Returns a collection with the new solid's id; with no catch here, an exception leaves
        /// the using block before Commit, so the transaction is rolled back on dispose and the
        /// exception reaches the caller.
        /// </summary>
        public ObjectIdCollection DrawMe(Database db)
        {
            ObjectIdCollection entIDCol = new ObjectIdCollection();

            using (var objTr = db.TransactionManager.StartTransaction())
            {
                var btRecord = objTr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                var brecMod = objTr.GetObject(btRecord[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;

                Solid3d sol3d = new Solid3d();
                // CreateSphere builds the sphere around the world origin, so the displacement
                // below places it; for center (5, 2, 0) it moves 5 along X and 2 along Y.
                sol3d.CreateSphere(this.mRadius);

                // Move the sphere to the right position...
                sol3d.TransformBy(Matrix3d.Displacement(this.mCenterPoint.GetAsVector()));

                sol3d.ColorIndex = mColorIndex;
                // The layer assigned is the name the helper returns, not mLayerName directly.
                sol3d.Layer = DEC_CADHelper.CreatePVLayer(mLayerName, db, "SR_");

                brecMod.AppendEntity(sol3d);
                objTr.AddNewlyCreatedDBObject(sol3d, true);

                entIDCol.Add(sol3d.ObjectId);

                objTr.Commit();
            }
            return entIDCol;
        }

        /// <summary>
        /// Exports the stored fields under fixed keys, with the color index converted to RGB;
        /// Dictionary.Add throws on a duplicate key, so each key must stay unique.
        /// </summary>
        public SR_Graphic GetSRGraphics()
        {
            var tempdict = new Dictionary<string, SR_GeomProperty>();
            tempdict.Add("SPHERE_CENTERPOINT", new SR_GeomProperty("SPHERE_CENTERPOINT", SR_PropertyType.SR_DT_Point3D, new SR_Point3D(mCenterPoint.X, mCenterPoint.Y, mCenterPoint.Z)));
            tempdict.Add("SPHERE_NORMAL", new SR_GeomProperty("SPHERE_NORMAL", SR_PropertyType.SR_DT_Vector3D, new SR_Vector3D(mNormal.X, mNormal.Y, mNormal.Z)));
            tempdict.Add("SPHERE_RADIUS", new SR_GeomProperty("SPHERE_RADIUS", SR_PropertyType.SR_DT_Double, mRadius));
            tempdict.Add("LAYER", new SR_GeomProperty("LAYER", SR_PropertyType.SR_DT_String, mLayerName));
            tempdict.Add("COLOR", new SR_GeomProperty("COLOR", SR_PropertyType.SR_DT_Color, DEC_CADHelper.GetRgbByColorIndex(mColorIndex)));

            return new SR_Graphic("SR_SPHERE", tempdict);
        }
    }
}
