using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Placement of one printed object: the origin and X/Y axis directions read from its "Coordinates
/// of Object Entity Coordinate System" block.
/// </summary>
public class KS_CompMatrix
{
	public Point3d Origin { get; set; }
	public Vector3d XAxis { get; set; }
	public Vector3d YAxis { get; set; }

    /// <summary>
    /// The printout text must contain Origin, Xaxis and Yaxis lines; a missing line gives an empty
    /// match group, and converting that empty text throws.
    /// </summary>
    public KS_CompMatrix(string data)
	{
		//Origin, X and Y-axis
		ExtractCoordinates(data);
	}

	/// <summary>
	/// Only the angle between the X and Y axes is used, turned about world Z at the world origin,
	/// so the printed origin and axis directions are ignored.
	/// </summary>
	public Matrix3d RotationMatWorking()
	{
		Vector3d xNormal=this.XAxis.GetNormal();
		Vector3d yNormal=this.YAxis.GetNormal();
		return  Matrix3d.Rotation(xNormal.GetAngleTo(yNormal), Vector3d.ZAxis,Point3d.Origin);
	}

	/// <summary>
	/// Rows 0 to 2 of the upper 3x3 block are each scaled to unit length, while the translation
	/// column and the bottom row are kept. A zero row stays zero because GetNormal returns a zero
	/// vector unchanged.
	/// </summary>
	public static void RemoveScaling(ref Matrix3d mx)
	{
		List<Vector3d> columns=new List<Vector3d>();

		for (int i = 0; i < 3; i++)
		{
			Vector3d column= new Vector3d(mx[i,0],mx[i,1],mx[i,2]);
			column=column.GetNormal();
			columns.Add(column);

		}

		mx=new Matrix3d(new double[] {columns[0].X,columns[0].Y,columns[0].Z,mx[0,3],
										columns[1].X,columns[1].Y,columns[1].Z,mx[1,3],
										columns[2].X,columns[2].Y,columns[2].Z,mx[2,3],
										mx[3,0],mx[3,1],mx[3,2],mx[3,3]});
		
	}

	/// <summary>
	/// Maps world axes onto the object's normalized axes at its origin. Z is X cross Y, so swapping
	/// X and Y in the printout flips the Z direction.
	/// </summary>
	public Matrix3d RotationMatOriginal()
	{
		Vector3d xNormal = XAxis.GetNormal();
		Vector3d yNormal = YAxis.GetNormal();
		Vector3d zNormal = xNormal.CrossProduct(yNormal);
		zNormal = zNormal.GetNormal();
		//Operation "Align" Transform "CoordinateSystem"
		return Matrix3d.AlignCoordinateSystem(Point3d.Origin,Vector3d.XAxis,Vector3d.YAxis,Vector3d.ZAxis,
							Origin, xNormal, yNormal, zNormal);
	}

	/// <summary>
	/// Where the printed X and Y axes are not quite perpendicular, the first alignment is not
	/// orthogonal with uniform scale. It is then rebuilt from cross products, keeping Z and making
	/// the new X and Y perpendicular to it.
	/// </summary>
	public Matrix3d RotationMat()
	{
		Vector3d xNormal=XAxis.GetNormal();
		Vector3d yNormal=YAxis.GetNormal();
		Vector3d zNormal=xNormal.CrossProduct(yNormal).GetNormal();
		Matrix3d transform=Matrix3d.AlignCoordinateSystem(Point3d.Origin,Vector3d.XAxis,Vector3d.YAxis,Vector3d.ZAxis,Origin, xNormal, yNormal, zNormal);

		if(!transform.IsUniscaledOrtho())
		{
			// These cross products keep their length but are not normalized again, so they have
			// unit length only when the vectors crossed are perpendicular unit vectors.
			xNormal=yNormal.CrossProduct(zNormal);
			yNormal=zNormal.CrossProduct(xNormal);
			zNormal=xNormal.CrossProduct(yNormal);
			transform=Matrix3d.AlignCoordinateSystem(Point3d.Origin,Vector3d.XAxis,Vector3d.YAxis,Vector3d.ZAxis,Origin, xNormal, yNormal, zNormal);
		}
		return transform;
	}

