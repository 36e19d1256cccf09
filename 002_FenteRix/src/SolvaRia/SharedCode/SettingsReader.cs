/*
 * Loads a JSON settings file once at construction and resolves keys inside its SettingFiles object
 * to file names.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace SolvaRia.SharedCode
{
    public class SettingsReader
    {
        private JObject settings;

        // Constructor to load the JSON file
        public SettingsReader(string jsonFilePath)
        {
            // Checking first makes a missing file raise FileNotFoundException carrying the path;
            // invalid JSON then throws from JObject.Parse.
            if (!File.Exists(jsonFilePath))
            {
                throw new FileNotFoundException("JSON file not found.", jsonFilePath);
            }

            // Load and parse the JSON file
            string jsonContent = File.ReadAllText(jsonFilePath);
            settings = JObject.Parse(jsonContent);
        }

        public string GetFileName(string key)
        {
            if (settings == null)
            {
                throw new InvalidOperationException("Settings file not loaded.");
            }

            // Both the section name and the key are matched case-sensitively.
            JToken settingFiles = settings["SettingFiles"];
            if (settingFiles == null)
            {
                throw new KeyNotFoundException("SettingFiles section not found.");
            }

            var fileName = settingFiles[key];
            if (fileName == null)
            {
                throw new KeyNotFoundException($"Key '{key}' not found.");
            }

            // For a string value, ToString gives its text without quotes.
            return fileName.ToString();
        }
    }
}
