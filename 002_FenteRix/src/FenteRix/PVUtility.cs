using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System;
using static Autodesk.AutoCAD.EditorInput.Editor;

namespace FenteRix
{
public static class PVUtility
{
	public static string PointToStr(string ptName, Point3d pt)
	{
		// The numbers use current-culture formatting.
		return ptName + " = (" + pt.X.ToString () + ", " + pt.Y.ToString () + ", " + pt.Z.ToString () + ")";
	}

	public static string VectorToStr(string ptName, Vector3d vt)
	{
		return ptName + " = (" + vt.X.ToString () + ", " + vt.Y.ToString () + ", " + vt.Z.ToString () + ")";
	}

	public static string VartoStr(string varName, object varValue)
	{
		return varName + " = " + varValue.ToString ();
	}

	// Function to parse both fraction and decimal strings into double
	public static double ParseFractionString(string s)
	{
		s = s.Trim();

		// Try to parse as a double directly (e.g., 18.6)
		if (double.TryParse(s, out double result))
		{
			return result;
		}

		// Handle mixed fractions (e.g., 1+3/4)
		string[] parts = s.Split('+');
		// "1+3/4" gives 1 + 0.75 = 1.75. A part that does not parse makes double.Parse throw.
		if (parts.Length == 2)
		{
			double wholeNumber = double.Parse(parts[0]);
			double fraction = ParseFraction(parts[1]);
			return wholeNumber + fraction;
		}

		// Handle simple fractions (e.g., 3/4)
		if (parts.Length == 1)
		{
			string[] fractionParts = s.Split('/');
			if (fractionParts.Length == 2)
			{
				double numerator = double.Parse(fractionParts[0]);
				double denominator = double.Parse(fractionParts[1]);
				// The division is done in double, so a zero denominator yields infinity or NaN
				// rather than an exception.
				return numerator / denominator;
			}
		}

		// If it fails to parse both, throw a format exception
		throw new FormatException("Invalid format");
	}

	// Helper function to parse fraction parts
	private static double ParseFraction(string fractionPart)
	{
		string[] parts = fractionPart.Split('/');
		if (parts.Length == 2)
		{
			double numerator = double.Parse(parts[0]);
			double denominator = double.Parse(parts[1]);
			return numerator / denominator;
		}
		throw new FormatException("Invalid fraction format");
	}


}
}
