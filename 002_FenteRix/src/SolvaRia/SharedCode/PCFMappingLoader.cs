/*
 * Loads three PCF lookup tables from JSON files in the settings folder when it is constructed,
 * then answers source-to-target lookups from memory. The constructor creates the three
 * dictionaries before it calls LoadMappings. LoadMappings resolves each file name through
 * SolidRevivePath.GetFileNameFromKey and fills one dictionary per file. After that, lookups never
 * touch the disk, and a source missing from its table yields null.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace SolvaRia.SharedCode
{
    public class PCFMappingLoader
    {
        private Dictionary<string, string> _pcfMapClass2SKeyCache;
        private Dictionary<string, string> _pcfMapClass2TypeCache;
        private Dictionary<string, string> _pcfMapEndCond4SKeyCache;

        public PCFMappingLoader()
        {
            _pcfMapClass2SKeyCache = new Dictionary<string, string>();
            _pcfMapClass2TypeCache = new Dictionary<string, string>();
            _pcfMapEndCond4SKeyCache = new Dictionary<string, string>();

            LoadMappings();
        }

        private void LoadMappings()
        {
            var baseFolder = SolidRevivePath.Settings;

            // These key lookups sit outside LoadMapping's try block, so a missing SETTINGSKEY.JSON
            // or a missing key throws out of the constructor.
            string class2skeyfile = SolidRevivePath.GetFileNameFromKey("PCF_MAP_CLASS2SKEY");
            string class2typefile = SolidRevivePath.GetFileNameFromKey("PCF_MAP_CLASS2TYPE");
            string end2skeyfile = SolidRevivePath.GetFileNameFromKey("PCF_MAP_ENDCOND4SKEY");

            // Load mapping files
            LoadMapping( Path.Combine(baseFolder, class2skeyfile), "MAP_CLASS2SKEY", _pcfMapClass2SKeyCache);
            LoadMapping( Path.Combine(baseFolder,class2typefile), "MAP_CLASS2TYPE", _pcfMapClass2TypeCache);
            LoadMapping( Path.Combine(baseFolder,end2skeyfile), "MAP_ENDCOND4SKEY", _pcfMapEndCond4SKeyCache);
        }

        private void LoadMapping(string fileName, string mapName, Dictionary<string, string> cache)
        {
            try
            {
                // Read and parse the JSON file
                string jsonString = File.ReadAllText(fileName);
                // Each file must be a JSON object holding an array under mapName whose items carry
                // Source and Target values.
                JObject jsonObject = JObject.Parse(jsonString);

                // Get the mapping array from the specified mapping name
                JArray mappingArray = (JArray)jsonObject[mapName];

                foreach (var item in mappingArray)
                {
                    JObject mapping = (JObject)item;
                    string source = (string)mapping["Source"];
                    // A repeated Source overwrites the earlier entry, so the last one in the array
                    // wins.
                    string target = (string)mapping["Target"];

                    // Cache the mapping
                    cache[source] = target;
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged: entries cached before it stay, and the remaining files
                // still load.
                Console.WriteLine($"Error loading mapping file {fileName}: {ex.Message}");
            }
        }

        public string GetClass2SKey(string source)
        {
            return GetValue(source, _pcfMapClass2SKeyCache);
        }
        public string GetClass2Type(string source)
        {
            return GetValue(source, _pcfMapClass2TypeCache);
        }
        public string GetEndCond4SKey(string source)
        {
            // A null source returns null here instead of reaching ContainsKey, which throws
            // ArgumentNullException on a null key.
            if ( source == null)  return null;

            return GetValue(source, _pcfMapEndCond4SKeyCache);
        }


        /// <summary>
        /// Returns null rather than throwing when the source is not in the table.
        /// </summary>
        private string GetValue(string source, Dictionary<string, string> cache)
        {
            string ret = null;
            if (cache.ContainsKey(source))
            {
                ret = cache[source];
            }

            return ret;
        }
    }
}
