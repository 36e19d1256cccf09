/*
 * Declares shared string constants and one enum, and nothing else: component category names,
 * shape-type tags each followed by the parameter keys for that shape, and a property data-type
 * list. Any code that writes or matches these keys compares the string values, not the
 * identifiers. Renaming a constant is therefore harmless, but editing a value changes the key
 * itself.
 */
namespace SyleVia.IFCManager
{
    /// <summary>
    /// Category names, one constant per component kind; the value is the plain word without the SR_
    /// prefix.
    /// </summary>
    public static class SR_COMPONENT_CONST
    {
        public const string SR_PIPING = "Piping";
        public const string SR_EQUIPMENT = "Equipment";
        public const string SR_NOZZLE = "Nozzle";
        public const string SR_STRUCTURAL = "Structural";
    }

    /// <summary>
    /// Each block opens with a shape-type tag and is followed by the keys for that shape's
    /// parameters. Parameter values drop the SR_ prefix and start with the shape word, so the same
    /// parameter name stays unique across shapes (START_POINT for the cylinder, DUCT_STARTPOINT for
    /// the duct).
    /// </summary>
    public static class SR_GRAPHIC_CONST
    {
        /// <summary>
        /// Layer and colour keys carry no shape prefix, so they are shared by every shape block
        /// below.
        /// </summary>
        public const string SR_GRAPHIC_LAYER = "LAYER";
        public const string SR_GRAPHIC_COLOR = "COLOR";

        public const string SR_CYLINDER = "ST_CYLINDER";
        public const string SR_CYLINDER_STARTPOINT = "START_POINT";
        public const string SR_CYLINDER_ENDPOINT = "END_POINT";
        public const string SR_CYLINDER_RADIUS = "RADIUS";

        /// <summary>
        /// Torus tube size is given as a start and an end radius, plus start and end points, along
        /// with the centre, normal, start axis and angles.
        /// </summary>
        public const string SR_TORUS = "SR_TORUS";
        public const string SR_TORUS_CENTERPOINT = "TORUS_CENTERPOINT";
        public const string SR_TORUS_RADIUS = "TORUS_RADIUS";
        public const string SR_TORUS_NORMAL = "TORUS_NORMAL";
        public const string SR_TORUS_STARTAXIS = "TORUS_STARTAXIS";
        public const string SR_TORUS_STARTANGLLE = "TORUS_STARTANGLLE";
        public const string SR_TORUS_SWEEPNGLLE = "TORUS_SWEEPNGLLE";
        public const string SR_TORUS_TUBESTARTRADIUS = "TORUS_TUBESTARTRADIUS";
        public const string SR_TORUS_TUBEENDRADIUS = "TORUS_TUBEENDRADIUS";
        public const string SR_TORUS_TUBESTARTPOINT = "TORUS_TUBESTARTPOINT";
        public const string SR_TORUS_TUBEENDPOINT = "TORUS_TUBEENDPOINT";

        /// <summary>
        /// Cone parameters pair each end point with its own radius, plus an offset vector.
        /// </summary>
        public const string SR_CONE = "SR_CONE";
        public const string SR_CONE_BASEPOINT = "CONE_BASEPOINT";
        public const string SR_CONE_BASERADIUS = "CONE_BASERADIUS";
        public const string SR_CONE_APEXPOINT = "CONE_APEXPOINT";
        public const string SR_CONE_APEXRADIUS = "CONE_APEXRADIUS";
        public const string SR_CONE_OFFSETVEC = "CONE_OFFSETVEC";

