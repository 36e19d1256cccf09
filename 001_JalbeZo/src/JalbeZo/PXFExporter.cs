using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using FenteRix;
using SolvaRia.SharedCode;

namespace JalbeZo
{
    /// <summary>
    /// Converts a PXF file to one PCF file. The PXF file holds a group code and its value on
    /// alternate lines; group code 0 starts a record, and each record is one PXFComp. The class,
    /// shape and end-condition mappings are the ones PCFExporter uses.
    /// </summary>
    public class PXFExporter
    {
        private static PCFMappingLoader mPCFLoader;
        private static StreamWriter mPcfWriter;
        private static Logger mLogger;

        /// <summary>
        /// Writes "&lt;PXF file name&gt;.PCF" into outFolder; an empty outFolder means the PCF folder.
        /// An existing file is replaced. Errors are logged under SyleViaPaths.PXFtoPCFLogFolder.
        /// </summary>
        public static void ConverttoPCF(string pxfFile, string outFolder)
        {
            mLogger = new Logger(Path.Combine(SyleViaPaths.PXFtoPCFLogFolder, $"{DateTime.Now:MM-dd_HH-mm-ss}" + ".txt"));
            mLogger.LogInformation("Processing PXF: " + pxfFile);
            try
            {
                if (mPCFLoader == null)
                {
                    mPCFLoader = new PCFMappingLoader();
                }
                List<PXFComp> comps = ReadPXF(pxfFile);

                // The header takes the first line number and spec found in the components.
                string lineNumber = comps.Select(c => c.LineNumber ?? c.ProcessLine5204)
                    .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? Path.GetFileNameWithoutExtension(pxfFile);
                string specName = comps.Select(c => c.SpecName)
                    .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s)) ?? "CS150";

