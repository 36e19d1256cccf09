 /*
  * Writes cost text for one drawing: GLogger clears the drawing's old .cost file and returns a
  * logger whose LogCost calls append to it.
  */
 using System;
using System.IO;

public class CostLogger
{
    private string mCostFilePath;

    // private constructor

    private CostLogger(string logFilePath)
    {
        mCostFilePath = logFilePath;

    }

    public void LogCost(string data)
    {
        try
        {
            File.AppendAllText(mCostFilePath, data);
        }
        catch (Autodesk.AutoCAD.Runtime.Exception ex)
        {
            Console.WriteLine("Failed to log: " + ex.Message);
        }
    }

    public static CostLogger GLogger(string dwgName)
    {
        // Only the file name without extension is kept, so Plant1.dwg from any folder maps to
        // Plant1.cost in the cost folder.
        string costFilePath = Path.Combine(SyleViaPaths.SRPaths.CostFolder, Path.GetFileNameWithoutExtension(dwgName) + ".cost");
        if(File.Exists(costFilePath))
            File.Delete(costFilePath);

        return new CostLogger(costFilePath);
    }
}
