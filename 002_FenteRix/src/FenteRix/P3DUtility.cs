/*
 * Reads Plant 3D xdata. GetGroupData turns one application's xdata into key/value strings.
 * GetEntityGroupXData finds the group that holds an entity and returns the xdata of that group's
 * block reference.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;


namespace FenteRix
{
    public class P3DUtility
    {
		// Function to read data from datasegment
		public static Dictionary<string,string> GetGroupData(TypedValue[] data, string groupName)
		{
			Dictionary<string, string> retGroupData = new Dictionary<string, string>();

			string key = null;
			string value = null;

			bool foundGroup = false;
			bool readnextPair = true;

			// Iterate through the Result Buffer
			foreach (TypedValue tv in data)
			{
				// A 1001 code starts a new application section; only strings inside the section
				// named groupName are collected.
				if (tv.TypeCode == 1001) // Check if it's an application name
				{
					if (tv.Value.ToString() == groupName)
					{
						foundGroup = true;
					}
					else
					{
						foundGroup = false;
					}
				}
				else if (foundGroup)
				{
					if (tv.TypeCode == 1000) // String value
					{
						// Strings alternate key then value; a "}" control string makes the next
						// string a key again.
						if (readnextPair)
						{
							key = tv.Value.ToString();
							readnextPair = false;
						}
						else
						{
							value = tv.Value.ToString();
						}
					}
					else if (tv.TypeCode == 1002 && tv.Value.ToString() == "}")
					{
						// End of a pair, next string is a key
						readnextPair = true;
					}
					// For example, AT_PROJCOMP, "{", "LINENUMBER", "100", "}" stores
					// LINENUMBER=100 and then resets. A repeated key overwrites the earlier value.
					if (key != null && value != null)
					{
						retGroupData[key] = value;
						key = null; value = null;readnextPair = true;
					}
				}
			}
			return retGroupData;
		}

		/// <summary>
		/// Returns null for ObjectId.Null and when no group holding a block reference is found.
		/// </summary>
		public static ResultBuffer GetEntityGroupXData(ObjectId objID)
		{
			if (objID != ObjectId.Null)
			{
				Transaction trans = Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction();
				using (trans)
				{
					// Groups register as persistent reactors on their member entities, so this is
					// how the entity's groups are found.
					foreach (ObjectId tmp in trans.GetObject(objID, OpenMode.ForRead).GetPersistentReactorIds())
					{
						DBObject entRead = trans.GetObject(tmp, OpenMode.ForRead);
						if (entRead is Group)
						{
							foreach (ObjectId tmp2 in (entRead as Group).GetAllEntityIds())
							{
								DBObject brentRead = trans.GetObject(tmp2, OpenMode.ForRead);
								if(brentRead is BlockReference)
								{
									// The first block reference in the first such group wins; the
									// using block disposes the transaction on this path as well.
									return brentRead.XData;
								}
							}
						}
					}
					trans.Commit();
				}
				return null;
			}
			return null;
		}
    }
}
