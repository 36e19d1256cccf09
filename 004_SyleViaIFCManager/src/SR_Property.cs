namespace SyleVia.IFCManager
{
    /// <summary>
    /// Class for a property object
    /// </summary>
    public class SR_Property
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Value of the property
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Data type of the property
        /// </summary>
        public SR_PropertyType Type { get; set; }
        /// <summary>
        /// Assigned group name. For revit this is the name of the group within instance parameters
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public SR_Property() { }
        /// <summary>
        /// Constructor to create the class based on its properties
        /// </summary>
        /// <param name="name"> Name of the property </param>
        /// <param name="value"> Value of the property </param>
        /// <param name="type"> Data type of the property </param>
        /// <param name="groupName"> Assigned group name. For revit this is the name of the group within instance parameters </param>
        public SR_Property(string name, object value, SR_PropertyType type, string groupName)
        {
            // Every argument is stored as given; a null name, value or group name is not rejected.
            Name = name;
            Value = value;
            Type = type;
            GroupName = groupName;
        }
    }

    /// <summary>
    /// Geometry-level counterpart of SR_Property without a group name; SR_Graphic keys these by
    /// property name.
    /// </summary>
    public class SR_GeomProperty
    {
        /// <summary>
        /// Name of the property
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Value of the property
        /// </summary>
        public object Value { get; set; }
        /// <summary>
        /// Data type of the property
        /// </summary>
        public SR_PropertyType Type { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public SR_GeomProperty() { }
        /// <summary>
        /// Constructor to create the class based on its properties
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="type">Data type of the property</param>
        /// <param name="value">Value of the property</param>
        public SR_GeomProperty(string name, SR_PropertyType type, object value)
        {
            // Note that the parameter order differs from SR_Property: type comes before value
            // here.
            Name = name;
            Value = value;
            Type = type;
        }
    }
}
