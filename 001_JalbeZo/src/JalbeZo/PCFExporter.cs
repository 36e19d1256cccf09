/*
 * Exports piping lines from the active drawing's groups as PCF text files and converts equipment
 * groups, charging usage units for each job. GetLineList calls LoadAllLines, which scans the
 * drawing's group dictionary and fills two static collections: piping groups keyed by line number,
 * and a flat equipment list. ExportLine, DeleteLine and ConvertEquipments all read those
 * collections, so GetLineList has to run first. ExportLine checks available units, creates one
 * file through a static writer, writes a header and one block per component, closes the file, and
 * then records consumption. The per-component writers read a shared static current component
 * instead of taking a parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using FenteRix;
using SolvaRia.SharedCode;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace JalbeZo
{
    /// <summary>
    /// All state lives in static fields, so one export runs at a time and every public method works
    /// on the collections from the most recent LoadAllLines.
    /// </summary>
    public class PCFExporter
    {
        /// <summary>
        /// Created on the first ExportLine and reused by all later exports; it supplies the
        /// class-to-type, shape key and end-condition mappings.
        /// </summary>
        private static PCFMappingLoader mPCFLoader;
        /// <summary>
        /// The export loop sets this before each WriteComponent call, and every geometry writer
        /// reads it.
        /// </summary>
        private static SR_CompGroup mCurrComp;

        private static String mPCFFilePath;
        /// <summary>
        /// Opened by CreatePCF and closed by ClosePCF; every write between these two calls goes to
        /// the current line's file.
        /// </summary>
        private static StreamWriter mPcfWriter;

        /// <summary>
        /// Filled by LoadAllLines, which replaces it on every call; it stays null until that first
        /// runs.
        /// </summary>
        private static List<SR_CompGroup> mEquipList;
        /// <summary>
        /// Keys are line numbers under the default case-sensitive string comparer, so "L-1" and
        /// "l-1" become two separate lines.
        /// </summary>
        private static Dictionary<String, List<SR_CompGroup>> mCompbyLineList;

        /// <summary>
        /// Created lazily by LogInfo; once set, every message goes to the same file until
        /// LogInfoReset clears it.
        /// </summary>
        private static Logger mLogger;
        /// <summary>
        /// Set only by EnsureExportOptions, which fills it once with the hardcoded options.
        /// </summary>
        private static ExportOptions mExportOptions;

        /// <summary>
        /// Clearing the logger makes the next LogInfo call start a new timestamped file.
        /// </summary>
        public static void LogInfoReset()
        {
            mLogger = null;
        }
        /// <summary>
        /// On first use, creates a log file in the PCF log folder named
        /// month-day_hour-minute-second.txt. The err flag routes the text to LogError instead of
        /// LogInformation.
        /// </summary>
        private static void LogInfo(string toWrite, bool err = false)
        {
            if (mLogger == null)
            {
                string logFolder = SyleViaPaths.APtoPCFLogFolder;
                string logfileName = $"{DateTime.Now:MM-dd_HH-mm-ss}" + ".txt";
                mLogger = new Logger(Path.Combine(logFolder, logfileName));
            }

            if (err == true)
                mLogger.LogError(toWrite);
            else
                mLogger.LogInformation(toWrite);
        }
        /// <summary>
        /// Reloads every group from the active drawing before listing the keys, so the result
        /// reflects the current drawing and the equipment list is rebuilt as well. Each line number
        /// appears once.
        /// </summary>
        public static List<string> GetLineList()
        {
            List<string> lines = new List<string>();

            LoadAllLines();

            foreach (KeyValuePair<string, List<SR_CompGroup>> kvp in mCompbyLineList)
            {
                lines.Add(kvp.Key);
            }

            return lines;
        }

        /// <summary>
        /// Keeps options that are already set; otherwise loads the hardcoded set, which
        /// WriteComponent reads for the eccentric-reducer override.
        /// </summary>
        private static void EnsureExportOptions()
        {
            if (mExportOptions == null)
            {
                // Use the hardcoded recommended options
                mExportOptions = ExportOptions.Hardcoded();
            }
        }
        /// <summary>
        /// Requires GetLineList to have filled the line map. Units are checked before the file is
        /// created, so a shortfall leaves no file behind, and usage is recorded only after the file
        /// is closed.
        /// </summary>
        public static void ExportLine(String sLineNumber)
        {
            LogInfo("Processing Line: " + sLineNumber);
            // Ensure hardcoded options are always applied
            EnsureExportOptions();
            if (mPCFLoader == null)
            {
                mPCFLoader = new PCFMappingLoader();
            }

            // -- Credit check for PCF export, 2 units per component
            List<SR_CompGroup> lineComps = GetLineComps(sLineNumber);
            // An unknown line number exports nothing and charges nothing.
            if (lineComps == null) return;
            // Each component costs 2 credits, so a line of 15 components needs 30 units.
            int requiredUnits = lineComps.Count * 2;
            // On a shortfall, CheckAvailUnits has already shown its message, and the method
            // returns before any file exists.
            if ( !CheckAvailUnits(requiredUnits) ) return;
            // Step 1: Create PCF file
            CreatePCF(sLineNumber);
            try
            {
                // Step 2: Write Header
                WriteHeader(sLineNumber, "CS150");

                // Step 3: Write Components
                foreach (SR_CompGroup item in lineComps)
                {
                    // The helper writers read the component from mCurrComp, so it must be assigned
                    // before each WriteComponent call. Components that WriteComponent skips for a
                    // missing class or mapping still count toward requiredUnits.
                    mCurrComp = item;
                    WriteComponent();
                }
            }
            finally
            {
                // Step 4: Close PCF, also when writing throws, so the file is not left locked
                ClosePCF();
            }
            // Step 5: Usage for PCF file conversion
            // Each component in a line is considered as a unit, and each unit requires 2 usage credits.
            try
            {

                // A line with zero components needs zero units, so no usage is recorded for it.
                if (requiredUnits > 0)
                {
                    // Blocks on the asynchronous usage calls. An HttpRequestException from either
                    // call is caught and ignored, so the written file stands; if the increment
                    // throws, the log call is not made.
                    SR_UsageReader.IncrementUnitConsumedAsync(requiredUnits).GetAwaiter().GetResult();
                    SR_UsageReader.LogUsageInfoAsync("PCF Expor for the line" + sLineNumber,
                         requiredUnits, "Plant3DConvert").GetAwaiter().GetResult();
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
            }
        }

        /// <summary>
        /// Asks the shared cost calculator for the equipment conversion cost and converts it to an
        /// int unit count for CheckAvailUnits.
        /// </summary>
        public static int EquipCost()
        {
            ConCostCalculatror stats = SolidReviveConversion.CostCalculator(true, false);

            return (int)stats.EquipCost;
        }

        /// <summary>
        /// Returns true without querying when the requirement is zero or negative. Otherwise it
        /// blocks on the usage service; for example, 30 required against 20 available shows a
        /// message with both numbers and returns false.
        /// </summary>
        public static bool CheckAvailUnits(int unitsRequired)
        {
            // Check if the converter has enough available units to complete the job
            if (unitsRequired > 0)
            {

                int availableUnits = SR_UsageReader.GetUnitAvailableAsync().GetAwaiter().GetResult();

                if (availableUnits < unitsRequired)
                {
                    MessageBox.Show("Not enough units available to run the job. " +
                        $"Required: {unitsRequired}, " +
                        $"Available: {availableUnits}", "Information");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Depends on an earlier LoadAllLines for mEquipList and returns without charging if that
        /// never ran. A group is removed only if DrawComp returned a non-null id and reported
        /// completion, so a group that fails to convert keeps its original entities.
        /// </summary>
        public static void ConvertEquipments()
        {
            if (mEquipList == null) return;
            // -- Credit check for Equipment Conversion
            int requiredUnits = 0;
            {
                requiredUnits = EquipCost();
            }
            if (!CheckAvailUnits(requiredUnits)) return;
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Plant3DParts.Initialize();
            Plant3DObjects.Initialize(db, "IN");
            List<string> delGrpList = new List<string>();
            foreach (SR_CompGroup item in mEquipList)
            {
                ObjectId drawID = ObjectId.Null;
                bool addComplete;
                drawID = Plant3DParts.DrawComp(item, out addComplete);
                if ((drawID != ObjectId.Null) && addComplete)
                {
                    delGrpList.Add(item.Name);
                }
            }
            // Deletion waits until every item has been drawn and touches only the group names
            // collected above.
            foreach (String grpName in delGrpList)
            {
                DEC_CADHelper.RemoveGroupWithEntities(db, grpName);
            }
            // Usage
            try
            {

                // Usage is recorded the same way as in ExportLine: blocking calls, with network
                // errors ignored.
                if (requiredUnits > 0)
                {
                    SR_UsageReader.IncrementUnitConsumedAsync(requiredUnits).GetAwaiter().GetResult();
                    SR_UsageReader.LogUsageInfoAsync("EquipConversion to native Plant3D for " + Path.GetFileName(db.Filename),
                        requiredUnits, "Plant3DConvert").GetAwaiter().GetResult();
                }
            }
            catch (System.Net.Http.HttpRequestException)
            {
            }
        }
        /// <summary>
        /// Removes the drawing entities of each piping group on the line, then drops the line from
        /// the map. An unknown line, or a map that was never loaded, does nothing.
        /// </summary>
        public static void DeleteLine(String sLineNumber)
        {
            if (mCompbyLineList == null) return;

            List<SR_CompGroup> lineComps = GetLineComps(sLineNumber);
            if (lineComps != null)
            {
                foreach (SR_CompGroup item in lineComps)
                {
                    if (item.CompType == "Piping")
                        DEC_CADHelper.RemoveGroupWithEntities(Application.DocumentManager.MdiActiveDocument.Database, item.Name);
                }

                // Without the key, ExportLine and GetLineComps no longer find this line until the
                // map is reloaded.
                mCompbyLineList.Remove(sLineNumber);
            }
        }
        /// <summary>
        /// Rebuilds both collections from scratch on every call, reading every group in the
        /// drawing's group dictionary inside one transaction.
        /// </summary>
        private static void LoadAllLines()
        {

            mCompbyLineList = new Dictionary<string, List<SR_CompGroup>>();
            mEquipList = new List<SR_CompGroup>();
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            List<SR_CompGroup> lgrps;
            using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                string lineNumber = null;
                // Opens with openErased false and forceOpenOnLockedLayer true, so groups on locked
                // layers are still read.
                DBDictionary allGroups = (DBDictionary)Tx.GetObject(db.GroupDictionaryId,
                                                Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false, true);
                foreach (DBDictionaryEntry groupEntry in allGroups)
                {
                    // Groups for which GetSRGrp returns null are skipped.
                    SR_CompGroup srGrp = SR_CompGroup.GetSRGrp(Tx.GetObject(allGroups[groupEntry.Key],
                                            Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Group, db, Tx);
                    if (srGrp == null) continue;
                    switch (srGrp.CompType)
                    {
                        case "Nozzle":
                            break;  // will process the nozzle when we process an equipment
                        case "Equipment":
                            mEquipList.Add(srGrp);
                            break;

                        // Piping groups without a line number are dropped. The rest are appended
                        // to their line's list, which is created the first time a line is seen, so
                        // order within a line follows group dictionary order.
                        case "Piping":
                            {
                                lineNumber = null;
                                lineNumber = srGrp.LineNumber;
                                if (lineNumber == null)
                                {
                                    break;
                                }
                                else
                                {
                                    if (mCompbyLineList.TryGetValue(lineNumber, out lgrps))
                                    {
                                        lgrps.Add(srGrp);
                                    }
                                    else
                                    {
                                        lgrps = new List<SR_CompGroup>();
                                        lgrps.Add(srGrp);
                                        mCompbyLineList.Add(lineNumber, lgrps);
                                    }
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
                // The transaction only reads; committing it ends it.
                Tx.Commit();
            }
        }

        /// <summary>
        /// Needs LoadAllLines to have run first, because TryGetValue is called on mCompbyLineList.
        /// Returns null for an unknown line number.
        /// </summary>
        public static List<SR_CompGroup> GetLineComps(String sLineNumber)
        {
            List<SR_CompGroup> srComps = null;
            mCompbyLineList.TryGetValue(sLineNumber, out srComps);
            return srComps;

        }

        /// <summary>
        /// Each call overwrites mPCFFilePath and mPcfWriter. File.Create replaces an existing file
        /// of the same name, so exporting a line again overwrites its earlier PCF.
        /// </summary>
        private static void CreatePCF(String sLineNumber)
        {
            // 1. get the folder to write the PCF file
            String folderPath = SyleViaPaths.SRPaths.PCFFolder;

            // 2. get the PCF file name
            String fileName = SanitizeFileName(sLineNumber);

            // 3. form the PCF file path and create a stream writer
            mPCFFilePath = Path.Combine(folderPath, fileName + ".PCF");
            mPcfWriter = new StreamWriter(File.Create(mPCFFilePath));
            LogInfo($"PCF File created: {mPCFFilePath} (original line: '{sLineNumber}')");
        }

        /// <summary>
        /// Replaces each character invalid in a file name on this platform with '_', then trims
        /// spaces and trailing dots. For example, 10"-P-101/A. becomes 10_-P-101_A; null, blank or
        /// all-dot input becomes Unnamed.
        /// </summary>
        private static string SanitizeFileName(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
                return "Unnamed";

            char[] invalidChars = Path.GetInvalidFileNameChars();
            string sanitized = new string(input
                .Select(c => invalidChars.Contains(c) ? '_' : c)
                .ToArray());

            // Trim trailing dots/spaces (Windows edge case)
            sanitized = sanitized.Trim().TrimEnd('.');
            return string.IsNullOrWhiteSpace(sanitized) ? "Unnamed" : sanitized;
        }

        /// <summary>
        /// Lines go through the StreamWriter buffer and are flushed when ClosePCF closes it.
        /// </summary>
        private static void WritetoPCFFile(String txt)
        {
            mPcfWriter.WriteLine(txt);
        }

        /// <summary>
        /// The three header variants differ only in units: inch and pound for imperial, millimetre
        /// and kilogram for both metric types. ReadProjectType returns only these three constants,
        /// so one case always runs.
        /// </summary>
        private static void WriteHeader(String sLineNumber, String specName = "CS150")
        {
            switch (APDocData.ReadProjectType())
            {
                case APDocData.PROJECT_UNIT_IMPERIAL:
                    WritetoPCFFile("ISOGEN-FILES  ISOGEN.FLS");
                    WritetoPCFFile("UNITS-BORE  INCH");
                    WritetoPCFFile("UNITS-CO-ORDS  INCH");
                    WritetoPCFFile("UNITS-WEIGHT  LBS");
                    WritetoPCFFile("UNITS-BOLT-LENGTH  INCH");
                    WritetoPCFFile("UNITS-BOLT-DIA  INCH");
                    WritetoPCFFile("PIPELINE-REFERENCE " + sLineNumber);
                    WritetoPCFFile("PIPING-SPEC " + specName);
                    break;
                case APDocData.PROJECT_UNIT_METRIC:
                    WritetoPCFFile("ISOGEN-FILES  ISOGEN.FLS");
                    WritetoPCFFile("UNITS-BORE  MM");
                    WritetoPCFFile("UNITS-CO-ORDS  MM");
                    WritetoPCFFile("UNITS-WEIGHT  KG");
                    WritetoPCFFile("UNITS-BOLT-LENGTH  MM");
                    WritetoPCFFile("UNITS-BOLT-DIA  MM");
                    WritetoPCFFile("PIPELINE-REFERENCE " + sLineNumber);
                    WritetoPCFFile("PIPING-SPEC " + specName);
                    break;
                case APDocData.PROJECT_UNIT_MMETRIC:
                    WritetoPCFFile("ISOGEN-FILES  ISOGEN.FLS");
                    WritetoPCFFile("UNITS-BORE  MM");
                    WritetoPCFFile("UNITS-CO-ORDS  MM");
                    WritetoPCFFile("UNITS-WEIGHT  KG");
                    WritetoPCFFile("UNITS-BOLT-LENGTH  MM");
                    WritetoPCFFile("UNITS-BOLT-DIA  MM");
                    WritetoPCFFile("PIPELINE-REFERENCE " + sLineNumber);
                    WritetoPCFFile("PIPING-SPEC " + specName);
                    break;
            }
        }

        /// <summary>
        /// Writes one component block: a blank separator line, the PCF type, geometry chosen by
        /// type, then SKEY, the fabrication flag, spec, description, and the component name as UCI.
        /// A missing class or class mapping logs an error and writes nothing for the component.
        /// </summary>
        private static void WriteComponent()
        {
            // 1. get AP class
            String apClass = mCurrComp.APClass;
            if (apClass == null)
            {
                LogInfo("Class Name not found for component [" + mCurrComp.Name + "]", err: true);
                return;
            }

            // 2. get PCF Comp Type for the AP Class
            String pcfCompType = mPCFLoader.GetClass2Type(apClass);
            if (pcfCompType == null)
            {
                LogInfo("Class mapping not found for class [" + apClass + "]", err: true);
                return;
            }

            // 2.1 If option forces concentric for eccentric reducers, override the type before header
            bool forcedConc = false;
            // With the option on, a type of reducer-eccentric in any letter case is written as
            // REDUCER-CONCENTRIC with SKEY RC, and the options' note is added to the description.
            if (mExportOptions != null && mExportOptions.ForceConcentricForEccentricReducers
                && string.Equals(pcfCompType, "REDUCER-ECCENTRIC", StringComparison.OrdinalIgnoreCase))
            {
                forcedConc = true;
                pcfCompType = "REDUCER-CONCENTRIC";
            }

            // 3. Write the component type
            WritetoPCFFile("");
            WritetoPCFFile(pcfCompType);

            // 4. Write the component geometry
            switch (pcfCompType)
            {
                case "ELBOW":
                case "VALVE-ANGLE":
                    WritePorts();
                    WriteCenterPt();
                    break;

                case "BOLT":
                    WriteBoltLoc();
                    break;

                case "SUPPORT":
                    WriteSupportLoc();
                    break;
                case "OLET":
                    WriteOLETPorts();
                    break;
                default:
                    WritePorts();
                    break;
            }

            // 5. Get component shape from PCF map
            String shapeKey = mPCFLoader.GetClass2SKey(apClass);

            // 5.1 If option forces concentric for eccentric reducers, override shape key
            if (forcedConc)
            {
                shapeKey = "RC"; // Reducer Concentric
            }
            // A class with no shape key writes no SKEY line.
            if (shapeKey != null)
                WritetoPCFFile(String.Format("  SKEY  {0}", shapeKey));
            // 6. Fabrication/Erection field
            WritetoPCFFile(String.Format("  {0}",
                                (mCurrComp.APShopField == 1) ? "FABRICATION-ITEM" : "ERECTION-ITEM"));

            // 7. Write pipeline spec
            WritetoPCFFile(String.Format("  PIPING-SPEC  {0}", mCurrComp.APSpec));

            // 8. Write Description
            var descr = mCurrComp.GetAPDictStr("AT_EXTDATA", "LONG_DESCR");
            // For example, description "Red 6x4" with note "ECC" becomes "Red 6x4 | ECC"; a blank
            // description becomes just the note.
            if (forcedConc && mExportOptions != null && !string.IsNullOrWhiteSpace(mExportOptions.EccAsConcNote))
            {
                descr = string.IsNullOrWhiteSpace(descr) ? mExportOptions.EccAsConcNote : (descr + " | " + mExportOptions.EccAsConcNote);
            }
            WritetoPCFFile(String.Format("  DESCRIPTION  {0}", descr));
            // 9. Write Tag
            WritetoPCFFile(String.Format("  UCI  {0}", mCurrComp.Name));
        }
        /// <summary>
        /// Writes the first port as CENTRE-POINT and the second as BRANCH1-POINT, each with
        /// coordinates, the ND value and the mapped end condition. Ports past the second are not
        /// written, and a null or empty port array writes nothing.
        /// </summary>
        private static void WriteOLETPorts()
        {
            String[] apPortArr = mCurrComp.APPorts;
            String apPort;
            Point3d pCenter;
            Double dTemp;

            String sEndcond;
            String pcfEndCond;
            string s;
            if (apPortArr == null) return;
            if (apPortArr.Length >= 1)
            {
                apPort = apPortArr[0];
                pCenter = mCurrComp.GetAPPortP3DData(apPort, "LOC");
                dTemp = mCurrComp.GetAPPortDData(apPort, "ND");
                sEndcond = mCurrComp.GetAPPortSData(apPort, "EC");
                pcfEndCond = mPCFLoader.GetEndCond4SKey(sEndcond);
                // Each value gets four decimals under the current culture, so 1.5 prints as 1.5000
                // with that culture's separator. The end condition is appended only when the
                // loader maps it.
                s = String.Format("  CENTRE-POINT  {0:F4}  {1:F4}  {2:F4}  {3:F4}", pCenter.X, pCenter.Y, pCenter.Z, dTemp);
                if (pcfEndCond != null)
                    s += "  " + pcfEndCond;
                WritetoPCFFile(s);
            }
            if (apPortArr.Length > 1)
            {
                apPort = apPortArr[1];
                pCenter = mCurrComp.GetAPPortP3DData(apPort, "LOC");
                dTemp = mCurrComp.GetAPPortDData(apPort, "ND");
                sEndcond = mCurrComp.GetAPPortSData(apPort, "EC");
                pcfEndCond = mPCFLoader.GetEndCond4SKey(sEndcond);
                s = String.Format("  BRANCH1-POINT  {0:F4}  {1:F4}  {2:F4}  {3:F4}", pCenter.X, pCenter.Y, pCenter.Z, dTemp);
                if (pcfEndCond != null)
                    s += "  " + pcfEndCond;
                WritetoPCFFile(s);
            }
        }
        /// <summary>
        /// Writes the point stored under "CP" as the centre, with no diameter value.
        /// </summary>
        private static void WriteCenterPt()
        {
            Point3d p = mCurrComp.GetAPPntLoc("CP");
            WritetoPCFFile(String.Format("  CENTRE-POINT  {0:F4}  {1:F4}  {2:F4}", p.X, p.Y, p.Z));
        }

        /// <summary>
        /// Writes the origin as a single END-POINT, then writes bolt diameter, length and quantity
        /// only when each value is above zero.
        /// </summary>
        private static void WriteBoltLoc()
        {
            Point3d p = mCurrComp.APOrigin;
            WritetoPCFFile(String.Format("  END-POINT  {0:F4}  {1:F4}  {2:F4}", p.X, p.Y, p.Z));

            double boltDia = mCurrComp.GetAPDictDouble("AT_EXTDATA", "BOLT_DIA");
            double boltLen = mCurrComp.GetAPDictDouble("AT_EXTDATA", "BOLT_LEN");
            double boltQty = mCurrComp.GetAPDictDouble("AT_EXTDATA", "QTY_PERSET");

            if (boltDia > 0) WritetoPCFFile($"  BOLT-DIA  {boltDia}");
            if (boltLen > 0) WritetoPCFFile($"  BOLT-LENGTH  {boltLen}");
            if (boltQty > 0) WritetoPCFFile($"  BOLT-QUANTITY  {boltQty}");
        }

        /// <summary>
        /// Writes one END-POINT per support point name, with no diameter or end condition; a null
        /// array writes nothing.
        /// </summary>
        private static void WriteSupportLoc()
        {
            String[] apSuppPnts = mCurrComp.APSuppPnts;

            if (apSuppPnts != null)
            {
                foreach (String suppPnt in apSuppPnts)
                {
                    Point3d p = mCurrComp.GetAPPntLoc(suppPnt);
                    WritetoPCFFile(String.Format("  END-POINT  {0:F4}  {1:F4}  {2:F4}", p.X, p.Y, p.Z));
                }
            }
        }

        /// <summary>
        /// Writes one END-POINT per port in array order. For example, a port at (0,0,100) with ND 4
        /// gives "  END-POINT  0.0000  0.0000  100.0000  4.0000", followed by the end condition
        /// when it is mapped.
        /// </summary>
        private static void WritePorts()
        {
            String[] apPorts = mCurrComp.APPorts;

            if (apPorts != null)
            {
                foreach (String port in apPorts)
                {
                    Point3d ploc = mCurrComp.GetAPPortP3DData(port, "LOC");
                    Double nd = mCurrComp.GetAPPortDData(port, "ND");
                    String sEndcond = mCurrComp.GetAPPortSData(port, "EC");
                    String pcfEndCond = mPCFLoader.GetEndCond4SKey(sEndcond);

                    String s = String.Format("  END-POINT  {0:F4}  {1:F4}  {2:F4}  {3:F4}", ploc.X, ploc.Y, ploc.Z, nd);
                    if (pcfEndCond != null)
                        s += "  " + pcfEndCond;
                    WritetoPCFFile(s);
                }
            }
        }

        /// <summary>
        /// Closing flushes the buffered lines. ExportLine closes the writer also when writing
        /// throws, which leaves the file incomplete.
        /// </summary>
        private static void ClosePCF()
        {
            mPcfWriter.Close();
        }
        private static Dictionary<String, SR_CompGroup> GetLineCompsold(String sLineNumber)
        {
            Database db = Application.DocumentManager.MdiActiveDocument.Database;
            Dictionary<String, SR_CompGroup> srComps = new Dictionary<String, SR_CompGroup>();
            using (Transaction Tx = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                DBDictionary allGroups = (DBDictionary)Tx.GetObject(db.GroupDictionaryId,
                                               Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead, false, true);
                foreach (DBDictionaryEntry groupEntry in allGroups)
                {
                    SR_CompGroup srGrp = SR_CompGroup.GetSRGrp(Tx.GetObject(allGroups[groupEntry.Key],
                                               Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as Group, db, Tx);

                    if ((srGrp != null) && (srGrp.LineNumber != null) &&
                        (String.Compare(srGrp.LineNumber, sLineNumber, StringComparison.OrdinalIgnoreCase) == 0))
                    {
                        srComps.Add(srGrp.Name, srGrp);
                    }
                }

                Tx.Commit();
            }

            return srComps;
        }
    }
}
