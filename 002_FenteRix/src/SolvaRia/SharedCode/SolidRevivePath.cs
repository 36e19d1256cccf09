/*
 * Builds the folder and file paths the tools share; each is worked out on first read and then kept
 * in a static field for the life of the process. Local sits under the roaming application-data
 * folder and Settings under Local. The property-list, mapping and license-key files live under
 * Settings, while the script, registration, time-key, license and log paths sit directly under
 * Local. GetFileNameFromKey resolves a logical key through SETTINGSKEY.JSON in the Settings
 * folder, reading that file with a SettingsReader the first time it is needed.
 */
using System;
using System.IO;

namespace SolvaRia.SharedCode
{ 
    public class SolidRevivePath
    {
        /// <summary>
        /// Each field stays null until its property first computes it; nothing resets the fields,
        /// so a path is fixed once it has been read.
        /// </summary>
        static string mLocalPath = null;
        static string mSettingPath = null;
        static string mPropListFile = null;
        static string mMappingFile = null;
        static string mLicenseKeyFile = null;
        static string mTempScrPath = null;
        static string mTempDWGPath = null;
        static string mEstimateFolder = null;
        static string mUserRegistrationFile = null;

        /// <summary>
        /// Created on the first GetFileNameFromKey call and reused after that, so later edits to
        /// SETTINGSKEY.JSON are not seen by this process.
        /// </summary>
        static SettingsReader mSettingReader = null;

        static string mLicenseFolder = null;

        static string mTimeKeyFile = null;
        static string mCadLogFolder = null;

        /// <summary>
        /// This is the root for every other path here but CostFolder. Only the path is built, and
        /// the folder is never created.
        /// </summary>
        static public string Local
        {
            get
            {
                if (mLocalPath == null)
                {
                    var baseFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    mLocalPath = Path.Combine(baseFolder, @"SolidRevive");
                }
                return mLocalPath;
            }
        }

        public static string GetFileNameFromKey (string key)
        {
            var setfilePath = Path.Combine(Settings,"SETTINGSKEY.JSON");
            // If the SettingsReader constructor throws because the file is missing or invalid, the
            // field stays null and the next call tries again.
            if (mSettingReader == null) 
                mSettingReader = new SettingsReader(setfilePath);

            // An unknown key throws KeyNotFoundException from GetFileName rather than returning
            // null.
            return mSettingReader.GetFileName (key);
        }

        static public string CADLogFolder
        {
            get
            {
                if (mCadLogFolder == null)
                {
                    mCadLogFolder = Path.Combine(Local, @"CADLog");
                }
                return mCadLogFolder;
            }
        }

        /// <summary>
        /// The folder where the plug-in's SRCostCalculatorBatch writes the .cost files
        /// (SyleViaPaths.SRPaths.CostFolder), so the estimate reads them here.
        /// </summary>
        static public string CostFolder
        {
            get
            {
                if (mEstimateFolder == null)
                {
                    // Path.Combine with three parts gives ApplicationData\SyleVia\Estimate, which
                    // lies outside the Local tree.
                    mEstimateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SyleVia", "Estimate");
                }
                return mEstimateFolder;
            }
        }

        static public string Settings
        {
            get
            {
                if (mSettingPath == null)
                {
                    mSettingPath = Path.Combine(Local, @"Settings");
                }
                return mSettingPath;
            }
        }

        static public string PropListFile
        {
            get
            {
                if (mPropListFile == null)
                {
                    mPropListFile = Path.Combine(Settings, "PropertyLists.json");
                }
                return mPropListFile;
            }
        }

        static public string MappingFile
        {
            get
            {
                if (mMappingFile == null)
                {
                    mMappingFile = Path.Combine(Settings, "APP3DMappings.json");
                }
                return mMappingFile;
            }
        }

        static public string SCRFilePath
        {
            get
            {
                if (mTempScrPath == null)
                {
                    // Temp.scr, Temp.dwg and TimeKey.txt all share the Scripts subfolder of Local,
                    // and Path.Combine keeps the backslash inside the literal as written.
                    mTempScrPath = Path.Combine(Local, @"Scripts\Temp.scr");
                }
                return mTempScrPath;
            }
        }

        static public string UserRegistrationFilePath
        {
            get
            {
                if (mUserRegistrationFile == null)
                {
                  
                    // The Registration subfolder sits directly under Local, next to Scripts and
                    // License.
                    mUserRegistrationFile = Path.Combine(Local, @"Registration\Register.txt");
                }
                return mUserRegistrationFile;
            }
        }


        static public string TempDWGPath
        {
            get
            {
                if (mTempDWGPath == null)
                {
                    mTempDWGPath = Path.Combine(Local, @"Scripts\Temp.dwg");
                }
                return mTempDWGPath;
            }
        }

         static public string LicenseKeyFile
        {
            get
            {
                if (mLicenseKeyFile == null)
                {
                    // This file lives in the Settings folder, unlike LicenseFolder, which sits
                    // directly under Local.
                    mLicenseKeyFile = Path.Combine(Settings, "LicenseKeyFile.txt");
                }
                return mLicenseKeyFile;
            }
        }

        static public string TimeKeyFile
        {
            get
            {
                if (mTimeKeyFile == null)
                {
                    mTimeKeyFile = Path.Combine(Local, @"Scripts\TimeKey.txt");
                }
                return mTimeKeyFile;
            }
        }

        static public string LicenseFolder
        {
            get
            {
                if (mLicenseFolder == null)
                {
                    mLicenseFolder = Path.Combine(Local, @"License");
                }
                return mLicenseFolder;
            }
        }

    }
}
