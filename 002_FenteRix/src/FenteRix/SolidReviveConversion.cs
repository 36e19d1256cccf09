/*
 * Defines AutoCAD commands that rebuild group-based AP objects and KS_ class entities in a drawing
 * as new drawing objects, export group components to an IFC file, and estimate conversion cost.
 * Paid runs first compute a cost with CostCalculator and compare it with the units SR_UsageReader
 * reports. They then convert inside one transaction and record usage before committing, aborting
 * when a usage web call throws HttpRequestException. AP conversion walks the group dictionary
 * through DEC_AP_Group. PS conversion prints KS_ entities to the command window, reads them back
 * from the CAD log file and redraws them through DEC_PS_Group. Source objects are removed only
 * after their enumeration ends, and only those whose conversion succeeded.
 */
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices; // To access Application and DocumentManager
using Autodesk.AutoCAD.DatabaseServices; // For Database and DBDictionary
using Autodesk.AutoCAD.EditorInput;      // For Editor and PromptKeywordOptions


using System;
using System.IO;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using SyleVia.IFCManager;
using SolvaRia.SharedCode;


namespace FenteRix
{
    /// <summary>
    /// Holds only static command handlers and helpers; state passes through parameters, the active
    /// document or the AutoCAD database, with no fields shared between calls.
    /// </summary>
    public class SolidReviveConversion
    {
        [CommandMethod("SR_APtoIFC")]
        static public void SR_APtoIFC()
        {
            // The DeleteOld user setting is read here and passed on as removeOld.
            bool bDeleteOldEntities = CADSettingsManager.Settings.DeleteOld;
            ConvertDocumenttoIFC(Application.DocumentManager.MdiActiveDocument, bDeleteOldEntities);
        }

        /// <summary>
        /// Walks every group dictionary entry and builds a DEC_AP_Group for each group that
        /// isAutoPlantGrp accepts and isNoAPGraphicEntity rejects. It keeps the SR_Component that
        /// group yields when that component is non-null and HasGraphics. A group failing a check,
        /// or giving a null group or component, is skipped with only its per-entry log line.
        /// </summary>
        public static void ConvertDocumenttoIFC(Document doc, bool removeOld = false)
        {
            Database db = doc.Database;
            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary groupDict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead, false, true);

                int cnt = 0;
                List<SR_Component> lstComps = new List<SR_Component>();
                foreach (DBDictionaryEntry dbEntry in groupDict)
                {
                    cnt++;
                    // The count runs before any filtering, so every key in the dictionary is
                    // logged and numbered, e.g. the third entry is logged as 3. followed by its
                    // key.
                    Logger.GLogger.LogInformation("\n{0}. {1}", cnt, dbEntry.Key);
                    Group gp = tr.GetObject(groupDict[dbEntry.Key], OpenMode.ForRead) as Group;
                    //Process only Auto Plant or PVElite Group
                    if (DEC_CADHelper.isAutoPlantGrp(gp) && !DEC_CADHelper.isNoAPGraphicEntity(gp, tr))
                    {
                        DEC_AP_Group apData = DEC_AP_Group.CreateGroup(gp, dbEntry.Key, db, tr);
                        if ( apData != null )
                        {
                            SR_Component comp = apData.GetSRComponent(gp, db, tr);
                            if ( comp!= null && comp.HasGraphics)
                            {
                                lstComps.Add(comp);
                            }
                        }

                    }
                }

                //IFC file creation
                string ifcFile = Path.Combine(SyleViaPaths.SRPaths.IFCFolder, Path.GetFileName(doc.Name));
                // With the preceding Path.Combine, the IFC path puts the drawing's file name into
                // IFCFolder and swaps its extension, e.g. a document named Plant1.dwg becomes
                // Plant1.ifc there.
                ifcFile = Path.ChangeExtension(ifcFile, "ifc");
                // Export runs before the commit, inside the using block; an exception here leaves
                // the transaction uncommitted, and disposing it then discards it.
                SR_IFC_IFCExport.ExportSRComps(lstComps, ifcFile, "Test");

