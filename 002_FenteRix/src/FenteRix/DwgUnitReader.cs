/*
 * Maps the active drawing's INSUNITS value to the unit codes "IN", "MM" or "M" that the unit
 * converter accepts; it needs an open active document.
 */
using Autodesk.AutoCAD.ApplicationServices.Core; // Required for Application object
using Autodesk.AutoCAD.EditorInput; // Required for Editor

namespace FenteRix
{
    public class DwgUnitReader
    {
        public static string ReadCurrentDrawingUnits()
        {
            // Inches is the fallback, so a drawing in feet or centimetres still returns "IN".
            string retVal = "IN";

            // Get the active document
            Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Read the current drawing units system variable
            switch (doc.Database.Insunits)
            {
                case Autodesk.AutoCAD.DatabaseServices.UnitsValue.Inches:
                    retVal = "IN";
                    break;

                case Autodesk.AutoCAD.DatabaseServices.UnitsValue.Millimeters:
                    retVal = "MM";
                    break;

                case Autodesk.AutoCAD.DatabaseServices.UnitsValue.Meters:
                    retVal = "M";
                    break;

                // Unsupported units only print a warning and keep the "IN" fallback.
                default:
                    doc.Editor.WriteMessage("\nThe drawing has an unknown or unsupported unit.");
                    break;
            }
            return retVal;
        }
    }
}
