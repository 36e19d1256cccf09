/*
 * Reads the attribute mapping tables from APP3DMappings.json, one list of Source-to-Target pairs
 * per component type, and turns their targets into PropSchema entries. Callers normally go through
 * GlobInstance, which creates one shared PropMapManager on first use. GetMappings triggers
 * LoadMappingsFromFile, which loads only while the mappings dictionary is still null.
 * GetMappingName translates a component type such as "piping" into its top-level JSON key, and
 * GetAllProps applies both steps to every type that GetAllCompTypes lists.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using static SolvaRia.SharedCode.PropMapManager;

namespace SolvaRia.SharedCode
{
    /// <summary>
    /// One pair from a mapping array; GetAllProps reads only Target from it.
    /// </summary>
    public class Mapping
    {
        public string Source { get; set; }
        public string Target { get; set; }
    }

    public class PropMapManager
    {
        // we need to keep these value inline with the mapping table / json file 

        public static string PIPING_MAPPING = "PipingAPtoP3D";
        public static string EQUIPMENT_MAPPING = "EquipmentAPtoP3D";
        public static string NOZZLE_MAPPING = "NozzleAPtoP3D";
        public static string LINENUMBER_MAPPING = "LineNumberAPtoP3D";
        public static string STRUCTURAL_MAPPING = "StructuralAPtoP3D";

        /// <summary>
        /// Null until the first GetMappings call; after that it holds one list for each mapping
        /// name found as an array in the file.
        /// </summary>
        private Dictionary<string, List<Mapping>> mappings;

        // Load mappings from a JSON file
        private void LoadMappingsFromFile()
        {
            // Once the dictionary exists the file is never read again, even if that first load
            // found no file or failed partway.
            if (mappings != null) return ;

            string[] mapNames = new string[] 
            { 
                PIPING_MAPPING,
                EQUIPMENT_MAPPING,
                NOZZLE_MAPPING,
                LINENUMBER_MAPPING,
                STRUCTURAL_MAPPING
            };

            // Assigned before the file is read, so a missing file, empty content or parse error
            // leaves an empty dictionary, and GetMappings then returns null for every name.
            mappings = new Dictionary<string, List<Mapping>>();

            var filePath = SolidRevivePath.MappingFile;

            try
            {
                if ( File.Exists(filePath))
                {
                    string jsonContent = File.ReadAllText(filePath);
                    if (!string.IsNullOrWhiteSpace(jsonContent))
                    {
                        JObject jsonObject = JsonConvert.DeserializeObject<JObject>(jsonContent);

                        if (jsonObject != null)
                        {
                            // Clear existing mappings before adding new ones
                            mappings.Clear();

                            // Loop through each mapping name (e.g., "PipingAPtoP3D", "EquipmentAPtoP3D")
                            foreach (var app in mapNames)
                            {
                                // A name missing from the file, or present but not an array, gets
                                // no entry at all rather than an empty list.
                                if (jsonObject[app] is JArray appMappings)
                                {
                                    // Create a list to hold the mapping pairs for this app
                                    var appMappingList = new List<Mapping>();

                                    foreach (var mapping in appMappings)
                                    {
                                        // An entry without Source or Target is skipped, so the
                                        // rest of its array and the later arrays still load.
                                        var source = mapping["Source"]?.ToString();
                                        var target = mapping["Target"]?.ToString();
                                        if (source != null && target != null)
                                            appMappingList.Add(new Mapping { Source = source, Target = target });
                                    }

                                    // Add the list to the mappings dictionary for this app
                                    mappings[app] = appMappingList;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Ignore load errors; the mappings read so far are kept
            }
        }

        public string GetMappingName(string compType)
        {
            var name = compType;
            // Matching ignores case, so "Piping" gives "PipingAPtoP3D". Any other type, such as
            // "valve", comes back unchanged and is then looked up as a mapping name itself, and a
            // null compType throws at ToLower.
            switch ( compType.ToLower() )
            {
                case "piping":
                    name = PIPING_MAPPING;
                    break;
                case "equipment":
                    name = EQUIPMENT_MAPPING;
                    break;
                case "nozzle":
                    name = NOZZLE_MAPPING;
                    break;
                case "linenumber":
                    name = LINENUMBER_MAPPING;
                    break;
                case "structural":
                    name = STRUCTURAL_MAPPING;
                    break;
            }

            return name;
        }

        static PropMapManager msPropMgr = null;

        // Get the instance of PropMapManager
        public static PropMapManager GlobInstance
        { 
            get
            {
                if (msPropMgr == null) msPropMgr = new PropMapManager();
                return msPropMgr;
            }
        }

        // Get mappings for a specific mapping name
        public List<Mapping> GetMappings(string mapName)
        {
            List<Mapping> ret = null;
            LoadMappingsFromFile();
            // TryGetValue leaves ret null when the name has no entry.
            mappings.TryGetValue(mapName, out ret); 

            return ret;
        }

        /// <summary>
        /// Returns a new list on each call; every entry has a matching case in GetMappingName.
        /// </summary>
        public static List<string> GetAllCompTypes()
        {
            return new List<string>
            {
               "piping",
               "equipment",
               "nozzle",
               "linenumber",
               "structural"
            };
        }

        public List<PropSchema> GetAllProps()
        {
            List<PropSchema> props = new List<PropSchema>();

            foreach ( var compType in  GetAllCompTypes() )
            {
                var mapName = GetMappingName(compType);

                List<Mapping> maps = GetMappings(mapName);
                if (maps != null)
                {
                    foreach ( Mapping m in maps)
                    {
                        // Produces one schema per mapping target, in file order; targets are not
                        // deduplicated, so a repeated target yields separate entries, each with
                        // its own new GUID.
                        PropSchema p = PropSchema.ReadPropSchema(compType, m.Target);
                        props.Add(p);
                    }
                }
            }

            return props;
        }
    }
}
