/*
 * Describes one shape by a type string and a dictionary of named geometry values. The IFC builders
 * match on Type and pull each value out by name through GetProperty.
 */
using System.Collections.Generic;
namespace SyleVia.IFCManager
{
    public class SR_Graphic
    {
        public string Type { get; set; }
        public Dictionary<string, SR_GeomProperty> Properties { get; set; }

        public SR_Graphic() { }
        
        /// <summary>
        /// Returns null for a missing key instead of throwing. Properties must already be set,
        /// because the lookup does not check it.
        /// </summary>
        public SR_GeomProperty GetProperty(string propName)
        {
            if (Properties.ContainsKey(propName))
                return Properties[propName];
            return null;
        }

        public SR_Graphic(string type, Dictionary<string, SR_GeomProperty> properties)
        {
            Type = type;
            Properties = properties;
        }
    }
}
