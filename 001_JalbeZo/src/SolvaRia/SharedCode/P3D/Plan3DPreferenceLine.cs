using System.Collections.Generic;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.PlantInstance;

namespace SolvaRia.SharedCode.P3D
{
    /// <summary>
    /// What CreateLineNumber did to the project's line groups.
    /// </summary>
    public enum PreferenceResult
    {
        kNothingtoChange,
        kLineNumberCreated
    }

    public partial class Plan3DPreference
    {
        /// <summary>
        /// Adds a P3dLineGroup row tagged with the line number unless the project has one; the
        /// properties, when given, fill the new row as Plant3DProjObj.CreateLineRelation does.
        /// </summary>
        public static PreferenceResult CreateLineNumber(string lineNumber, Dictionary<string, object> lineProps)
        {
            DataLinksManager dlm = PlantApplication.CurrentProject.ProjectParts["Piping"].DataLinksManager;
            PnPTable dbTable = dlm.GetPnPDatabase().Tables["P3dLineGroup"];
            string dbQry = string.Format("\"Tag\"='{0}'", (lineNumber ?? string.Empty).Replace("'", "''"));
            if (dbTable.Select(dbQry).Length > 0)
                return PreferenceResult.kNothingtoChange;

            PnPRow newRow = dbTable.NewRow();
            newRow["Tag"] = lineNumber;
            foreach (var kvp in lineProps ?? new Dictionary<string, object>())
            {
                newRow[kvp.Key] = kvp.Value;
            }
            dbTable.Rows.Add(newRow);
            return PreferenceResult.kLineNumberCreated;
        }
    }
}
