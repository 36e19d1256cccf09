using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

public static class PSReaderHelper
{
    /// <summary>
    /// Anything other than exactly three comma-separated values returns the origin, which looks the
    /// same as a real (0,0,0). A value that is not a number throws.
    /// </summary>
    public static Autodesk.AutoCAD.Geometry.Point3d ExtractPoint3d(string pointString)
    {
        string[] coordinates = pointString.Split(',');
        if (coordinates.Length == 3)
        {
            double x = double.Parse(coordinates[0], CultureInfo.InvariantCulture);
            double y = double.Parse(coordinates[1], CultureInfo.InvariantCulture);
            double z = double.Parse(coordinates[2], CultureInfo.InvariantCulture);
            return new Autodesk.AutoCAD.Geometry.Point3d(x, y, z);
        }
        else
        {
            // Handle error or return a default value if needed
            return Autodesk.AutoCAD.Geometry.Point3d.Origin; // Default value (0, 0, 0)
        }
    }
    private static List<DEC_CutPlane> ParseCutPlanes(string data)
    {
        var cutPlanes = new List<DEC_CutPlane>();

        // A label printed alone on its line takes the values on the line below it.
        var lines = Regex.Replace(data, @"(Point on CutPlane|NormalVector of Cutplane)[ \t]*\r?\n", "$1 ").Split('\n');
        DEC_CutPlane currentPlane = null;
        foreach (var line in lines)
        {
            // Each "CutPlane No." line closes the plane before it. Point and normal lines that
            // come before the first header hit a null currentPlane and throw.
            if (line.Contains("CutPlane No."))
            {
                // push it on to the stack
                if (currentPlane != null)
                {
                    cutPlanes.Add(currentPlane);
                }
                // add a new one
                currentPlane = new DEC_CutPlane { Name = $"CutPlane {cutPlanes.Count + 1}" };
            }
            else if (line.Contains("Point on CutPlane"))
            {
                // Example: Point on CutPlane= 21000.000 0.000 0.000
                // or: Point on CutPlane X= 164.0000 Y= 4000.0000 Z= 5798.5000 Flag=0
                string[] parts = line.Split(new char[] { ' ', '\t', '=', '\r', 'X', 'Y', 'Z' }, StringSplitOptions.RemoveEmptyEntries);
                // The three words of the label come first.
                double X = double.Parse(parts[3], CultureInfo.InvariantCulture);
                double Y = double.Parse(parts[4], CultureInfo.InvariantCulture);
                double Z = double.Parse(parts[5], CultureInfo.InvariantCulture);
                currentPlane.Point = new Autodesk.AutoCAD.Geometry.Point3d(X, Y, Z);
            }
            else if (line.Contains("NormalVector of Cutplane"))
           {
                var chars = new char[] { ' ', '\t', '=', '\r', 'X', 'Y', 'Z' };
                string[] parts = line.Split(chars, StringSplitOptions.RemoveEmptyEntries);
                // The three words of the label come first.
                double X = double.Parse(parts[3], CultureInfo.InvariantCulture);
                double Y = double.Parse(parts[4], CultureInfo.InvariantCulture);
                double Z = double.Parse(parts[5], CultureInfo.InvariantCulture);
                currentPlane.Normal = new Autodesk.AutoCAD.Geometry.Vector3d(X, Y, Z);
            }
            else
            {
                // Ignore other Med entries
            }
        }
        // The last plane has no following header, so it is added here.
        if (currentPlane != null)
        {
            cutPlanes.Add(currentPlane);
        }
        return cutPlanes;
    }

    public static string FindLatestLogFile(string fullDwgFilePath, string logFolderPath)
    {
        // Get the file name without the extension
        string fileName = System.IO.Path.GetFileNameWithoutExtension(fullDwgFilePath);

        // Create the search pattern
        string searchPattern = fileName + "_*.log";

        // Get all matching log files
        string[] logFiles = System.IO.Directory.GetFiles(logFolderPath, searchPattern);

        if (logFiles.Length == 0)
        {
            Console.WriteLine("No log files found for " + fileName + " in the specified folder.");
            return null;
        }

        // Order the log files by CreationTime in descending order and get the first one
        var latestLogFile = logFiles.OrderByDescending(f => new System.IO.FileInfo(f).CreationTime).FirstOrDefault();

        // Output the result
        if (latestLogFile != null)
        {
            Console.WriteLine("Latest log file found: " + latestLogFile);
            return latestLogFile;
        }
        else
        {
            Console.WriteLine("Error finding the latest log file.");
            return null;
        }
    }

    public static bool ContainsMirroredLine(string multilineString)
    {
        string[] lines = multilineString.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

        foreach (var line in lines)
        {
            // The match is case-sensitive and can be found anywhere in a line.
            if (line.Contains("Object is mirrored"))
            {
                return true;
            }
        }

        return false;
    }

}