        /// <summary>
        /// Same centre, normal, axis and angle keys as the torus, but the tube section is a width
        /// and a height at each end instead of a radius.
        /// </summary>
        public const string SR_RTORUS = "SR_RTORUS";
        public const string SR_RTORUS_CENTERPOINT = "RTORUS_CENTERPOINT";
        public const string SR_RTORUS_RADIUS = "RTORUS_RADIUS";
        public const string SR_RTORUS_NORMAL = "RTORUS_NORMAL";
        public const string SR_RTORUS_STARTAXIS = "RTORUS_STARTAXIS";
        public const string SR_RTORUS_STARTANGLE = "RTORUS_STARTANGLE";
        public const string SR_RTORUS_SWEEPANGLE = "RTORUS_SWEEPANGLE";
        public const string SR_RTORUS_TUBESTARTWIDTH = "RTORUS_TUBESTARTWIDTH";
        public const string SR_RTORUS_TUBESTARTHEIGHT = "RTORUS_TUBESTARTHEIGHT";
        public const string SR_RTORUS_TUBEENDWIDTH = "RTORUS_TUBEENDWIDTH";
        public const string SR_RTORUS_TUBEENDHEIGHT = "RTORUS_TUBEENDHEIGHT";

        /// <summary>
        /// Keys pair each end point with a direction vector and add one radius shared by both ends.
        /// </summary>
        public const string SR_MITEREDCYLINDER = "SR_MITEREDCYLINDER";
        public const string SR_MITEREDCYLINDER_STARTPOINT = "MITEREDCYLINDER_STARTPOINT";
        public const string SR_MITEREDCYLINDER_ENDPOINT = "MITEREDCYLINDER_ENDPOINT";
        public const string SR_MITEREDCYLINDER_STARTVECTOR = "MITEREDCYLINDER_STARTVECTOR";
        public const string SR_MITEREDCYLINDER_ENDVECTOR = "MITEREDCYLINDER_ENDVECTOR";
        public const string SR_MITEREDCYLINDER_RADIUS = "MITEREDCYLINDER_RADIUS";

        /// <summary>
        /// Base and top each have their own width and length, so top and base are described
        /// separately, alongside offset and reference vectors.
        /// </summary>
        public const string SR_BOX = "SR_BOX";
        public const string SR_BOX_BASEPOINT = "BOX_BASEPOINT";
        public const string SR_BOX_BASEWIDTH = "BOX_BASEWIDTH";
        public const string SR_BOX_BASELENGTH = "BOX_BASELENGTH";
        public const string SR_BOX_TOPPOINT = "BOX_TOPPOINT";
        public const string SR_BOX_TOPWIDTH = "BOX_TOPWIDTH";
        public const string SR_BOX_TOPLENGTH = "BOX_TOPLENGTH";
        public const string SR_BOX_OFFSETVEC = "BOX_OFFSETVEC";
        public const string SR_BOX_REFVEC = "BOX_REFVEC";

        public const string SR_SPHERE = "SR_SPHERE";
        public const string SR_SPHERE_CENTERPOINT = "SPHERE_CENTERPOINT";
        public const string SR_SPHERE_NORMAL = "SPHERE_NORMAL";
        public const string SR_SPHERE_RADIUS = "SPHERE_RADIUS";

        /// <summary>
        /// Adds a height and a dome-type key to the sphere's centre, normal and radius keys.
        /// </summary>
        public const string SR_DOME = "SR_DOME";
        public const string SR_DOME_CENTERPOINT = "DOME_CENTERPOINT";
        public const string SR_DOME_NORMAL = "DOME_NORMAL";
        public const string SR_DOME_RADIUS = "DOME_RADIUS";
        public const string SR_DOME_HEIGHT = "DOME_HEIGHT";
        public const string SR_DOME_DOMETYPE = "DOME_DOMETYPE";

        /// <summary>
        /// Bolt keys are an insertion spot, a direction vector, a stem length, a radius and a draw
        /// style.
        /// </summary>
        public const string SR_BOLT = "SR_BOLT";
        public const string SR_BOLT_INSPOT = "BOLT_INSPOT";
        public const string SR_BOLT_DIRVEC = "BOLT_DIRVEC";
        public const string SR_BOLT_STEMLENGTH = "BOLT_STEMLENGTH";
        public const string SR_BOLT_DRAWSTYLE = "BOLT_DRAWSTYLE";
        public const string SR_BOLT_RADIUS = "BOLT_RADIUS";

