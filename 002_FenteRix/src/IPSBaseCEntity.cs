/*
 * Declares the contract for a structural component built from a data string and an entity, plus
 * constants naming structural shape types and the application whose xdata marks them.
 */
using Autodesk.AutoCAD.DatabaseServices;

public interface IPSBaseCEntity
{
    string PSTYPE { get; }
    string DebugClassData { get; }
    bool IsMirrored { get; }
    KS_CompMatrix CompMatrix { get; }
    CompPropsCollection Properties { get; }
    int Initialize(string data,Entity entity);
    ObjectIdCollection DrawMe(Database db, Entity actual);
}

public static class PSConst
{
    public const string KS_SHAPE = "KS_SHAPE";
    public const string KS_ARCSHAPE = "KS_ARCSHAPE";
    public const string KS_PLATE = "KS_PLATE";
    public const string KS_BOLT = "KS_BOLT";
    public const string KS_BENDSHAPE = "KS_BENDSHAPE";
    public const string KS_PREFIX = "KS_";
    public const string KS_PROSTRUCTURE = "ProStructure";
    /// <summary>
    /// GetCompType in SR_CompGroup treats any entity with xdata under this application name as
    /// Structural, unless it also carries AT_COMP or AT_EQP xdata.
    /// </summary>
    public const string KS_APPNAME = "PSProps";
}
