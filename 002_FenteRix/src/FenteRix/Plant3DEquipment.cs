using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.ProcessPower.AcPp3dObjectsUtils;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ACPUtils;
using Autodesk.ProcessPower.PartsRepository;
using Autodesk.ProcessPower.PnP3dDataLinks;
using Autodesk.ProcessPower.PnP3dEquipment;
using Autodesk.ProcessPower.PnP3dObjects;
using System;
using System.Linq;
using System.Windows.Forms;
using FenteRix;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;



namespace FenteRix
{
    public class Plant3DEquipment
    {
        /// <summary>
        /// Convert a component group to P3D Equipment
        /// </summary>
        /// <param name="srGrp">Component group to convert</param>
        public static ObjectId EquipmentConvert(SR_CompGroup srGrp)
        {
            ObjectId oEqpID = ObjectId.Null;
            EquipmentType equipmentType = null;

            // Define Editor, database, transaction and blocktable
            var ed = Plant3DObjects.ED;
            Autodesk.AutoCAD.DatabaseServices.Database db = Plant3DObjects.DB;

            try
            {
                var project = Plant3DObjects.Project;
                Plant3DObjects.DLM.GetPnPDatabase();
                var dlm = Plant3DObjects.DLM3D;

                Point3d insPt = srGrp.InsertionPnt;
                string equipmentClass = srGrp.P3DClass;

                // Create an equipment of appropriate type
                using (var equipmentHelper = new EquipmentHelper())
                {
                    // Create new imported equipment type equipment
                    equipmentType = equipmentHelper.NewImportedProjectEquipment(equipmentClass);

                    //Create a new Equipment
                    PartSizeProperties initialPartSizeProperties;
                    Equipment eqp = equipmentHelper.CreateEquipmentEntity(equipmentType, srGrp.GetObjectIds(), insPt, out initialPartSizeProperties);

                    using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
                    {
                        using (PipingObjectAdder adder = new PipingObjectAdder(dlm, db))
                        {
                            adder.Add(initialPartSizeProperties, eqp);
                            // Append this to the model space block record
                            trans.AddNewlyCreatedDBObject(eqp, true);
                            // The id is kept so nozzles can be attached through later
                            // transactions, after this one commits.
                            oEqpID = eqp.ObjectId;
                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                ed.WriteMessage("\nError: Exception while converting equipment.\n");
                ed.WriteMessage(ex.Message);
                return ObjectId.Null;
            }

            // Now add nozzles
            // Get xDataAT_GRP<CH string array of connected ports of Equipment (AT_PORT_CH1 ....).
            // Find handle of first non Equipment component connected, get SR_CompGroup - SRGrp<HA
            // if SRGrp<HA is not null, convert to P3d Nozzle.
            string[] connStrArray = Plant3DParts.ReadxDataValList(srGrp.XData, "AT_GRP", "CH");
            // With no CH entries, no nozzles are added and only the equipment id is returned.
            for (int i = 0; i < connStrArray.Length; i++)
            {
                // Each connected port gets its own transaction. If the lookup throws, the finally
                // block disposes it uncommitted, which aborts only that port's work.
                var trans = db.TransactionManager.StartOpenCloseTransaction();
                try
                {

                    // Connected ports are stored under "AT_" names, but the group lookup expects
                    // "SR_" names, so every "AT_" in the string is swapped before the search.
                    SR_CompGroup srNozzGrp = SR_CompGroup.GetSRGrp(connStrArray[i].Replace("AT_", "SR_"), db, trans);
                    if (srNozzGrp != null)
                    {
                        EquipmentAddNozzle(srNozzGrp, oEqpID, equipmentType);
                    }
                    trans.Commit();
                }
                finally
                { 
                    trans?.Dispose();  // Dispose of the transaction
                }
            }
            return oEqpID;
        }

        /// <summary>
        /// Add Equipment Nozzle to P3D Equipment
        /// </summary>
        /// <param name="srNozzGrp">Nozzle component group</param>
        /// <param name="oEqpID">P3D Equipment id</param>
        /// <param name="eqpType">P3D Equipment type</param>
        public static ObjectId EquipmentAddNozzle(SR_CompGroup srNozzGrp, ObjectId oEqpID, EquipmentType eqpType)
        {  // Current P3D Equipment
            ObjectId oNozzleId = ObjectId.Null;
            try
            {
                // Get Nozzle Properties.
                Editor ed = Application.DocumentManager.MdiActiveDocument.Editor;
                Autodesk.AutoCAD.DatabaseServices.Database db = Application.DocumentManager.MdiActiveDocument.Database;

                // Without a type there is nothing to attach to, so ObjectId.Null is returned.
                if (eqpType == null)
                {
                    ed.WriteMessage("\nNo current equipment type loaded");
                    return oNozzleId; // ObjectId.Null
                }
                bool bNewEqp = false;
                // Imported equipment types take the matrix placement from stored points; other
                // types are placed by the L and H parameters.
                if (!eqpType.IsImportedEquipment()) { bNewEqp = true; }
                using (var eqpHelper = new EquipmentHelper())
                {
                    // Create a new P3d Nozzle type
                    int iNewNozzleIndex = eqpHelper.NewNozzleIndex(eqpType);
                    // The name is built from the index, so index 3 gives "New Nozzle 3".
                    string propName = "New Nozzle " + iNewNozzleIndex.ToString();
                    NozzleInfo newNozzleInfo = eqpHelper.NewNozzle(eqpType, iNewNozzleIndex, propName);

                    // Set the Standard, Class, and Size
                    Units iUnits = (Units)(ProjectUnits.CurrentNDUnit);
                    Units iLinearUnits = (Units)ProjectUnits.CurrentLinearUnit;

                    // Neet to Find Nozzle Class and size in P3D Nozzle Catalog
                    double ND = Plant3DParts.ReadxDataPropDouble(srNozzGrp.XData, "AT_PORT_NP1", "ND");
                    string facing = Plant3DParts.ReadxDataPropString(srNozzGrp.XData, "AT_PORT_NP1", "FAC");
                    string Class = Plant3DParts.ReadxDataPropString(srNozzGrp.XData, "AT_PORT_NP1", "PCL");
                        // Keeps only the digits of the pressure class, so "CL300" becomes "300"
                        // before the catalog search.
                        Class = new string(Class.Where(char.IsDigit).ToArray());
                    string endCondition = Plant3DParts.ReadxDataPropString(srNozzGrp.XData, "AT_PORT_NP1", "EC");

                    double Noz_Length = Plant3DParts.ReadxDataPropDouble(srNozzGrp.XData, "AT_EQP", "NOZZ_LEN");
                    Point3d Loc_Pt = Plant3DParts.ReadxDataPropPoint3D(srNozzGrp.XData, "AT_EQP", "LOCPT");
                    Point3d Dir_Pt = Plant3DParts.ReadxDataPropPoint3D(srNozzGrp.XData, "AT_EQP", "DIRPT");
                    Point3d Orient_Pt = Plant3DParts.ReadxDataPropPoint3D(srNozzGrp.XData, "AT_EQP", "ORNPT");
                    // The size is given in the project's nominal-diameter units, which must match
                    // the units of the catalog rows.
                    NominalDiameter nd = new NominalDiameter();
                    nd.EUnits = iUnits;
                    nd.Value = ND;

                    // Find in P3D Parts list
                    PnPRow[] nozzleRows = NozzleInfo.SelectFromNozzleCatalog(eqpHelper.NozzleRepository, "StraightNozzle",
                                                nd, endCondition, Class, facing);

                    // On an empty result, the new nozzle info is never added to the type, so the
                    // equipment stays unchanged.
                    if (nozzleRows.Length == 0)
                    {
                        ed.WriteMessage("\nNo nozzles found in the catalog.");
                        return oNozzleId;
                    }
                    string sizeRecordId = string.Empty;
                    // When several catalog rows match size, end condition, class and facing, the
                    // first row is used.
                    sizeRecordId = nozzleRows[0]["SizeRecordId"].ToString();
                    eqpHelper.SetNozzlePart(eqpType, newNozzleInfo, sizeRecordId);

                    if (bNewEqp) //new projs to use the new setup
                    {
                        eqpHelper.SetNozzleLocation(eqpType, newNozzleInfo, 2); //use param

                        //calculate L parameter from our custom data
                        ParameterInfo pL = newNozzleInfo.Parameters["L"];
                        if (pL != null)
                            pL.Value = Noz_Length.ToString();

                        ParameterInfo pH = newNozzleInfo.Parameters["H"];
                        if (pH != null)
                        {
                            // The default H is 6 in inch projects and 150 otherwise, about the
                            // same length either way (6 in is about 152 mm).
                            if (iLinearUnits == Units.Inch)
                                pH.Value = "6";
                            else
                                pH.Value = "150";
                        }

                    }
                    else
                    {
                        // old porj style
                        // Setting Nozzle Location
                        // orientation matrix = eqpt matrix * local orientation of nozzle matrix                
                        // Eqpt Entity     
                        Matrix3d eqXForm = Matrix3d.Identity;
                        // If the equipment cannot be opened, eqXForm stays the identity, so Loc_Pt
                        // and Dir_Pt are then used as world coordinates.
                        try
                        {
                            using (Transaction trans = db.TransactionManager.StartOpenCloseTransaction())
                            {
                                Equipment eqpEnt = trans.GetObject(oEqpID, OpenMode.ForRead) as Equipment;
                                if (eqpEnt != null)
                                    eqXForm = eqpEnt.Ecs;
                                trans.Commit();
                            }
                        }
                        catch
                        {
                        }
                        eqpHelper.SetNozzleLocation(eqpType, newNozzleInfo, Loc_Pt, Dir_Pt, 0, eqXForm);
                    }
                    // The nozzle is added to the type first, so the equipment entity is rebuilt
                    // with it when it is updated.
                    eqpType.Nozzles.Add(newNozzleInfo);
                    eqpHelper.UpdateEquipmentEntity(oEqpID, eqpType, null, 1);
                    // The nozzle is part of the equipment entity, so its id is the equipment's.
                    oNozzleId = oEqpID;
                }
            }
            catch (Exception ex)
            {
                Plant3DObjects.ED.WriteMessage("\nError: Exception while adding nozzle.\n" + ex.Message);
            }
            return oNozzleId;
        }
    }
}
