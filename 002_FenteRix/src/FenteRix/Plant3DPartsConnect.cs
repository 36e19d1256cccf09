using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.DataLinks;

namespace FenteRix
{
    public partial class Plant3DParts
    {
        /// <summary>
        /// Records in the project data that the joint's port ("S1" or "S2") meets the part, as a
        /// "P3dPartConnectionRelationship" between the joint row (role named by the port) and the
        /// part row (role "Part"). An end without a project row is left unconnected.
        /// </summary>
        private static void ConnectParts(ObjectId part, ObjectId joint, string port)
        {
            try
            {
                DataLinksManager dlm = Plant3DObjects.DLM;
                int partRowId = dlm.FindAcPpRowId(part);
                int jointRowId = dlm.FindAcPpRowId(joint);
                if (partRowId > 0 && jointRowId > 0)
                {
                    dlm.Relate("P3dPartConnectionRelationship", port, jointRowId, "Part", partRowId);
                }
            }
            catch (System.Exception ex)
            {
                Plant3DObjects.ED.WriteMessage("Error: Exception while connecting parts.\n");
                Plant3DObjects.ED.WriteMessage(ex.Message);
            }
        }
    }
}
