/*
 * Maps an entity type name to a new instance of the matching class, one of five, through an exact,
 * case-sensitive string switch.
 */
using Autodesk.AutoCAD.Geometry;

public static class PSHelper
{
    public static IPSBaseCEntity CreatePSObject(string shapeName)
    {
        // Stays null for any other name, including a null name, because the switch has no default
        // case.
        IPSBaseCEntity psObject = null;

        switch (shapeName)
        {
            case "KS_SHAPE":
                psObject = new DEC_KS_SHAPE();
                break;

            case "KS_ARCSHAPE":
                psObject = new DEC_KS_ARCSHAPE();
                break;

            case "KS_PLATE":
                psObject = new DEC_KS_PLATE();
                break;

            case "KS_BOLT":
                psObject = new DEC_KS_BOLT();
                break;

            case "KS_BENDSHAPE":
                psObject = new DEC_KS_BENDSHAPE();
                break;
        }

        return psObject;
    }
}
