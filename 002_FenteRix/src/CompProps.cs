using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using SolvaRia.SharedCode;

public class CompProps
{
    public string Name { get; set; }  // Property name
    public string AppName { get; set; }  // Application name
    public int DxfType { get; set; }  // DXF type code (e.g., 1000 for string, 1040 for double, 1010 for point, etc.)
    public object Value { get; set; } // Property value
}

// Represents a collection of component properties grouped by application names.
// This class allows for dynamic collection of properties that can be queried based on application name.
public class CompPropsCollection
{
    private List<CompProps> propsList;

    public CompPropsCollection()
    {
        propsList = new List<CompProps>();
    }

    /// <summary>
    /// Adds a new component property to the collection.
    /// </summary>
    /// <param name="compProps">The component property to be added.</param>
    public void AddCompProps(CompProps compProps)
    {
        propsList.Add(compProps);
    }

    /// <summary>
    /// Retrieves unique application names from the collection.
    /// </summary>
    /// <returns>A list of unique application names present in the collection.</returns>
    public List<string> GetUniqueAppNames()
    {
        return propsList.Select(cp => cp.AppName).Distinct().ToList();
    }

    /// <summary>
    /// Retrieves component properties filtered by application name.
    /// </summary>
    /// <param name="appName">The application name to filter the component properties.</param>
    /// <returns>A list of component properties that match the specified application name.</returns>
    public List<CompProps> GetCompPropsByAppName(string appName)
    {
        return propsList.Where(cp => cp.AppName == appName).ToList();
    }

    /// <summary>
    /// Builds one xdata block per application name: a 1001 entry with the name, then for each
    /// property a "{" control string, its name as a 1000 string, its value under its own DXF code,
    /// and a closing "}". The order of names follows first appearance in the list.
    /// </summary>
    public ResultBuffer XData
    {
        get
        {
            ResultBuffer resBuff = null;

            if (propsList != null)
            {
                var allAppNames = GetUniqueAppNames();
                resBuff = new ResultBuffer();
                foreach (var appN in allAppNames)
                {
                    var allProps = GetCompPropsByAppName(appN);

                    //Add Application start code
                    resBuff.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appN));

                    foreach (var prop in allProps)
                    {
                        resBuff.Add(new TypedValue((int)DxfCode.ExtendedDataControlString, "{"));
                        resBuff.Add(new TypedValue((int)DxfCode.ExtendedDataAsciiString, prop.Name));
                        // The value must match the DXF code stored in DxfType (for example a
                        // double for 1040, a Point3d for 1010), or the resulting xdata cannot be
                        // written to an entity.
                        resBuff.Add(new TypedValue(prop.DxfType, prop.Value));
                        resBuff.Add(new TypedValue((int)DxfCode.ExtendedDataControlString, "}"));
                    }
                }
            }


            return resBuff;
        }
    }

    /// <summary>
    /// Returns target-named properties: each mapping whose source key ("AppName.PropName") is
    /// present in the xdata is copied under its target name. An empty or null component type gives
    /// an empty dictionary.
    /// </summary>
    public static Dictionary<string, object> GetMappedProps(TypedValue[] xData, string compType)
    {
        Dictionary<string, object> mappedProps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        if (string.IsNullOrEmpty(compType))
        {
            return mappedProps;
        }

        var dictKeyValue = ConvertXDatatoDict(xData);

        var mapingName = PropMapManager.GlobInstance.GetMappingName(compType);
        var allMappings = PropMapManager.GlobInstance.GetMappings(mapingName);

        object val;
        foreach (var mapping in allMappings)
        {
            if(dictKeyValue.TryGetValue(mapping.Source, out val))
            {
                // Add throws if two mappings share the same target name, compared ignoring case.
                mappedProps.Add(mapping.Target, val);
            }
        }
        return mappedProps;
    }

    /// <summary>
    /// Parses the layout written by XData into "AppName.PropName" keys, matched ignoring case. The
    /// first entry after "{" is the name and later entries up to "}" are values, so with more than
    /// one value the last one wins. A later duplicate key overwrites an earlier one.
    /// </summary>
    public static Dictionary<string, object> ConvertXDatatoDict(TypedValue[] values)
    {
        var propDict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        int index = 0;
        int count = values.Length;
        string appName = null;
        while (index < count)
        {
            var propName = string.Empty;
            bool isName = true;
            TypedValue tVal = values[index++];
            // The final entry is never examined, so a trailing 1001 name or an unclosed group at
            // the very end is dropped.
            if (index >= count) break;

            if (tVal.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
            {
                appName = (string)tVal.Value;
            }
            else if (tVal.TypeCode == (int)DxfCode.ExtendedDataControlString)
            {
                tVal = values[index]; //Next 
                while (tVal.TypeCode != (int)DxfCode.ExtendedDataControlString)
                {
                    if (isName == true)
                    {
                        isName = false;
                        propName = appName + '.' + (string)tVal.Value;
                    }
                    else
                    {
                        propDict[propName] = tVal.Value;
                    }
                    index++;
                    if (index >= count)
                        break;
                    tVal = values[index];
                }
                // Steps past the closing "}" so the next loop pass starts at the following group
                // or application name.
                index++; //To avoid the control string
            }
        }
        return propDict;
    }

}
