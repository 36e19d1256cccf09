using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace MoldExportUI.ViewModel
{
    /// <summary>
    /// One drawing's estimate, read from the .cost file that SRCostCalculatorBatch writes: five
    /// lines "CompType: X, Converted: n, Failed: n, Cost: c". A row has the header's 14 fields, the
    /// same number as the total row that CostManagerAggregator writes.
    /// </summary>
    public class CostManager
    {
        static readonly string[] CompTypes = { "Piping", "Equipment", "Nozzle", "NoGroup", "Structural" };

        private string mDrawing;
        private Dictionary<string, string[]> mCosts = new Dictionary<string, string[]>();

        public CostManager(string drawing, string costFile)
        {
            mDrawing = drawing;
            foreach (var line in File.ReadAllLines(costFile))
            {
                // "CompType: Piping, Converted: 2, Failed: 0, Cost: 5" gives Piping -> 2, 0, 5.
                var values = Array.ConvertAll(line.Split(new[] { ", " }, StringSplitOptions.None), f => f.Substring(f.IndexOf(':') + 1).Trim());
                if (values.Length == 4)
                    mCosts[values[0]] = new[] { values[1], values[2], values[3] };
            }
        }

        public static string GetFormmatedHeader(string delimiter)
        {
            var fields = new List<string> { "Drawing", "Folder" };
            foreach (var compType in CompTypes)
            {
                fields.Add(compType);
                fields.Add(compType + " Cost");
            }
            fields.Add("Failed");
            fields.Add("Total Cost");
            return string.Join(delimiter, fields) + "\n";
        }

        public string GetFormmatedData(string delimiter)
        {
            var fields = new List<string> { Path.GetFileName(mDrawing), Path.GetDirectoryName(mDrawing) };
            int failed = 0;
            foreach (var compType in CompTypes)
            {
                fields.Add(Value(compType, 0));
                fields.Add(Cost(compType).ToString(CultureInfo.InvariantCulture));
                failed += int.Parse(Value(compType, 1));
            }
            fields.Add(failed.ToString());
            fields.Add(GetTotalCost().ToString(CultureInfo.InvariantCulture));
            // The CSV is read back by a plain split on the delimiter, so it is taken out of names.
            return string.Join(delimiter, fields.ConvertAll(f => f.Replace(delimiter, " ")));
        }

        public double GetTotalCost()
        {
            double total = 0;
            foreach (var compType in CompTypes)
                total += Cost(compType);
            return total;
        }

        private string Value(string compType, int index) => mCosts.TryGetValue(compType, out var values) ? values[index] : "0";

        /// <summary>The plug-in writes the cost in the machine's culture.</summary>
        private double Cost(string compType) => double.Parse(Value(compType, 2), CultureInfo.CurrentCulture);
    }
}