                string folderPath = string.IsNullOrEmpty(outFolder) ? SyleViaPaths.SRPaths.PCFFolder : outFolder;
                string pcfFile = Path.Combine(folderPath, Path.GetFileNameWithoutExtension(pxfFile) + ".PCF");
                using (mPcfWriter = new StreamWriter(File.Create(pcfFile)))
                {
                    WriteHeader(lineNumber, specName);
                    foreach (PXFComp comp in comps)
                    {
                        WriteComponent(comp, ExportOptions.Hardcoded());
                    }
                }
                mLogger.LogInformation($"PCF File created: {pcfFile} ({comps.Count} components read)");
            }
            catch (Exception ex)
            {
                mLogger.LogError($"PXF conversion failed for {pxfFile}: {ex.Message}");
            }
        }

        /// <summary>
        /// A later value of the same group code in a record replaces the earlier one. A record whose
        /// position or direction does not parse is logged and left out.
        /// </summary>
        private static List<PXFComp> ReadPXF(string pxfFile)
        {
            List<PXFComp> comps = new List<PXFComp>();
            string[] lines = File.ReadAllLines(pxfFile);
            Dictionary<int, string> rec = null;
            for (int i = 0; i <= lines.Length; i += 2)
            {
                int code = (i + 1 < lines.Length) ? int.Parse(lines[i].Trim(), CultureInfo.InvariantCulture) : 0;
                if (code != 0)
                {
                    if (rec != null) rec[code] = lines[i + 1].Trim();
                    continue;
                }
                // Group code 0 (or the end of the file) closes the record before it.
                if (rec != null && rec.Count > 0)
                {
                    try
                    {
                        comps.Add(new PXFComp(rec));
                    }
                    catch (FormatException ex)
                    {
                        mLogger.LogError($"Component skipped near line {i}: {ex.Message}");
                    }
                }
                rec = new Dictionary<int, string>();
            }
            return comps;
        }

        private static void WritetoPCFFile(string txt)
        {
            mPcfWriter.WriteLine(txt);
        }

        /// <summary>
        /// Same header as PCFExporter.WriteHeader: units from the drawing's project type.
        /// </summary>
        private static void WriteHeader(string lineNumber, string specName)
        {
            bool imperial = APDocData.ReadProjectType() == APDocData.PROJECT_UNIT_IMPERIAL;
            string len = imperial ? "INCH" : "MM";
            WritetoPCFFile("ISOGEN-FILES  ISOGEN.FLS");
            WritetoPCFFile("UNITS-BORE  " + len);
            WritetoPCFFile("UNITS-CO-ORDS  " + len);
            WritetoPCFFile("UNITS-WEIGHT  " + (imperial ? "LBS" : "KG"));
            WritetoPCFFile("UNITS-BOLT-LENGTH  " + len);
            WritetoPCFFile("UNITS-BOLT-DIA  " + len);
            WritetoPCFFile("PIPELINE-REFERENCE " + lineNumber);
            WritetoPCFFile("PIPING-SPEC " + specName);
        }

        /// <summary>
        /// Follows PCFExporter.WriteComponent; the tag (UCI) is the component GUID (2006).
        /// </summary>
        private static void WriteComponent(PXFComp comp, ExportOptions options)
        {
            if (comp.ClassName == null)
            {
                mLogger.LogError("Class Name not found for component [" + comp.CompGUID + "]");
                return;
            }
            string pcfCompType = mPCFLoader.GetClass2Type(comp.ClassName);
            if (pcfCompType == null)
            {
                mLogger.LogError("Class mapping not found for class [" + comp.ClassName + "]");
                return;
            }
            string shapeKey = mPCFLoader.GetClass2SKey(comp.ClassName);
            bool forcedConc = options.ForceConcentricForEccentricReducers
                && string.Equals(pcfCompType, "REDUCER-ECCENTRIC", StringComparison.OrdinalIgnoreCase);
            if (forcedConc)
            {
                pcfCompType = "REDUCER-CONCENTRIC";
                shapeKey = "RC"; // Reducer Concentric
            }

            WritetoPCFFile("");
            WritetoPCFFile(pcfCompType);
            List<PXFPointData> pts = comp.PointData;
            switch (pcfCompType)
            {
                case "ELBOW":
                case "VALVE-ANGLE":
                    pts.ForEach(pt => WritePoint("END-POINT", pt, comp));
                    WriteCenterPt(comp);
                    break;
                case "BOLT":
                    if (pts.Count > 0) WritePoint("END-POINT", pts[0], null);
                    break;
                case "SUPPORT":
                    pts.ForEach(pt => WritePoint("END-POINT", pt, null));
                    break;
                case "OLET":
                    if (pts.Count > 0) WritePoint("CENTRE-POINT", pts[0], comp);
                    if (pts.Count > 1) WritePoint("BRANCH1-POINT", pts[1], comp);
                    break;
                default:
                    pts.ForEach(pt => WritePoint("END-POINT", pt, comp));
                    break;
            }

            if (shapeKey != null)
                WritetoPCFFile("  SKEY  " + shapeKey);
            WritetoPCFFile("  PIPING-SPEC  " + comp.SpecName);
            if (forcedConc && !string.IsNullOrWhiteSpace(options.EccAsConcNote))
                WritetoPCFFile("  DESCRIPTION  " + options.EccAsConcNote);
            WritetoPCFFile("  UCI  " + comp.CompGUID);
        }

        /// <summary>
        /// Without a component only the position is written (bolts, supports). The bore is the
        /// port's nominal (3002), else the component's (2040/5040).
        /// </summary>
        private static void WritePoint(string label, PXFPointData pt, PXFComp comp)
        {
            Point3d p = pt.EndPoint;
            string s = string.Format(CultureInfo.InvariantCulture, "  {0}  {1:F4}  {2:F4}  {3:F4}", label, p.X, p.Y, p.Z);
            if (comp != null)
            {
                s += string.Format(CultureInfo.InvariantCulture, "  {0:F4}", pt.NominalSize > 0 ? pt.NominalSize : comp.NominalDia);
                string pcfEndCond = mPCFLoader.GetEndCond4SKey(pt.ResolvedEndType);
                if (pcfEndCond != null)
                    s += "  " + pcfEndCond;
            }
            WritetoPCFFile(s);
        }

        /// <summary>
        /// The centre point is where the axes of the first two ports meet (port directions 3016).
        /// </summary>
        private static void WriteCenterPt(PXFComp comp)
        {
            List<PXFPointData> pts = comp.PointData;
            if (pts.Count < 2 || pts[0].PortDir == null || pts[1].PortDir == null)
            {
                mLogger.LogError("Port directions missing, no centre point for [" + comp.CompGUID + "]");
                return;
            }
            Vector3d d1 = pts[0].PortDir.Value;
            Vector3d d2 = pts[1].PortDir.Value;
            Vector3d w = pts[0].EndPoint - pts[1].EndPoint;
            double a = d1.DotProduct(d1), b = d1.DotProduct(d2), c = d2.DotProduct(d2);
            double den = a * c - b * b;
            if (den <= 1e-9 * a * c)
            {
                mLogger.LogError("Parallel port directions, no centre point for [" + comp.CompGUID + "]");
                return;
            }
            Point3d cp = pts[0].EndPoint + d1 * ((b * d2.DotProduct(w) - c * d1.DotProduct(w)) / den);
            WritetoPCFFile(string.Format(CultureInfo.InvariantCulture, "  CENTRE-POINT  {0:F4}  {1:F4}  {2:F4}", cp.X, cp.Y, cp.Z));
        }
    }
}
