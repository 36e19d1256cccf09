/*
 * Writes the collected cost managers to a new CSV file, one row each, then a row with the sum of
 * their total costs.
 */
using SolvaRia.SharedCode;
using System;
using System.Collections.Generic;

namespace MoldExportUI.ViewModel
{
    public class CostManagerAggregator
    {
        private List<CostManager> mCostMgrList;

        public void Add(CostManager cm)
        {
            if (cm == null)
                return;

            // The list is created on the first non-null add, so it stays null until then.
            if (mCostMgrList == null)
                mCostMgrList = new List<CostManager>();

            mCostMgrList.Add(cm);

        }

        /// <summary>
        /// Save the results in CSV file.
        /// </summary>
        public string SaveResultinCSV()
        {
            double sum = 0;
            // If nothing was added, no file is written and an empty string is returned.
            if (mCostMgrList == null)
                return "";

            // A random name gives each call its own file.
            string newFileName = System.IO.Path.ChangeExtension(System.IO.Path.Combine(SolidRevivePath.CostFolder, System.IO.Path.GetRandomFileName()), ".csv");
            string delimiter = ",";

            System.IO.File.AppendAllText(newFileName, CostManager.GetFormmatedHeader(delimiter));

            foreach (var item in mCostMgrList)
            {
                sum += item.GetTotalCost();

                System.IO.File.AppendAllText(newFileName, item.GetFormmatedData(delimiter) + "\n");
            }

            // Twelve leading commas leave the first twelve columns empty before the label and sum.
            System.IO.File.AppendAllText(newFileName, String.Format(",,,,,,,,,,,,Total Count:, {0}\n", sum));
            return newFileName;

        }
    }
}
