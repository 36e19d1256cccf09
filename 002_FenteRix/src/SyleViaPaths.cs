/*
 * Hands out the folder paths other code writes to, through the shared SRPaths instance for the
 * cached folders and through static properties for the rest. Every path comes from GetLocalPath,
 * which joins the roaming AppData folder, SyleVia and a subfolder name, then calls
 * Directory.CreateDirectory, which does nothing when the folder already exists.
 */
using Autodesk.AutoCAD.EditorInput;
using System;
using System.IO;

/// <summary>
/// Per-user output folders under the roaming AppData "SyleVia" folder. Each getter creates its
/// folder on first use.
/// </summary>
public class SyleViaPaths
{
    private static SyleViaPaths mSRPaths;

    public SyleViaPaths() { }

    /// <summary>
    /// Created on first read and reused after that; the constructor is public, so separately
    /// constructed instances keep their own caches.
    /// </summary>
    public static SyleViaPaths SRPaths
    {
        get
        {
            if (mSRPaths == null)
            {
                mSRPaths = new SyleViaPaths();
            }
            return mSRPaths;
        }
    }

    /// <summary>
    /// The folder does not depend on the drawing, so no active document is needed.
    /// </summary>
    private static string GetLocalPath(string subFold)
    {
        string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        string syleViaFolder = Path.Combine(appDataFolder, "SyleVia");
        string logFolder = Path.Combine(syleViaFolder, subFold);

        // Ensure the directory exists
        Directory.CreateDirectory(logFolder);
        return logFolder;
    }

    private string mLogFolder;
    /// <summary>
    /// The path is stored on the first read and returned as stored afterwards, so a folder removed
    /// later is not recreated by this getter.
    /// </summary>
    public string LogFolder
    {
        get
        {
            if (mLogFolder == null)
            {
                mLogFolder = GetLocalPath("Log");
            }
            return mLogFolder;
        }
    }

    /// <summary>
    /// "Log\APtoPCF" makes a nested folder, for example ...\SyleVia\Log\APtoPCF.
    /// </summary>
    public static string APtoPCFLogFolder => GetLocalPath("Log\\APtoPCF");

    /// <summary>
    /// Static properties like this one call GetLocalPath on every read, so the folder is recreated
    /// if it was removed.
    /// </summary>
    public static string LicenseFolder => GetLocalPath("License");

    public static string PXFtoPCFLogFolder => GetLocalPath("Log\\PXFtoPCF");


    private string mCadLogFolder;
    public string CADLogFolder
    {
        get
        {
            if (mCadLogFolder == null)
            {
                mCadLogFolder = GetLocalPath("CADLog");
            }
            return mCadLogFolder;
        }
    }

    private string mCostFolder;
    public string CostFolder
    {
        get
        {
            if (mCostFolder == null)
            {
                // Cost files go to a folder named Estimate; CostLogger.GLogger builds its .cost
                // path from this property.
                mCostFolder = GetLocalPath("Estimate");
            }
            return mCostFolder;
        }
    }

    private string mPCFFolder;
    public string PCFFolder
    {
        get
        {
            if (mPCFFolder == null)
            {
                mPCFFolder = GetLocalPath("PCF");
            }
            return mPCFFolder;
        }
    }

    private string mIFCFolder;
    public string IFCFolder
    {
        get
        {
            if(mIFCFolder == null)
            {
                mIFCFolder = GetLocalPath("IFC");
            }
            return mIFCFolder;
        }
    }

    private string mDWGFolder;
    public string DWGFolder
    {
        get
        {
            if (mDWGFolder == null)
            {
                mDWGFolder = GetLocalPath("DWG");
            }
            return mDWGFolder;
        }
    }
}