	/// <summary>
	/// Same rotation as RotationMatOriginal, placed at newOrg rather than at the printed origin.
	/// </summary>
	public Matrix3d RotationMat(Point3d newOrg)
	{
		Vector3d xNormal = XAxis.GetNormal();
		Vector3d yNormal = YAxis.GetNormal();
		Vector3d zNormal = xNormal.CrossProduct(yNormal);
		zNormal = zNormal.GetNormal();
		//Operation "Align" Transform "CoordinateSystem"
		return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
							newOrg, xNormal, yNormal, zNormal);
	}

	/// <summary>
	/// The offset is added to the origin in world coordinates, not along the object's axes. For
	/// example, origin (164,4000,6000) with disZ=-201.5 gives (164,4000,5798.5).
	/// </summary>
	public Matrix3d RotationMat(double disX,double disY,double disZ)
	{
		Vector3d xNormal = XAxis.GetNormal();
		Vector3d yNormal = YAxis.GetNormal();
		Vector3d zNormal = xNormal.CrossProduct(yNormal);
		zNormal = zNormal.GetNormal();
		Point3d displacedPt=new Point3d(Origin.X+disX, Origin.Y+disY, Origin.Z+disZ);
		//Operation "Align" Transform "CoordinateSystem"
		return Matrix3d.AlignCoordinateSystem(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis,
							displacedPt, xNormal, yNormal, zNormal);
	}

	/// <summary>
    /// Extracts coordinates from the data string.
    /// </summary>
    /// <param name="data">The data string containing coordinates.</param>
    private void ExtractCoordinates(string data)
    {
        // Regular expressions to match the coordinate labels and their values
        Regex originRegex = new Regex(@"Origin\s+X=\s*([\d\.-]+)\s+Y=\s*([\d\.-]+)\s+Z=\s*([\d\.-]+)");
        // The Xaxis and Yaxis labels are written in mixed case. Only the first match is used, so
        // these patterns must not also match the lines printed under CutPlane.
        Regex xAxisRegex = new Regex(@"Xaxis\s+X=\s*([\d\.-]+)\s+Y=\s*([\d\.-]+)\s+Z=\s*([\d\.-]+)");
        Regex yAxisRegex = new Regex(@"Yaxis\s+X=\s*([\d\.-]+)\s+Y=\s*([\d\.-]+)\s+Z=\s*([\d\.-]+)");

        // Match the regex patterns against the data string
        Match originMatch = originRegex.Match(data);
        Match xAxisMatch = xAxisRegex.Match(data);
        Match yAxisMatch = yAxisRegex.Match(data);

        // Extract and assign the coordinates to the Origin, XAxis, and YAxis properties
        Origin = new Point3d(
            Convert.ToDouble(originMatch.Groups[1].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(originMatch.Groups[2].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(originMatch.Groups[3].Value, CultureInfo.InvariantCulture)
        );

        // Axis values are parsed with the invariant culture, so a dot is the decimal separator
        // whatever the machine locale is.
        XAxis = new Vector3d(
            Convert.ToDouble(xAxisMatch.Groups[1].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(xAxisMatch.Groups[2].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(xAxisMatch.Groups[3].Value, CultureInfo.InvariantCulture)
        );

        YAxis = new Vector3d(
            Convert.ToDouble(yAxisMatch.Groups[1].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(yAxisMatch.Groups[2].Value, CultureInfo.InvariantCulture),
            Convert.ToDouble(yAxisMatch.Groups[3].Value, CultureInfo.InvariantCulture)
        );
    }
}

/// <summary>
/// One outline vertex in profile coordinates. In the printout, bulge -0.414214 is the tangent of a
/// quarter of a 90 degree arc, so it marks a fillet running clockwise.
/// </summary>
public class DECPolyVertex
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Bulge { get; set; }

    public DECPolyVertex(double x, double y, double bulge)
    {
        X = x;
        Y = y;
        Bulge = bulge;
    }
}

public class DECPolygon
{
    public List<DECPolyVertex> Vertices { get; set; }

    public DECPolygon(List<DECPolyVertex> vertices)
    {
        Vertices = vertices;
    }
}

public class ACADPolygon
{
    public Point2d Point { get; set; }
    public double Bulge { get; set; }

    public ACADPolygon()
    {
        
    }
}


/// <summary>
/// A cut plane is printed either as a point and a normal, or as XLine rows, as in the samples
/// below.
/// </summary>
public class DEC_CutPlane
{
    //CutPlane No. 2
    //Point on CutPlane
    //   X= 2498.5000 Y=  833.0000 Z=  279.0000 Flag=0
    //Normal Vector Of Cutplane X=-1 Y=0 Z=0
    public string Name { get; set; }
    public double X { get; set; }
    public Point3d Point { get; set; }
    public Vector3d Normal { get; set; }


    public DEC_CutPlane()
    {
    	
    }

    //CutPlane No. 1
    // XLine X= 29502.37 Y=  0        Z=  0
    // XLine X=-1        Y=  2.003738 Z=  0

    //CutPlane No. 4
    // Point on CutPlane
    //	X= 5982.5000 Y=  777.6941 Z=  765.5000 Flag=0
    // NormalVector of Cutplane
    //	X=    0.0000 Y=   -0.9991 Z=   -0.0431 

    //CutPlane No. 3
    // Point on CutPlane
    //	X= 8965.5000 Y= 31422.3803 Z=  -10.0000 Flag=0
    // XLine X=-1 Y=2.003738 Z=0
}
