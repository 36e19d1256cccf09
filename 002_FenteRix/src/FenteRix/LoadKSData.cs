using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace FenteRix
{
    /// <summary>
    /// Reads back the entity listings that ListAllKSEntities printed into the command-line log.
    /// </summary>
    public static class LoadKSData
    {
        /// <summary>
        /// Returns the text between "Entity Start h" and "Entity End h" for each handle h, keyed by
        /// the upper-case handle; a handle listed again replaces the earlier listing. The log is
        /// opened shared because the CAD session may still be writing to it.
        /// </summary>
        public static Dictionary<string, ShapeData> ReadFileAndExtractData(string logFile)
        {
            Dictionary<string, ShapeData> data = new Dictionary<string, ShapeData>();
            Regex startRegex = new Regex(@"Entity Start\s+(\S+)");
            Regex endRegex = new Regex(@"Entity End\s+(\S+)");
            string handle = null;
            StringBuilder text = new StringBuilder();

            using (StreamReader reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    Match startMatch = startRegex.Match(line);
                    if (startMatch.Success)
                    {
                        handle = startMatch.Groups[1].Value.ToUpper();
                        text.Clear();
                        continue;
                    }
                    Match endMatch = endRegex.Match(line);
                    if (handle != null && endMatch.Success && endMatch.Groups[1].Value.ToUpper() == handle)
                    {
                        data[handle] = new ShapeData(text.ToString());
                        handle = null;
                        continue;
                    }
                    if (handle != null)
                        text.AppendLine(line);
                }
            }
            return data;
        }
    }
}
