/*
 * Holds one component to be exported: its type, class, name, insertion point, the shape
 * descriptions that make up its graphics and its named properties. Every member can be set
 * directly or through the full constructor, which stores the given references as they are.
 */
using System.Collections.Generic;
namespace SyleVia.IFCManager
{
    public class SR_Component
    {
        public string Type { get; set; }
        public string Class { get; set; }
        public string Name { get; set; }
        public SR_Point3D InsPoint { get; set; }
        public List<SR_Graphic> Graphics { get; set; }

        /// <summary>
        /// False both when Graphics was never set and when the list is empty, so callers can test
        /// this before iterating.
        /// </summary>
        public bool HasGraphics => Graphics is null ? false : Graphics.Count > 0;

        public Dictionary<string, SR_Property> Properties { get; set; }

        public SR_Component() { }
        public SR_Component(string type,string @class,string name, SR_Point3D insPoint,List<SR_Graphic> graphics, Dictionary<string, SR_Property> properties)
        {
            Type = type;
            Class = @class;
            Name = name;
            InsPoint = insPoint;
            Graphics = graphics;
            Properties = properties;
        }
    }
}
