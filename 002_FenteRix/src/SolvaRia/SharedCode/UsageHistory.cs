/*
 * Records one usage entry: a log text, a unit count, an operation name and a timestamp.
 */
using System;

namespace SolvaRia.SharedCode
{
    public class UsageHistory
    {
        public string LogString { get; set; }

        public int NoOfUnits { get; set; }
        public string OpName { get; set; }

        public DateTime Timestamp { get; set; }
    }
   
}
