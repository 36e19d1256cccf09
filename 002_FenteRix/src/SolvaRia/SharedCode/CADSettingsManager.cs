/*
 * Keeps the application's CAD settings as JSON under the roaming application-data folder: one
 * install path per AutoCAD release key from ACAD2020 to ACAD2025, plus conversion options.
 * CADSettings supplies the defaults through its constructor. Json.NET runs that constructor before
 * it fills in the values found in the file, so any key absent from the JSON keeps its default.
 * CADSettingsManager caches one instance behind Settings, while CADVersions, GetCADPath and
 * SaveCADPath each read the file afresh through LoadSettings. SaveSettings writes the file and
 * then makes the saved object the cached one, so a save through SaveCADPath replaces the object
 * Settings returned earlier.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;


namespace SolvaRia.SharedCode
{
    public class CADSettings
    {
        // Properties with default values
        public string ACAD2020 { get; set; }
        /// <summary>
        /// Like ACAD2020 above, each release path stays null until it is saved, and a null or empty
        /// path keeps that release out of CADVersions.
        /// </summary>
        public string ACAD2021 { get; set; }
        public string ACAD2022 { get; set; }
        public string ACAD2023 { get; set; }
        public string ACAD2024 { get; set; }
        public string ACAD2025 { get; set; }
        public string AutoPLANTLevel { get; set; }
        public string ProStructureLevel { get; set; }
        public string LayerOption { get; set; }
        public string LayerPrePost { get; set; }
        public bool DeleteOld { get; set; }

        public bool IncludeSubFolder { get; set; }

        // Constructor to set default values
        public CADSettings()
        {
            AutoPLANTLevel = "Level1";
            ProStructureLevel = "Level1";
            LayerOption = "Prefix";
            LayerPrePost = "DEC_";
            DeleteOld = true;
            IncludeSubFolder = false;
        }
    }

    public class CADSettingsManager
    {
        /// <summary>
        /// Built from the constants below. C# constants are compile-time values, so they are
        /// already set when this list is initialized even though they are declared after it; the
        /// order is All, Structural, Piping.
        /// </summary>
        public static List<string> DataConvOptions { get; } = new List<string> { DATA_OPT_ALL, DATA_OPT_STRUC, DATA_OPT_PIPING };

        const string DATA_OPT_STRUC = "Structural";
        const string DATA_OPT_PIPING = "Piping";
        const string DATA_OPT_ALL = "All";

        // Global instance of settings
        static CADSettings mSettings = null;
        /// <summary>
        /// The first read loads from disk and later reads reuse that object, which SaveSettings
        /// replaces.
        /// </summary>
        static public CADSettings Settings
        {
            get
            {
                if ( mSettings == null )
                {
                    // A missing file yields a fresh CADSettings holding the constructor defaults,
                    // which is cached like a loaded one; nothing is written to disk until
                    // SaveSettings runs.
                    mSettings = LoadSettings();
                }
                return mSettings;
            }        
        }

        /// <summary>
        /// Full path of SR_Settings.json, worked out once by GetSettingFilePath and reused after
        /// that.
        /// </summary>
        static string mSettingFile = null;
        const String SETTING_FILE = "SR_Settings.json";

        static private String GetSettingFilePath()
        {
            // Creating the folder here lets SaveSettings write without checking first, and any
            // caller, including LoadSettings, creates the folder as a side effect.
            if (mSettingFile == null || mSettingFile.Length == 0)
            {
                String baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                // Path.Combine gives ApplicationData\SolidRevive\System, which is a different
                // folder from SolidRevivePath.Settings (SolidRevive\Settings).
                String settingsFolder = Path.Combine(baseFolder, "SolidRevive\\System");
                if (!Directory.Exists(settingsFolder))
                {
                    Directory.CreateDirectory(settingsFolder);
                }
                mSettingFile = Path.Combine(settingsFolder, SETTING_FILE);
            }
            return mSettingFile;
        }
            
        static public void SaveSettings(CADSettings settings)
        {
            string jsonString = JsonConvert.SerializeObject(settings);
            File.WriteAllText(GetSettingFilePath(), jsonString);
            // The cache changes only after the write succeeds; if WriteAllText throws, Settings
            // keeps returning the previous object.
            mSettings = settings;
        }

        static public CADSettings LoadSettings()
        {
            if (File.Exists(GetSettingFilePath()))
            {
                string jsonString = File.ReadAllText(GetSettingFilePath());
                // A read or parse error is not caught here and reaches the caller.
                return JsonConvert.DeserializeObject<CADSettings>(jsonString);
            }
            else
            {
                return new CADSettings();
            }
        }

        /// <summary>
        /// Values are null for releases never configured; the keys are the same ones GetCADPath and
        /// SaveCADPath accept.
        /// </summary>
        static public Dictionary<string, string> GetSettingsDictionary(CADSettings settings)
        {
            return new Dictionary<string, string>
            {
                { "ACAD2020", settings.ACAD2020 },
                { "ACAD2021", settings.ACAD2021 },
                { "ACAD2022", settings.ACAD2022 },
                { "ACAD2023", settings.ACAD2023 },
                { "ACAD2024", settings.ACAD2024 },
                { "ACAD2025", settings.ACAD2025 }
            };
        }

        static public List<String> CADVersions
        {
            get
            {
                // Reads the file on every access instead of using the cached Settings, so the list
                // follows the disk even if the cached object was changed in memory.
                var settings = LoadSettings();
                var CADVersions = new List<string>(); 

                // Releases are checked newest first, so the list runs from ACAD2025 down to
                // ACAD2020; with only the 2021 and 2024 paths set, it returns ACAD2024, ACAD2021.
                if (!string.IsNullOrEmpty(settings.ACAD2025))
                {
                    CADVersions.Add("ACAD2025");
                }
                if (!string.IsNullOrEmpty(settings.ACAD2024))
                {
                    CADVersions.Add("ACAD2024");
                }
                if (!string.IsNullOrEmpty(settings.ACAD2023))
                {
                    CADVersions.Add("ACAD2023");
                }
                if (!string.IsNullOrEmpty(settings.ACAD2022))
                {
                    CADVersions.Add("ACAD2022");
                }
                if (!string.IsNullOrEmpty(settings.ACAD2021))
                {
                    CADVersions.Add("ACAD2021");
                }
                if (!string.IsNullOrEmpty(settings.ACAD2020))
                {
                    CADVersions.Add("ACAD2020");
                }

                return CADVersions;
            }
        }

        static public string GetCADPath(string key)
        {
            var settings = LoadSettings();

            // Keys are matched case-sensitively, so "acad2024" falls to default and returns null;
            // a known key whose path was never set also returns null.
            switch (key)
            {
                case "ACAD2020":
                    return settings.ACAD2020;
                case "ACAD2021":
                    return settings.ACAD2021;
                case "ACAD2022":
                    return settings.ACAD2022;
                case "ACAD2023":
                    return settings.ACAD2023;
                case "ACAD2024":
                    return settings.ACAD2024;
                case "ACAD2025":
                    return settings.ACAD2025;
                default:
                    return null;
            }
        }

        static public bool SaveCADPath(string key, string newPath)
        {
            // Starts from the file contents, not the cached Settings object, so after SaveSettings
            // the cache holds this freshly loaded object with one path changed.
            var settings = LoadSettings();

            switch (key)
            {
                case "ACAD2020":
                    settings.ACAD2020 = newPath;
                    break;
                case "ACAD2021":
                    settings.ACAD2021 = newPath;
                    break;
                case "ACAD2022":
                    settings.ACAD2022 = newPath;
                    break;
                case "ACAD2023":
                    settings.ACAD2023 = newPath;
                    break;
                case "ACAD2024":
                    settings.ACAD2024 = newPath;
                    break;
                case "ACAD2025":
                    settings.ACAD2025 = newPath;
                    break;
                default:
                    // An unknown key writes nothing to disk and leaves the cache as it was.
                    Console.WriteLine("Invalid CAD version key: " + key);
                    return false;
            }
            SaveSettings(settings);
            return true;
        }
        
        /// <summary>
        /// Return the file path of the plugin file / assembly to be launched within the CAD environment
        /// based on the CAD version selected 
        /// </summary>
        static public string GetCADPluginPath(string cadPlugin, string cadKey)
        {
            // The search root is the folder of the assembly this code is compiled into, not the
            // folder of the host process.
            string addInAutoCADPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
            addInAutoCADPath = Path.GetDirectoryName(addInAutoCADPath);

            // path to the plugin file next to this assembly
            var addInAutoCAD = Path.Combine(addInAutoCADPath, cadPlugin);

            // the dll file is located in the same folder as the saved addin file
            if (File.Exists(addInAutoCAD))
            {
                return addInAutoCAD;
            }
            else
            {
                // try to locate the file in the sub folder named by the CAD version
                addInAutoCAD = Path.Combine(Path.Combine(addInAutoCADPath, cadKey), cadPlugin);

                // This is the second try, a subfolder named by the key: for plugin P.dll and key
                // ACAD2024, the paths tried are dir\P.dll and then dir\ACAD2024\P.dll.
                if (File.Exists(addInAutoCAD))
                {
                    return addInAutoCAD;
                }
            }

            // return empty string ; meaning not exist
            return string.Empty;
        }
    }
}
