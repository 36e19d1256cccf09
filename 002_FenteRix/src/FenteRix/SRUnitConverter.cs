/*
 * Converts a length between inches, millimetres and metres, choosing the formula by the
 * upper-cased input and output unit codes. For example, getValueinOutUnits(2, "in", "mm") returns
 * 50.8, and 1500 from "MM" to "M" returns 1.5. Equal codes return the value unchanged, even for a
 * code it cannot convert, such as "FT" to "ft". Any other pair throws ArgumentException.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices.Core; // Required for Application object
using Autodesk.AutoCAD.EditorInput; // Required for Editor
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

// To Convert Decode Group Coordinates to current Drawing Units
namespace FenteRix
{
    public class SRUnitConverter
    {
        // Convert inches to millimeters
        private static double InchesToMillimeters(double inches)
        {
            // One inch is exactly 25.4 mm.
            return inches * 25.4;
        }

        // Convert inches to meters
        private static double InchesToMeters(double inches)
        {
            return inches * 0.0254;
        }

        // Convert millimeters to inches
        private static double MillimetersToInches(double millimeters)
        {
            return millimeters / 25.4;
        }

        // Convert millimeters to meters
        private static double MillimetersToMeters(double millimeters)
        {
            return millimeters / 1000.0;
        }

        // Convert meters to inches
        private static double MetersToInches(double meters)
        {
            // One metre divided by 0.0254 gives about 39.37 inches.
            return meters / 0.0254;
        }

        // Convert meters to millimeters
        private static double MetersToMillimeters(double meters)
        {
            return meters * 1000.0;
        }

        public static double getValueinOutUnits(double inVal ,string inUnit, string outUnit)
        { 
            // A null unit string throws here, before any comparison.
            inUnit = inUnit.ToUpperInvariant();
            outUnit= outUnit.ToUpperInvariant();

            if (inUnit == outUnit)
            {
                return inVal;
            }

            switch (inUnit)
            {
                case "IN":
                    switch (outUnit)
                    {
                        case "MM":
                            return InchesToMillimeters(inVal);
                        case "M":
                            return InchesToMeters(inVal);
                    }
                    // An inner switch with no matching output unit reaches this break and falls to
                    // the throw below.
                    break;

                case "MM":
                    switch (outUnit)
                    {
                        case "IN":
                            return MillimetersToInches(inVal);
                        case "M":
                            return MillimetersToMeters(inVal);
                    }
                    break;

                case "M":
                    switch (outUnit)
                    {
                        case "IN":
                            return MetersToInches(inVal);
                        case "MM":
                            return MetersToMillimeters(inVal);
                    }
                    break;
            }
             throw new ArgumentException("Invalid unit conversion");
        }
    }
}
