/*
 * Adds or removes an application entry named SR_APExportApp under Applications in the current
 * user's AutoCAD product registry key. The entry's LOADER value points at this assembly's own
 * file. RegisterApp opens the existing entry or creates it, then overwrites its four values;
 * UnregisterApp deletes it.
 */
using Autodesk.AutoCAD.DatabaseServices;

using MIC = Microsoft.Win32;
using System.Reflection;
using Microsoft.Win32;

#pragma warning disable CA1416
namespace JalbeZo
{
    public class SRRegisterApp
    {
        const string APP_NAME = "SR_APExportApp";

        public static void RegisterApp()
        {
            // The product root key and its Applications subkey must already exist: OpenSubKey
            // returns null for a missing key, and the next call on it throws.
            string RootKey = HostApplicationServices.Current.UserRegistryProductRootKey;
            using MIC.RegistryKey rootKey = MIC.Registry.CurrentUser.OpenSubKey(RootKey);
            using MIC.RegistryKey mAppsKey = rootKey.OpenSubKey("Applications", true);

            bool bFound = false;
            // The scan compares names exactly and case-sensitively, so only an entry spelled
            // exactly SR_APExportApp is reopened for writing.
            foreach (string subKeyName in mAppsKey.GetSubKeyNames())
            {
                if (subKeyName.Equals(APP_NAME))
                {
                    bFound = true;
                    break;
                }
            }

            string loaderPath = Assembly.GetExecutingAssembly().Location;

            MIC.RegistryKey acadApp;
            if (bFound)
            {
                acadApp = mAppsKey.OpenSubKey(APP_NAME, true);
            }
            else
            {
                acadApp = mAppsKey.CreateSubKey(APP_NAME);
            }

            try
            {
                // Values are written over any existing ones, and the finally closes the entry key
                // even if a write throws.
                acadApp.SetValue("DESCRIPTION", APP_NAME, RegistryValueKind.String);
                acadApp.SetValue("LOADCTRLS", 14, RegistryValueKind.DWord);
                acadApp.SetValue("LOADER", loaderPath, RegistryValueKind.String);
                acadApp.SetValue("MANAGED", 1, RegistryValueKind.DWord);
            }
            finally
            {
                acadApp.Close();
            }

            mAppsKey.Close();
        }

        public static void UnregisterApp()
        {
            string RootKey = HostApplicationServices.Current.UserRegistryProductRootKey;

            using MIC.RegistryKey rootKey = MIC.Registry.CurrentUser.OpenSubKey(RootKey);
            using MIC.RegistryKey mAppsKey = rootKey.OpenSubKey("Applications", true);
            // Removes the entry together with all of its values; a missing entry is no error.
            mAppsKey.DeleteSubKeyTree(APP_NAME, false);
            mAppsKey.Close();
        }

    }
}
