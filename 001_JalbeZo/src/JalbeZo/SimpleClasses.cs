/*
 * Reads the drawing's unit setting from a record in the named object dictionary and maps it to a
 * unit-system name and a nominal-size unit; also defines a small holder for a text line and a
 * checked flag. LoadDictionary walks from the named object dictionary through AT_REBIS_APP to the
 * requested record and turns its text entries into key/value pairs. ReadProjectType reads
 * UNITS_TYPE from that result, and ReadNDUnit builds on ReadProjectType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace JalbeZo
{
    /// <summary>
    /// ReadProjectType returns only these three constants, and WriteHeader switches on them.
    /// </summary>
    public class APDocData
    {
        public const string PROJECT_UNIT_IMPERIAL = "IMPERIAL";
        public const string PROJECT_UNIT_METRIC = "METRIC";
        public const string PROJECT_UNIT_MMETRIC = "MMETRIC";

        /// <summary>
        /// "1", "2" and "3" map to imperial, metric and MMETRIC. A missing record, a missing key,
        /// or any other value such as "4" falls back to imperial.
        /// </summary>
        public static string ReadProjectType()
        {
            Dictionary<string, string> prefs = LoadDictionary("AT_REBIS_APP_PREFS");
            string unitsTypeStr = "1";
            string projectType = PROJECT_UNIT_IMPERIAL;
            if (prefs != null && prefs.ContainsKey("UNITS_TYPE"))
            {
                // When the key is absent, the string keeps "1", which selects imperial.
                prefs.TryGetValue("UNITS_TYPE", out unitsTypeStr);
            }
            switch (unitsTypeStr)
            {
                case "1":
                    projectType = PROJECT_UNIT_IMPERIAL;
                    break;
                case "2":
                    projectType = PROJECT_UNIT_METRIC;
                    break;
                case "3":
                    projectType = PROJECT_UNIT_MMETRIC;
                    break;
            }

            return projectType;
        }

        /// <summary>
        /// Returns "MM" only for METRIC; imperial and MMETRIC both give "IN".
        /// </summary>
        public static string ReadNDUnit()
        {
            string ndUnt = "IN";
            String projType = ReadProjectType();
            switch (projType)
            {
                case PROJECT_UNIT_IMPERIAL:
                    ndUnt = "IN";
                    break;
                case PROJECT_UNIT_METRIC:
                    ndUnt = "MM";
                    break;
                case PROJECT_UNIT_MMETRIC:
                    ndUnt = "IN";
                    break;
            }

            return ndUnt;
        }
        // Method to find and store the dictionary by name
        private static Dictionary<string, string> LoadDictionary(string dictName)
        {
            // Step 1: Get the current document and database
            Autodesk.AutoCAD.ApplicationServices.Document doc =
                        Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Autodesk.AutoCAD.DatabaseServices.Database db = doc.Database;
            Autodesk.AutoCAD.EditorInput.Editor ed = doc.Editor;
            // Step 2: Create a dictionary to return to the caller
            Dictionary<string, string> prefDictionary = new Dictionary<string, string>();

            // Step 3: Start a transaction
            using (Autodesk.AutoCAD.DatabaseServices.Transaction tr =
                            db.TransactionManager.StartTransaction())
            {
                // Step 4: Open the named object dictionary
                Autodesk.AutoCAD.DatabaseServices.DBDictionary nod =
                    tr.GetObject(db.NamedObjectsDictionaryId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as
                                        Autodesk.AutoCAD.DatabaseServices.DBDictionary;
                // A missing AT_REBIS_APP entry prints a message and returns an empty dictionary. A
                // missing dictName, or an entry that is not an Xrecord, returns empty without a
                // message.
                if (nod != null && nod.Contains("AT_REBIS_APP"))
                {
                    // Step 5: Get the AT_REBIS_APP dictionary
                    Autodesk.AutoCAD.DatabaseServices.ObjectId atRebisAppId = nod.GetAt("AT_REBIS_APP");
                    Autodesk.AutoCAD.DatabaseServices.DBDictionary atRebisAppDict =
                        tr.GetObject(atRebisAppId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as
                            Autodesk.AutoCAD.DatabaseServices.DBDictionary;

                    if (atRebisAppDict != null && atRebisAppDict.Contains(dictName))
                    {
                        // Step 6: Open the requested dictionary
                        Autodesk.AutoCAD.DatabaseServices.ObjectId dictId = atRebisAppDict.GetAt(dictName);
                        Autodesk.AutoCAD.DatabaseServices.Xrecord customDict =
                            tr.GetObject(dictId, Autodesk.AutoCAD.DatabaseServices.OpenMode.ForRead) as
                                        Autodesk.AutoCAD.DatabaseServices.Xrecord;

                        if (customDict != null)
                        {
                            // Iterate through the key/value entries of the record
                            Autodesk.AutoCAD.DatabaseServices.TypedValue[] entries = customDict.Data.AsArray();
                            if (entries != null)
                            {
                                for (int i = 0; i < entries.Length; i++)
                                {
                                    // Entries are read as pairs: each Text entry is a key, and the
                                    // entry right after it is its value, whatever its type code.
                                    // Other entries not consumed as values are skipped.
                                    if (entries[i].TypeCode == (int)Autodesk.AutoCAD.DatabaseServices.DxfCode.Text)
                                    {
                                        string key = entries[i].Value.ToString();
                                        i++;
                                        string value = entries[i].Value.ToString();

                                        // Dictionary.Add throws ArgumentException on a repeated
                                        // key, so a record that names the same key twice fails the
                                        // read.
                                        prefDictionary.Add(key, value);
                                    }
                                }
                            }

                        }

                    }
                }
                else
                {
                    ed.WriteMessage("Dictionary or key not found.\n");
                }

                tr.Commit();
            }

            // Never null; callers get an empty dictionary when nothing was found.
            return prefDictionary;
        }
    }

    /// <summary>
    /// Pairs a line of text with a checked flag; both are plain auto-properties with no change
    /// notification.
    /// </summary>
    public class ItemWithCheckedStatus
    {
        #region Properties
        public string LineData { get; set; }
        public Boolean IsChecked { get; set; }
        #endregion
    }
}
