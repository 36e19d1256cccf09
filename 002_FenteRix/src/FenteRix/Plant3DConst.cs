/*
 * Collects the Plant 3D part class names, property names and layer prefix used when mapping
 * components to Plant 3D; they are plain string constants, so their exact spelling and case are
 * what any comparison sees.
 */
namespace FenteRix
{
    public static class Plant3DConst
    {
        //Component values
        public const string P3DPART_PIPE = "Pipe";
        public const string P3DPART_ELBOW = "ElbowPart";
        public const string P3DPART_FLANGE = "Flange";
        public const string P3DPART_VALVE = "Valve";
        public const string P3DPART_TEE = "Tee";
        public const string P3DPART_REDUCER = "Reducer";
        public const string P3DPART_JOINT_BUTTWELD = "Buttweld";
        public const string P3DPART_JOINT_FLANGED = "Flanged";
        public const string P3DPART_JOINT_BOLTSET = "BoltSet";

        public const string P3D_PROP_ND = "NominalDiameter";
        public const string P3D_PROP_FACING = "Facing";
        public const string P3D_PROP_PRESSURECLS = "PressureClass";

        public const string P3D_LAYERPREFIX = "P3D_";
    }
}