                tr.Commit();
            }
        }
        /// <summary>
        /// Runs the paid AP conversion with removeOld set, then the paid PS conversion.
        /// ConvertDocument contains no await, so despite being async void it finishes, including
        /// its ungrouped-entity step, before InternalPSConversion begins.
        /// </summary>
        public static void SR_ConvertAll(Document doc)
        {
            ConvertDocument(doc.Database, true, true);
            InternalPSConversion(doc);
        }
        [CommandMethod("SR_AutoPLANT")]
        static public void SR_AutoPLANT()
        {
            bool bDeleteOldEntities = CADSettingsManager.Settings.DeleteOld;
            // Paid AP conversion, since payAsUgo keeps its default of true.
            ConvertDocument(Application.DocumentManager.MdiActiveDocument.Database, bDeleteOldEntities);
        }

        [CommandMethod("SR_ProStructure")]
        static public void PSConversion()
        {
            InternalPSConversion(Application.DocumentManager.MdiActiveDocument);
        }
        [CommandMethod("SR_ProStructure_NL")]
        static public void SR_ProStructure_NL()
        {
            // Returns silently when the time key is not valid.
            if (NodeLicChk.IsTimeKeyValid() == false)
                return;

            // Runs the same conversion as SR_ProStructure, including the unit charge, since
            // payAsUgo keeps its default of true.
            InternalPSConversion(Application.DocumentManager.MdiActiveDocument);
        }


        [CommandMethod("SR_AutoPLANT_NL")]
        static public void SR_AutoPLANT_NL()
        {
            if (NodeLicChk.IsTimeKeyValid() == false)
                return;

            // Always removes fully converted groups and skips the unit check and charge, as
            // payAsUgo is false.
            ConvertDocument(Application.DocumentManager.MdiActiveDocument.Database, true, false);
        }


        /// <summary>
        /// Has no CommandMethod attribute, so it is reached only by a call from code.
        /// </summary>
        static public void PVFixGroupName()
        {
            FixGroupName(Application.DocumentManager.MdiActiveDocument.Database);
        }

        /// <summary>
        /// Gives AP piping groups distinct names. A group qualifies when its own name starts with
        /// neither AT_ nor SR_ but its AT_GRP/GN xdata starts with AT_. Inside it, the first block
        /// reference decides the outcome. If that reference's component type is not Piping, the
        /// group is left alone. Otherwise the reference's GN xdata gets the new name and the group
        /// is queued for renaming.
        /// </summary>
        static private void FixGroupName(Database db)
        {

            List<GroupToRename> lstGroups = new List<GroupToRename> ();

            Logger.GLogger.LogInformation("Fixing AutoPLANT duplicate piping group names");

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {

                DBDictionary groupDict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead, false, true);

                // pipeCnt is shared across all groups, so suffixes keep rising through the
                // drawing: two piping groups whose GN is AT_L1 become AT_L1_F1 and AT_L1_F2, which
                // keeps the new names distinct.
                int pipeCnt = 0;
                foreach (DBDictionaryEntry dbEntry in groupDict)
                {
                    Group gp = tr.GetObject(groupDict[dbEntry.Key], OpenMode.ForRead) as Group;
                    if (!gp.Name.StartsWith("AT_") && !gp.Name.StartsWith("SR_"))
                    {
                        //Process only Auto Plant Group
                        string gpName = (string)DEC_CADHelper.ReadGroupxDataProp(gp, "AT_GRP", "GN");
                        if (gpName.StartsWith("AT_"))
                        {
                            // Upgraded before any entity is inspected, so the group is opened for
                            // write even when its block reference turns out not to be Piping.
                            gp.UpgradeOpen();
                            //Let's fix Auto PLANT Group Name
                            string strOrgGroupName = "";
                            ObjectId[] entityIds = gp.GetAllEntityIds();
                            foreach (ObjectId entityId in entityIds)
                            {
                                Entity ent = (Entity)tr.GetObject(entityId, OpenMode.ForWrite);
                                string sType = ent.GetRXClass().Name;
                                if (sType.ToUpper().StartsWith("AcDbBlockReference", StringComparison.OrdinalIgnoreCase))
                                {
                                    if (string.Compare(DEC_CADHelper.GetAPCompType(ent), "Piping", true) != 0)
                                    {
                                        // A non-piping block reference ends the scan, leaving
                                        // strOrgGroupName empty so the second pass writes nothing.
                                        break;
                                    }
                                    pipeCnt = pipeCnt + 1;
                                    string strPipeGroupName;
                                    strPipeGroupName = gpName + "_F" + pipeCnt.ToString();
                                    Logger.GLogger.LogInformation("Renaming group from {0} to {1}", gpName, strPipeGroupName);
                                    DEC_CADHelper.WritexDataProperty(ent, "GN", strPipeGroupName);
                                    // strOrgGroupName receives this block reference's handle text,
                                    // not a group name; being non-empty marks the group as
                                    // renamed.
                                    strOrgGroupName = entityId.Handle.ToString();
                                    lstGroups.Add(new GroupToRename(gp,strPipeGroupName) );
                                    break;
                                }
                            }
                            //Write new group name in other components attributes. This helps in storing the group name while editing the segment
                            if (strOrgGroupName.Length > 0)
                            {
                                // Every entity of the renamed group that is not a block reference
                                // gets MN xdata holding the piping block reference's handle.
                                foreach (ObjectId entityId in entityIds)
                                {
                                    Entity ent = (Entity)tr.GetObject(entityId, OpenMode.ForWrite);
                                    string sType = ent.GetRXClass().Name;
                                    if (!sType.ToUpper().StartsWith("AcDbBlockReference", StringComparison.OrdinalIgnoreCase))
                                    {
                                        //Write to Group Key to Other Component
                                        DEC_CADHelper.WritexDataProperty(ent, "MN", strOrgGroupName);
                                    }
                                }
                            }
                        }
                    }

                }

                // Renames are applied only after the foreach over groupDict ends, so any change
                // SetNewName makes to the group dictionary stays outside that enumeration.
                foreach(GroupToRename grp in lstGroups)
                {
                    grp.SetNewName();
                }
                tr.Commit();
            }
        }
        

        /// <summary>
        /// Converts AP groups in db to new drawing objects in one transaction, charging units first
        /// when payAsUgo is true. The steps run in order: cost check, layer and dummy block setup,
        /// ACADDraw for each qualifying group, optional removal of fully converted groups, usage
        /// recording, commit, then conversion of ungrouped entities. Any exception is logged and
        /// swallowed here, since an async void method has no caller to catch it.
        /// </summary>
        public static async void ConvertDocument(Database db, bool removeOld = false, bool payAsUgo = true)
        {
            // Set only after tr.Commit succeeds; it gates the follow-up conversion of ungrouped
            // entities.
            bool bConverted = false;
            // But first check & same no of processing unit availability
            try
            {
                int ugo = 0;
                if (payAsUgo)
                {
                    // The required units are the AP cost scanned from the active drawing,
                    // truncated to int, e.g. an APCost of 12.7 requires 12 units; a cost under 1
                    // therefore charges nothing later.
                    ugo = (int)(CostCalculator(true, false).APCost);
                    int units = SR_UsageReader.GetUnitAvailableAsync().GetAwaiter().GetResult();
                    // Too few available units end the run before anything in the drawing changes.
                    if (units < ugo)
                    {
                        Logger.GLogger.LogInformation($"Not enough units available to run the AP conversion job. Required: {ugo}, Available: {units}");
                        return;
                    }
                    Logger.GLogger.LogInformation($"Enough units available to run the AP conversion job. Required: {ugo}, Available: {units}");
                }
                //Unlock all layers
                DEC_CADHelper.UnlockAllLayers(db);
                //Create Default Layer "BAPDefault"
                DEC_CADHelper.CreateLayer("BAPDefault", db);
                //Create dummy Block
                DEC_CADHelper.CreateDummyBlock(db);

                DEC_AP_Group apGroup = null;
                // Keys of groups to remove are collected during the loop and removed afterwards,
                // so the group dictionary is not changed while it is being enumerated.
                List<string> lstNamesToDelete = new List<string>();


                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {

                    DBDictionary groupDict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForRead, false, true);

                    int cnt = 0;
                    // The level setting is read once and passed to every ACADDraw call.
                    String strLevel = CADSettingsManager.Settings.AutoPLANTLevel;
                    foreach (DBDictionaryEntry dbEntry in groupDict)
                    {
                        cnt++;
                        Logger.GLogger.LogInformation("\n{0}. {1}", cnt, dbEntry.Key);

                        Group gp = tr.GetObject(groupDict[dbEntry.Key], OpenMode.ForRead) as Group;
                        if (DEC_CADHelper.isAutoPlantGrp(gp) && !DEC_CADHelper.isNoAPGraphicEntity(gp, tr))
                        {
                            apGroup = DEC_AP_Group.CreateGroup(gp, dbEntry.Key, db, tr);
                            if (apGroup != null)
                            {
                                apGroup.ACADDraw(db, tr, strLevel);
                                // Only a fully converted group is queued for removal; a partly
                                // converted group keeps its original entities even with removeOld
                                // set.
                                if (apGroup.IsFullyConverted)
                                {
                                    if (removeOld)
                                    {
                                        lstNamesToDelete.Add(dbEntry.Key);
                                    }
                                }
                            }
                        }
                    }

                    //Delete key which we have already converted
                    if (removeOld == true)
                    {
                        foreach (string delKey in lstNamesToDelete)
                        {
                            DEC_CADHelper.RemoveGroupWithEntities(db, delKey);
                        }
                    }

                    // Usage is recorded before the commit. If a usage call throws
                    // HttpRequestException, tr is aborted, changes made through it are discarded
                    // and bConverted stays false. Other exception types reach the outer catch, and
                    // disposing the uncommitted transaction discards those changes as well.
                    try
                    {
                        if (payAsUgo)
                        {
                            // A zero cost skips both web calls but still commits.
                            if ( ugo > 0 )
                            {


                                SR_UsageReader.LogUsageInfoAsync("AP conversion on doc: " + Path.GetFileName(db.Filename), ugo, "SolidConvert").GetAwaiter().GetResult();
                                SR_UsageReader.IncrementUnitConsumedAsync(ugo).GetAwaiter().GetResult();
                            }

                            Logger.GLogger.LogInformation($"Processing Completed. Unit Consumed {ugo}");
                        }
                        tr.Commit();
                        bConverted = true;

                    }
                    catch (HttpRequestException ex)
                    {
                        // API fail to respond
                        Logger.GLogger.LogInformation("Processing Aborted for. " + Path.GetFileName(db.Filename) + " due to " + ex.Message);
                        tr.Abort();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.GLogger.LogInformation("Processing Aborted due to " + ex.Message);
            }
            if ( bConverted == true)
            {
                LorvirioCaseWithGroupRemoved();
            }
        }

        /// <summary>
        /// Converts AP entities left outside groups through DEC_AP_EntityProcessor, in a separate
        /// transaction on the active document rather than on any database passed to
        /// ConvertDocument.
        /// </summary>
        public static void LorvirioCaseWithGroupRemoved()
        {



            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                DEC_AP_EntityProcessor.ConvertUnGroupedAPEntities(doc, db, tr);
                tr.Commit(); 
            }
        }

        /// <summary>
        /// Brackets the List output of each model space entity whose class name starts with KS_
        /// between Entity Start and Entity End lines carrying its handle. InternalPSConversion
        /// calls this before reading the CAD log file, so the file it reads can contain this
        /// printed text.
        /// </summary>
        static public void ListAllKSEntities()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor editor = doc.Editor;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId entId in (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {

                     Entity e = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (e != null)
                    {
                        string entType = e.GetRXClass().Name.ToUpper();
                        if (entType.StartsWith("KS_"))
                        {
                            editor.WriteMessage("Entity Start {0}\n", e.Handle.ToString());
                            e.List();
                            editor.WriteMessage("Entity End {0}\n", e.Handle.ToString());
                        }
                    }
                }
                tr.Commit();
            }

        }

        /// <summary>
        /// Returns the folder AutoCAD writes its command-line log to. LOGFILEMODE is set to 1 only
        /// when it holds a short other than 1; a value of another type is left untouched. If
        /// LOGFILEPATH is null, empty or names a missing folder, CADLogFolder is used and stored
        /// back into LOGFILEPATH, so the next call finds it.
        /// </summary>
        private static string GetCADLogPath()
        {
            string logPath = "";
            // The log folder path will be only valid if the log mode is set to "1", 
            // If not set it to 1, so that the the log will be written
            object systemVariableValue = Application.GetSystemVariable("LOGFILEMODE");
            if (systemVariableValue is short && (short)systemVariableValue != 1)
            {
                // Handle the case where cond is int but not equal to 1
                Application.SetSystemVariable("LOGFILEMODE", 1);
            }

            // Define the system variable you want to retrieve
            string valueToRetrieve = "LOGFILEPATH";

            // Use the GetSystemVariable method to retrieve the variable's value

            systemVariableValue = Application.GetSystemVariable(valueToRetrieve);

            // Check if the retrieved value is not null and has a specific value
            if (systemVariableValue != null)
            {
                logPath = systemVariableValue.ToString();
            }
            // Check if the folder exists
            if (Directory.Exists(logPath) == false)
            {
                logPath = SyleViaPaths.SRPaths.CADLogFolder;
                //Set this path as "LOGFILEPATH" to intemporary fix which will help us to read the log file while using PVISE cmd commands
                Application.SetSystemVariable("LOGFILEPATH", logPath);

            }
            return logPath;
        }

        /// <summary>
        /// Converts doc's KS_ entities into new drawing objects from data recovered via the CAD log
        /// file, optionally charging units. The order matters: the log path and LOGFILEMODE are
        /// settled before ListAllKSEntities prints the entities. Only after that print is the
        /// latest log file located and parsed.
        /// </summary>
        private static async void InternalPSConversion(Document doc, bool payAsUgo = true)
        {
            // No caller can catch what escapes this async void method, so a failure is logged
            // here, as in ConvertDocument.
            try
            {
                int ugo = 0;
                if (payAsUgo)
                {
                    // Only the PS part is costed; it is truncated to int like the AP cost, and a
                    // shortfall returns before the drawing is touched.
                    ugo = (int)(CostCalculator(false, true).PSCost);
                    int units = SR_UsageReader.GetUnitAvailableAsync().GetAwaiter().GetResult();
                    if (units < ugo)
                    {
                        Logger.GLogger.LogInformation($"Not enough units available to run the PS job. Required: {ugo}, Available: {units}");
                        return;
                    }
                }
                string logPath = GetCADLogPath();
                Logger.GLogger.LogInformation("Log Path: {0}", logPath);
                Logger.GLogger.LogInformation("Processing Document {0}", doc.Name);

                // One group code is created per run and passed to every DEC_PS_Group, so all
                // groups from this run share it.
                string strLayerGroupCode = CADGroupHelper.GetNewGroupCode();
                DEC_CADHelper.UnlockAllLayers(doc.Database);
                Logger.GLogger.LogInformation("Layers Unlocked");

                ListAllKSEntities();
                Logger.GLogger.LogInformation("All entities are printed to acad window.");

                String logFileName = PSReaderHelper.FindLatestLogFile(doc.Name, logPath);
                // A missing log file ends the run after layers were unlocked and entities listed,
                // but before any unit is charged.
                if (logFileName == null || logFileName.Length == 0)
                {
                    Logger.GLogger.LogError("Log file not found to read the ACAD command prompt");
                    return;
                }
                // The lookup below upper-cases the entity handle, e.g. handle 2a3f is looked up as
                // 2A3F.
                Dictionary<string, ShapeData> lstData = LoadKSData.ReadFileAndExtractData(logFileName);
                Logger.GLogger.LogInformation("ACAD Log file loaded.");

                Database db = doc.Database;

                //Make sure dummy block is present
                DEC_CADHelper.CreateDummyBlock(db);



                using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
                {
                    DEC_CADHelper.AddRegAppTableRecord("PSProps", db);

                    BlockTable blockTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
                    DBDictionary groupDict = (DBDictionary)tr.GetObject(db.GroupDictionaryId, OpenMode.ForWrite);
                    BlockTableRecord modelSpace = (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                    List<Entity> lstEntObjs = new List<Entity>();
                    // Entities are only read here; successful ones are collected and erased after
                    // the loop, so model space is not modified during its enumeration.
                    foreach (ObjectId entId in modelSpace)
                    {

                        Entity ent;
                        ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                        string entType = ent.GetRXClass().Name.ToUpper();
                        if (entType.StartsWith("KS_"))
                        {
                            string strHandle;
                            strHandle = ent.Handle.ToString();
                            Logger.GLogger.LogInformation("Processing Entity {0} of type {1}", strHandle, entType);
                            ShapeData shape;
                            // A KS_ entity with no matching handle in the log data is skipped and
                            // kept.
                            if (ent != null && lstData.TryGetValue(strHandle.ToUpper(), out shape))
                            {

                                DEC_PS_Group dec_ps = null;

                                dec_ps = new DEC_PS_Group();
                                // Initialize and ACADDraw must both return true for the source
                                // entity to be erased; a failure at either step leaves it in the
                                // drawing.
                                if (dec_ps.Initialize(ent, shape, strLayerGroupCode))
                                {
                                    if (dec_ps.ACADDraw(db, tr))
                                    {
                                        lstEntObjs.Add(ent); //If conversion successfull then only mark entity for delete
                                    }
                                }
                            }
                        }
                    }

                    foreach (Entity ent in lstEntObjs)
                    {
                        // Each entity was opened for read in the loop, so it is upgraded to write
                        // before Erase.
                        ent.UpgradeOpen();
                        ent.Erase();
                    }
                    Logger.GLogger.LogInformation("PS element successfully converted are deleted");
                    // As in ConvertDocument, usage is recorded before commit, and an
                    // HttpRequestException aborts tr, discarding the erasures and new objects made
                    // through it.
                    try
                    {
                        if (payAsUgo)
                        {
                            if (ugo > 0)
                            {
                                SR_UsageReader.LogUsageInfoAsync("PS conversion on doc: " + Path.GetFileName(db.Filename), ugo, "SolidConvert").GetAwaiter().GetResult();
                                SR_UsageReader.IncrementUnitConsumedAsync(ugo).GetAwaiter().GetResult();
                            }
                            Logger.GLogger.LogInformation($"Processing Completed. Unit Consumed {ugo}");
                        }


                        tr.Commit();
                        return;
                    }
                    catch (HttpRequestException ex)
                    {
                        // API fail to respond
                        Logger.GLogger.LogInformation("Processing Aborted for. "  + Path.GetFileName(db.Filename) + " due to " + ex.Message);
                        tr.Abort();
                    }

                    finally
                    {

                        tr.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.GLogger.LogInformation("Processing Aborted due to " + ex.Message);
            }
        }

        public static ConCostCalculatror CalcAPCost(ConCostCalculatror oCostCal)
        {
            // CostCalculator ignores the returned object and keeps using the one it passed in.
            return DEC_AP_CostScan.CalcAPCost(oCostCal);
        }

        // Entity cost
        public static void CalcPSCost(ConCostCalculatror oCostCal)
        {

            // Scans the active drawing's model space, counting each entity whose upper-cased class
            // name starts with KS under Structural. One of the five listed types is added as
            // converted with the value 2. Any other, e.g. a class named KS_OTHER, is added as
            // failed.
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor editor = doc.Editor;

            using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                BlockTable blockTable = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;

                foreach (ObjectId entId in (BlockTableRecord)tr.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
                {

                    Entity e = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                    if (e != null)
                    {
                        string entType = e.GetRXClass().Name.ToUpper();
                        if (entType.StartsWith("KS"))
                        {
                            if ( entType == "KS_SHAPE" || entType == "KS_ARCSHAPE" || entType == "KS_PLATE" || entType == "KS_BOLT" || entType =="KS_BENDSHAPE")
                            {
                                oCostCal.AddConverted("Structural", 2);
                            }
                            else
                            {
                                oCostCal.AddFailed("Structural");
                            }
                        }
                    }
                }
                tr.Commit();
            }


        }

        
        /// <summary>
        /// Builds a fresh calculator, registers each component type with zero starting values, then
        /// lets the scans fill them. ConvertDocument requests AP only and InternalPSConversion PS
        /// only, so each reads just its own cost; the cost commands request both.
        /// </summary>
        public static ConCostCalculatror CostCalculator (bool bCalcAP, bool bCalcPS )
        {
            ConCostCalculatror oCostCal = new ConCostCalculatror();
            if ( bCalcAP== true)
            {
                oCostCal.AddComponentType("Piping", 0, 0, 0.0);
                oCostCal.AddComponentType("Equipment", 0, 0, 0.0);
                oCostCal.AddComponentType("Nozzle", 0, 0, 0.0);
                oCostCal.AddComponentType("NoGroup", 0, 0, 0.0);
                CalcAPCost(oCostCal);
            }
            if (bCalcPS == true)
            {
                oCostCal.AddComponentType("Structural", 0, 0, 0.0);
                CalcPSCost(oCostCal);
            }
            return oCostCal;
        }

        [CommandMethod("SRCostCalculator")]
        static public void SRCostCalculator()
        {// Let's calculate cost based on user setting 
            // Prints one line for each of the five registered component types to the command
            // window.
            ConCostCalculatror oCostCal = CostCalculator(true, true);
            if (oCostCal != null)
            { 
                Editor editor = Application.DocumentManager.MdiActiveDocument.Editor;
                editor.WriteMessage(oCostCal.DisplayComponent("Piping") + "\n");
                editor.WriteMessage(oCostCal.DisplayComponent("Equipment") + "\n");
                editor.WriteMessage(oCostCal.DisplayComponent("Nozzle") + "\n");
                editor.WriteMessage(oCostCal.DisplayComponent("NoGroup") + "\n");
                editor.WriteMessage(oCostCal.DisplayComponent("Structural") + "\n");
            }
        }
        [CommandMethod("SRCostCalculatorBatch")]
        static public void SRCostCalculatorBatch()
        {// Let's calculate cost based on user setting 
            // Same calculation as SRCostCalculator, but the lines go to a CostLogger obtained for
            // the active document's name instead of the command window.
            ConCostCalculatror oCostCal = CostCalculator(true, true);
            if (oCostCal != null)
            {
                CostLogger costLogger;
                costLogger = CostLogger.GLogger(Application.DocumentManager.MdiActiveDocument.Name);
                costLogger.LogCost(oCostCal.DisplayComponent("Piping") + "\n");
                costLogger.LogCost(oCostCal.DisplayComponent("Equipment") + "\n");
                costLogger.LogCost(oCostCal.DisplayComponent("Nozzle") + "\n");
                costLogger.LogCost(oCostCal.DisplayComponent("NoGroup") + "\n");
                costLogger.LogCost(oCostCal.DisplayComponent("Structural") + "\n");
            }
        }
    }
}
