/// <summary>
/// Holds the shared constants of the add-in: component type results, the registered application
/// names whose xdata marks piping, equipment and nozzle blocks, group and layer names, data file
/// names, status codes, DXF group codes and curve type numbers for extruded and revolved profiles.
/// Code elsewhere compares against these values as exact strings or numbers, so changing one
/// changes every match that relies on it.
/// </summary>
public static class DEC_AP_CONST
{
    public const string APP_FOLDER_SOLID_REVIVE = "SolidRevive";

    public const string AT_CYLINDER = "AT_CYLINDER";
    public const string AT_MITEREDCYLINDER = "AT_MITEREDCYLINDER";
    public const string AT_TORUS = "AT_TORUS";
    public const string AT_RTORUS = "AT_RTORUS";
    public const string AT_CONE = "AT_CONE";
    public const string AT_BOX = "AT_BOX";
    public const string AT_SPHERE = "AT_SPHERE";
    public const string AT_DOME = "AT_DOME";
    public const string AT_BOLT = "AT_BOLT";
    public const string AT_REPAD = "AT_REPAD";
    public const string AT_SQ2RD = "AT_SQ2RD";
    public const string AT_DUCT = "AT_DUCT";
    public const string AT_EXTRUDE = "AT_EXTRUDED";
    public const string AT_REVOLVE = "AT_REVOLVED";

    public const string AT_APP_GRP = "AT_GRP";
    public const string AT_APP_GRP_NAME = "GN";
    public const string AT_APP_GRP_XDHANDLE = "MN";

    /// <summary>
    /// Compared case-insensitively as a prefix of an entity's runtime class name, this tells block
    /// references apart from the other members of a group.
    /// </summary>
    public const string AT_BLOCKREFERENCE = "AcDbBlockReference";

    /// <summary>
    /// GetCompType in SR_CompGroup returns Piping, Equipment, Nozzle or Structural, or an empty
    /// string when no known xdata is found.
    /// </summary>
    public const string AT_PIPING = "Piping";
    public const string AT_EQUIPMENT = "Equipment";
    public const string AT_NOZZLE= "Nozzle";
    public const string AT_STRUCTURAL = "Structural";
    public const string AT_NOGROUP = "NoGroup";

    /// <summary>
    /// The presence of xdata under these application names decides the type: AT_COMP means piping,
    /// AT_EQP means equipment, and AT_EQP together with AT_PORT_NAMES means nozzle.
    /// </summary>
    public const string AT_COMP_APP = "AT_COMP";
    public const string AT_EQP_APP = "AT_EQP";
    public const string AT_NOZZLE_PORT_APP = "AT_PORT_NAMES";

    public const string AT_EQP_APP_PROP_INSPOINT = "LOCPT";

    public const string DUMMYBLOCK = "PVDummy";

    public const string PVE_DEF_LAYER = "BAPDefault";

    public const string AT_DATAPREFIX = "AT_";
    /// <summary>
    /// PV_DATAPREFIX and SR_DATAPREFIX hold the same text, so a group-name check against either
    /// matches the same names.
    /// </summary>
    public const string PV_DATAPREFIX = "SR_";
    public const string SR_DATAPREFIX = "SR_";

    public const string PV_APTOPVMAPPING = "APtoPVMapping.JSON";
    public const string PV_APTOPVCOSTTEMPLATE = "CostEstimatorTemplate.xlsx";

    public const int PV_FAIL = 0;
    public const int PV_SUCCESS = 1;

    //DXF Codes
    public const int ACAD_kDxfReal = 40;
    /// <summary>
    /// Standard DXF group codes: 1000, 1001 and 1002 are the extended-data string, registered
    /// application name and control string, 100 is the subclass marker and 8 the layer name.
    /// </summary>
    public const int ACAD_kDxfXCoord = 10;
    public const int ACAD_kDxfXReal = 140;
    public const int ACAD_kDxfXInt16 = 170;
    public const int ACAD_kDxfLayerName = 8;
    public const int ACAD_kDxfInt32 = 90;
    public const int ACAD_kDxfInt8 = 280;
    public const int ACAD_kDxfSubclass = 100;
    public const int ACAD_kDxfXdAsciiString = 1000;
    public const int ACAD_kDxfRegAppName = 1001;
    public const int ACAD_kDxfXdControlString = 1002;

    public const int EXTRUDE_POLYLINE = 49;
    public const int EXTRUDE_ARC3D = 51;
    public const int EXTRUDE_ELLIP3D = 4;
    public const int EXTRUDE_LINESED3D = 53;

    /// <summary>
    /// Each REVOLVE value equals the EXTRUDE value for the same profile kind, so both sets classify
    /// curves the same way.
    /// </summary>
    public const int REVOLVE_POLYLINE = 49;
    public const int REVOLVE_ARC3D = 51;
    public const int REVOLVE_ELLIP3D = 4;
    public const int REVOLVE_LINESED3D = 53;
}
