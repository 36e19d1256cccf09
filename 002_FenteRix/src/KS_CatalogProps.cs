using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;

/// <summary>
/// Catalogue properties of one structural entity, read from the "label = value" lines of its
/// listing and kept as xdata strings under the PSProps application.
/// </summary>
public class KS_CatalogProps
{
    /// <summary>
    /// Listing label and property name pairs; labels not in the listing are left out.
    /// </summary>
    private static readonly string[,] mLabels = new string[,]
    {
        { "Name of Part", "PartName" },
        { "Bezeichnung", "Bezeichnung" },
        { "PositionNumber", "PositionNumber" },
        { "Familyclass", "Familyclass" },
        { "Displayclass", "Displayclass" },
        { "Areaclass", "Areaclass" },
        { "Katalog", "Katalog" },
        { "Key", "Key" },
        { "Name", "Name" },
        { "DimSystem", "DimSystem" }
    };

    private Dictionary<string, string> mProps;

    public KS_CatalogProps(string data)
    {
        mProps = new Dictionary<string, string>();
        for (int i = 0; i < mLabels.GetLength(0); i++)
        {
            // The label must start its line, so "Familyclass" does not match "GroupFamilyclass".
            Match match = Regex.Match(data, @"^\s*" + mLabels[i, 0] + @"\s*=\s*(.*?)\s*$", RegexOptions.Multiline);
            if (match.Success && match.Groups[1].Value.Length > 0)
            {
                mProps[mLabels[i, 1]] = match.Groups[1].Value;
            }
        }
    }

    /// <summary>
    /// "Name of Part", else a bolt's "Bezeichnung", else "Name"; empty when none is listed.
    /// </summary>
    public string PartName
    {
        get
        {
            string name;
            if (mProps.TryGetValue("PartName", out name) || mProps.TryGetValue("Bezeichnung", out name) || mProps.TryGetValue("Name", out name))
                return name;
            return string.Empty;
        }
    }

    public CompPropsCollection ToCompPropsCollection()
    {
        CompPropsCollection props = new CompPropsCollection();
        foreach (KeyValuePair<string, string> kvp in mProps)
        {
            props.AddCompProps(new CompProps
            {
                Name = kvp.Key,
                AppName = PSConst.KS_APPNAME,
                DxfType = (int)DxfCode.ExtendedDataAsciiString,
                Value = kvp.Value
            });
        }
        return props;
    }
}
