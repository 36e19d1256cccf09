using Autodesk.AutoCAD.DatabaseServices;
using System;

/// <summary>
/// Searches 1001 application groups for a 1000 string equal to propName and returns the entry after
/// it, unless that entry is a 1002 control string. Returns null when nothing matches.
/// </summary>
public static class XDataReader
{
   public static object ReadxDataProperty(TypedValue[] data, string appName, string propName)
   {
        object val = null;
        foreach (var item in data)
        {
            if (item.TypeCode == 1001 && item.Value.ToString() == appName)
            {
                // IndexOf finds the first equal TypedValue, so a repeated application name
                // restarts at its first occurrence.
                var startIndex = Array.IndexOf(data, item) + 1;
                // The scan stops at the next application's group, so a property missing here is
                // not read from another application.
                for (int i = startIndex; i < data.Length && data[i].TypeCode != 1001; i++)
                {
                    if (data[i].TypeCode == 1000 && (string)data[i].Value == propName)
                    {
                        // A propName that is the last entry has no value after it.
                        if (i + 1 < data.Length && data[i + 1].TypeCode != 1002)
                        {
                            val = data[i + 1].Value;
                            break;
                        }
                    }
                }
            }

        }

        return val;
   }
}
