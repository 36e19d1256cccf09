/*
 * Links a piping part to the line group named by the LINENUMBER entry of a decode group's
 * AT_PROJCOMP xdata. It finds that group by Tag in the P3dLineGroup table or creates it from the
 * decode group's line properties. It then drops every existing line group relation of the part and
 * relates the part to this one group. Any exception is reported through Plant3DObjects.ED, so
 * Initialize must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.ProcessPower.PnP3dObjects;
using Autodesk.ProcessPower.DataLinks;
using Autodesk.ProcessPower.DataObjects;
using Autodesk.ProcessPower.ProjectManager;
using Autodesk.ProcessPower.PlantInstance;
using Autodesk.ProcessPower.P3dProjectParts;

namespace FenteRix
{
    public class Plant3DProjObj
    {
		public static void CreateLineRelation(ObjectId partId, SR_CompGroup decGroup)
		{
			try
			{
				Dictionary<string, string> partData = P3DUtility.GetGroupData(decGroup.XData, "AT_PROJCOMP");
				string lNo = null;

				string tmpStr;
				if (partData.TryGetValue("LINENUMBER", out tmpStr))
					lNo = tmpStr;

				partData.TryGetValue("SERVICE", out tmpStr);

				DataLinksManager dlm = PlantApplication.CurrentProject.ProjectParts["Piping"].DataLinksManager;

				PnPDatabase db = dlm.GetPnPDatabase();

				PnPTable dbTable = db.Tables["P3dLineGroup"];

				// Single quotes are doubled for the filter string, so a tag A'1 becomes
				// "Tag"='A''1'; a missing line number searches for an empty Tag.
				string dbQry = string.Format("\"Tag\"='{0}'", (lNo ?? string.Empty).Replace("'", "''"));
				PnPRow[] rows = dbTable.Select(dbQry);

				int rowLgID = 0;
				// When several rows share the tag, the first row returned is used.
				if (rows.Length > 0)
					rowLgID = rows[0].RowId;

				if (rowLgID == 0)
				{
					// Each property key is used as a column name of the new row.
					Dictionary<string, object> linegrpProps = decGroup.P3DLineProps;
					PnPRow newRow = dbTable.NewRow();
					foreach (var kvp in linegrpProps)
					{
						newRow[kvp.Key] = kvp.Value;
					}
					dbTable.Rows.Add(newRow);
					rowLgID = newRow.RowId;
				}

				// Find the existing linegroup associations of the part; they are removed below.
				int rowPartID = dlm.FindAcPpRowId(partId);
				PnPRow rPart = db.GetRow(rowPartID);
				// If the part already belongs to the target group, that relation is also removed
				// here and then recreated below.
				LinkedList<int> pKeys = dlm.GetRelatedRowIds("P3dLineGroupPartRelationship", "Part", rowPartID, "LineGroup");

				//Unrelate every existing link, so the part ends up in this line group only
				if(pKeys.Count > 0)
				{
					foreach(int rid in pKeys)
					{
						dlm.Unrelate("P3dLineGroupPartRelationship", "LineGroup", rid, "Part", rowPartID);
					}
				}

				// Create a relationship between the Line group and Component
				if (rowLgID > 0 && rowPartID > 0)
				{
					dlm.Relate("P3dLineGroupPartRelationship", "LineGroup", rowLgID, "Part", rowPartID);
				}

            }
			catch(System.Exception ex)
			{
				// Errors are only written to the command line; the method does not rethrow them.
				Plant3DObjects.ED.WriteMessage("\nError: Exception while relating the part to its line group.\n");
				Plant3DObjects.ED.WriteMessage(ex.Message);
			}
        }
    }
}