        /// <summary>
        /// Repad keys hold both an outer radius and a hole radius, plus thickness, axial vector and
        /// radial length.
        /// </summary>
        public const string SR_REPAD = "SR_REPAD";
        public const string SR_REPAD_CENTER = "REPAD_CENTER";
        public const string SR_REPAD_NORMAL = "REPAD_NORMAL";
        public const string SR_REPAD_RADIUS = "REPAD_RADIUS";
        public const string SR_REPAD_HOLERADIUS = "REPAD_HOLERADIUS";
        public const string SR_REPAD_AXIALVEC = "REPAD_AXIALVEC";
        public const string SR_REPAD_RADIALLEN = "REPAD_RADIALLEN";
        public const string SR_REPAD_THICKNESS = "REPAD_THICKNESS";
        public const string SR_REPAD_NDENSITY = "REPAD_NDENSITY";
        public const string SR_REPAD_DRAWSTYLE = "REPAD_DRAWSTYLE";

        public const string SR_SQ2RD = "SR_SQ2RD";
        public const string SR_SQ2RD_STARTPT = "SQ2RD_STARTPT";
        public const string SR_SQ2RD_ENDPT = "SQ2RD_ENDPT";
        public const string SR_SQ2RD_BASEVEC = "SQ2RD_BASEVEC";
        public const string SR_SQ2RD_RADIUS = "SQ2RD_RADIUS";
        public const string SR_SQ2RD_REFVEC = "SQ2RD_REFVEC";
        public const string SR_SQ2RD_GEOMTYPE = "SQ2RD_GEOMTYPE";
        public const string SR_SQ2RD_HEIGHT = "SQ2RD_HEIGHT";
        public const string SR_SQ2RD_WIDTH = "SQ2RD_WIDTH";

        /// <summary>
        /// Start width and height are stored under DUCT_WIDTH and DUCT_HEIGHT, with separate end
        /// width and end height keys.
        /// </summary>
        public const string SR_DUCT = "SR_DUCT";
        public const string SR_DUCT_STARTPOINT = "DUCT_STARTPOINT";
        public const string SR_DUCT_ENDPOINT = "DUCT_ENDPOINT";
        public const string SR_DUCT_WIDTH = "DUCT_WIDTH";
        public const string SR_DUCT_HEIGHT = "DUCT_HEIGHT";
        public const string SR_DUCT_ENDWIDTH = "DUCT_ENDWIDTH";
        public const string SR_DUCT_ENDHEIGHT = "DUCT_ENDHEIGHT";
        public const string SR_DUCT_REFVEC = "DUCT_REFVEC";
        public const string SR_DUCT_STARTVEC = "DUCT_STARTVEC";
        public const string SR_DUCT_ENDVEC = "DUCT_ENDVEC";

        /// <summary>
        /// These two tags have no parameter keys here, and their values end in "ED" unlike the
        /// identifiers.
        /// </summary>
        public const string SR_EXTRUDE = "SR_EXTRUDED";
        public const string SR_REVOLVE = "SR_REVOLVED";
    }

    /// <summary>
    /// Members have no explicit values, so they number from zero in order (SR_DT_Double is 0,
    /// SR_DT_Color is 6). Inserting or reordering members changes those numbers for any stored or
    /// compared integer.
    /// </summary>
    public enum SR_PropertyType
    {
        SR_DT_Double,   // e.g. 0.5
        SR_DT_Int,      // e.g. 1000
        SR_DT_Short,    // e.g. Inch
        SR_DT_Point3D,  // e.g. 100 230 0
        SR_DT_Vector3D, // e.g. 1 0 0
        SR_DT_String,   // e.g. S-PIPING-P-1001
        SR_DT_Color     // e.g. Red, Green, Blue
    };
}
