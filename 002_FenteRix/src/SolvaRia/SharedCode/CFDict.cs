/*
 * Provides two helpers for property data: PropertyListReader returns one named string list from
 * the JSON file at SolidRevivePath.PropListFile, and PropSchema describes a property, with
 * ReadPropSchema building one in memory.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;


namespace SolvaRia.SharedCode
{
    public class PropertyListReader
    {

        public List<string> ReadPropertyList(string listName)
        {
            // The whole file is read and parsed on every call, with nothing cached; a missing file
            // or invalid JSON throws to the caller.
            string jsonString = File.ReadAllText(SolidRevivePath.PropListFile);
            var dicList = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(jsonString);
            // The file must be a JSON object whose values are string arrays; an absent list name
            // gives an empty list, not null.
            if (dicList.ContainsKey(listName))
               return dicList[listName];

            return new List<string>();
        }
    }

    public class PropSchema
    {
        public string GUID { get; set; } = "";
        public string Name { get; set; } = "";
        public string Display { get; set; } = "";
        public string Description { get; set; } = "";
        public string Type { get; set; } = "";
        public string Category { get; set; } = "";
        public String Position { get; set; } = "";
        public string Unit { get; set; } = "";

        public string CompType { get; set; } = "";

        public bool Enabled { get; set; }

        /// <summary>
        /// Reads nothing from disk: Name, Display and Description all take the given name, and
        /// every call draws a new random GUID.
        /// </summary>
        public static PropSchema ReadPropSchema(string compTyp, string name)
        {
            return new PropSchema
            {
                Name = name,
                CompType = compTyp,
                Display = name,
                Description = name,
                GUID = Guid.NewGuid().ToString(),
            };
        }
    }
}
