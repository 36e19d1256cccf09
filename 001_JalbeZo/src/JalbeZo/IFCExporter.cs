/*
 * Collects the plant component groups of the active drawing and writes them to IFC files in the
 * configured IFC folder. Every public method first rebuilds the equipment list and the per-line
 * piping map from the drawing's group dictionary through LoadAllLines, so each call works from the
 * drawing as it is now. The collected groups are converted by SR_IFC_ConversionHelper and passed
 * to the IFC writer. The output is one file per line, one for all equipment, or one for the whole
 * drawing.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SyleVia.IFCManager;
using FenteRix;
using System;
using System.Collections.Generic;
using System.IO;
using Ap = Autodesk.AutoCAD.ApplicationServices.Application;

namespace JalbeZo
{
    public  class IFCExporter
    {
        private static string mIFCFilePath;
        /// <summary>
        /// Equipment groups from the latest scan; each LoadAllLines call replaces the list rather
        /// than appending to it.
        /// </summary>
        private static List<SR_CompGroup> mEquipList;
        /// <summary>
        /// Piping groups keyed by line number. Keys compare case-insensitively, so 'l-101' and
        /// 'L-101' share one list under whichever spelling was seen first.
        /// </summary>
        private static Dictionary<string, List<SR_CompGroup>> mCompbyLineList;

        /// <summary>
        /// Returns a list of line numbers in the current drawing.
        /// </summary>
        public static List<string> GetLineList()
        {
            List<string> lines = new List<string>();
            // Rescans the drawing first, so lines added since the previous call appear; each key
            // comes from a Piping group with a non-blank line number.
            LoadAllLines();

            // no filtering, just all keys
            foreach (var kvp in mCompbyLineList)
                lines.Add(kvp.Key);

            return lines;
        }

        /// <summary>
        /// Exports all components of the specified line number to IFC.
        /// </summary>
        public static void ExportLinetoIFC(string sLineNumber)
        {
            List<SR_CompGroup> Components = GetLineComps(sLineNumber);
            // GetLineComps returns null for an unknown line number, so neither null nor an empty
            // list leads to a file being written.
            if (Components == null || Components.Count == 0) return;

            string folder = SyleViaPaths.SRPaths.IFCFolder;
            // Creates the folder when it is missing and does nothing when it already exists.
            Directory.CreateDirectory(folder);

            // The line number becomes the file name, so characters not allowed in file names are
            // replaced first; e.g. 6"-P/101 becomes 6_-P_101.IFC.
            string iFCFilePath = Path.Combine(folder, Sanitize(sLineNumber) + ".IFC");
            var SRComponents = MapToComponents(Components);

            SR_IFC_IFCExport.ExportSRComps(SRComponents, iFCFilePath, "Test");
        }

        /// <summary>
        /// Exports all equipment in the drawing to IFC.
        /// </summary>
        public static void ExportEquiptoIFC()
        {
            LoadAllLines();
            if (mEquipList == null || mEquipList.Count == 0) return;

            // Only the drawing's bare name, without folder or extension, is used to build the
            // equipment file name.
            string dwgPath = Ap.DocumentManager.MdiActiveDocument.Name;

            string folder = SyleViaPaths.SRPaths.IFCFolder;
            Directory.CreateDirectory(folder);
            // Named apart from the whole-drawing export, which is named after the drawing.
            string iFCFilePath = Path.Combine(folder, Path.GetFileNameWithoutExtension(dwgPath) + "_Equipments.IFC");

            var SRComponents = MapToComponents(mEquipList);

            SR_IFC_IFCExport.ExportSRComps(SRComponents, iFCFilePath, "Test");
        }

        /// <summary>
        /// Exports all lines + equipment in the drawing to IFC.
        /// </summary>
        public static void ExportDWGtoIFC()
        {
            LoadAllLines();

            // Equipment is added before the piping of each line, and that is the order in which
            // components reach the exporter.
            var Components = new List<SR_CompGroup>();

            if (mEquipList != null && mEquipList.Count > 0)
                Components.AddRange(mEquipList);

            if (mCompbyLineList != null && mCompbyLineList.Count > 0)
            {
                foreach (var kvp in mCompbyLineList)
                    Components.AddRange(kvp.Value);
            }

            // With nothing to export, the method returns before the folder is created or any file
            // is written.
            if (Components.Count == 0)
                return;

            string dwgPath = Ap.DocumentManager.MdiActiveDocument.Name;

            string folder = SyleViaPaths.SRPaths.IFCFolder;
            Directory.CreateDirectory(folder);
            string iFCFilePath = Path.Combine(folder, Path.GetFileNameWithoutExtension(dwgPath) + ".IFC");

            var SRComponents = MapToComponents(Components);

            SR_IFC_IFCExport.ExportSRComps(SRComponents, iFCFilePath, "Test");
        }

        private static List<SR_CompGroup> GetLineComps(string sLineNumber)
        {
            LoadAllLines();
            // Lookup is case-insensitive. TryGetValue leaves comps null when the line is absent,
            // and callers treat that as no components.
            mCompbyLineList.TryGetValue(sLineNumber, out var comps);
            return comps;
        }

        private static void LoadAllLines()
        {
            // Fresh collections on each scan, so groups deleted from the drawing since the last
            // call do not linger.
            mCompbyLineList = new Dictionary<string, List<SR_CompGroup>>(StringComparer.OrdinalIgnoreCase);
            mEquipList = new List<SR_CompGroup>();

            var db = Ap.DocumentManager.MdiActiveDocument.Database;
            using (Transaction trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                // Opens the group dictionary for read. Erased objects are excluded (third argument
                // false), and the dictionary is opened even if it sits on a locked layer (fourth
                // argument true).
                DBDictionary gd = (DBDictionary)trans.GetObject(db.GroupDictionaryId, OpenMode.ForRead, false, true);
                foreach (DBDictionaryEntry entry in gd)
                {
                    // The as-cast skips any dictionary entry that is not a Group.
                    Group group = trans.GetObject(gd[entry.Key], OpenMode.ForRead) as Group;
                    if (group == null) continue;

                    var srGrp = SR_CompGroup.GetSRGrp(group, db, trans);
                    // A null result from GetSRGrp means the group yields no component, so it is
                    // skipped.
                    if (srGrp == null) continue;

                    // Type strings are compared case-sensitively. Nozzles are dropped, equipment
                    // is listed and piping is grouped by line. Any other type matches no case and
                    // is left out of every export.
                    switch (srGrp.CompType)
                    {
                        case "Nozzle":
                            // skip nozzles in main dump
                            break;

                        case "Equipment":
                            mEquipList.Add(srGrp);
                            break;

                        case "Piping":
                            string sLine = srGrp.LineNumber;
                            // Piping with a blank line number belongs to no line, so it is missing
                            // from every export, the whole-drawing one included.
                            if (!string.IsNullOrWhiteSpace(sLine))
                            {
                                if (!mCompbyLineList.TryGetValue(sLine, out var list))
                                {
                                    list = new List<SR_CompGroup>();
                                    mCompbyLineList.Add(sLine, list);
                                }
                                list.Add(srGrp);
                            }
                            break;
                    }
                }

                // Nothing was modified; committing closes the read-only transaction.
                trans.Commit();
            }
        }

        private static string Sanitize(string name)
        {
            // Replaces each invalid character one by one; an empty line number stays empty.
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        private static List<SR_Component> MapToComponents(IEnumerable<SR_CompGroup> groups)
        {
            return SR_IFC_ConversionHelper.MapToComponents(groups);
        }
    }
}
