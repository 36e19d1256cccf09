using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// Shape Coordinates
/// </summary>
public class KS_ShapeCoordinates
{
    // constructor

    /// <summary>
    /// This funciton offset all coordinates by offset x and offset y.  This is primarily used if we need to created
    /// this adjusted solid for DRUCK JOB to conform.. ignores ones withOUT an offset
    /// </summary>
    /// <param name="offX"></param>
    /// <param name="offY"></param>
    public void OffsetPolygon(double offX, double offY) 
    {
        // A zero offset returns before any vertex is touched, so callers can pass the offset
        // through even when none applies.
        if (offX == 0 && offY == 0) return; // nothing to do
        // Only mPolygons is shifted, so this affects shape data only, not plate or cut-plane data
        // in mPolyList. Call it after loading and before GetRegions or GetSolids, because regions
        // are built from the vertices as they stand then.
        for (int i = 0; i < mPolygons.Count; i++) 
        {
            Console.WriteLine($"Polygon {i + 1}:");
            foreach (DECPolyVertex vertex in mPolygons[i].Vertices) 
            {
                // Vertices are changed in place, so calling this twice applies the offset twice.
                vertex.X = vertex.X + offX;
                vertex.Y = vertex.Y + offY;
            }
        }
    }
    List<ACADPolygon> mPolyList;
    List<DECPolygon> mPolygons;

    /// <summary>
    /// Creates a KS shape from list. This is used for the CutPlane
    /// </summary>
    /// <param name="list"></param>
    public KS_ShapeCoordinates(List<ACADPolygon> list) 
    {
        mPolyList = list;
    }

    /// <summary>
    /// Creates a cut plane or 'bevel' plane for a *new* V-Groove item.  These are simply simple plane. 
    /// </summary>
    /// <param name="radius"></param>
    /// <param name="sides"></param>
    public KS_ShapeCoordinates(double radius, int sides)
    {
        // The points lie on a circle of the given radius, starting at (radius, 0). Bulge 0 gives
        // straight edges between them.
        double angle = 0;


        mPolyList= new List<ACADPolygon>();
        for (int i = 0; i < sides; i++)
        {
            // find how to get the point
            double X = radius * Math.Cos(angle);
            double Y = radius * Math.Sin(angle);

            angle += 2 * Math.PI / sides;

            // create a new point
            ACADPolygon p = new ACADPolygon();
            p.Bulge = 0;
            p.Point = new Autodesk.AutoCAD.Geometry.Point2d(X, Y);
            mPolyList.Add(p);
        }

    }

    /// <summary>
    /// This loads from shape data.
    /// </summary>
    /// <param name="data"></param>
    public KS_ShapeCoordinates(string data, string type)
    {
        // Shape types fill only mPolygons and plate data fills only mPolyList. So shape data needs
        // GetRegions, GetSolids or GetRevolveSolids, and plate data needs GetSolid.
        mPolyList = null;
        // The type match ignores case. An unknown type leaves both lists null.
        switch (type.ToUpper())
        {
            case "KS_ARCSHAPE":
            case "KS_SHAPE":
            case "KS_BENDSHAPE":
                    LoadFrmShape(data);
                    break;

            case "KS_PLATE":
                    LoadFrmPlat(data);
                    break;
            default: 
                break;
         }
    }
    /// <summary>
    /// This works under normal circumstances
    /// </summary>
    /// <param name="data"></param>
    void LoadFrmShapeWorking(string data) 
    {
        // Every matching line goes into one polygon, with no split into several polygons.
        mPolyList = new List<ACADPolygon>();
        var lines = data.Split('\n');
        foreach (var line in lines)
        {
            if (line.Contains("Med   Nr="))
            {
                string[] parts = line.Split(new char[] { ' ', '=', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                // Multiple consecutive spaces case seems okay'ish. 

                double X = double.Parse(parts[parts.Length - 5], CultureInfo.InvariantCulture);
                double Y = double.Parse(parts[parts.Length - 3], CultureInfo.InvariantCulture);
                double bulge = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);
                ACADPolygon p = new ACADPolygon()
                {
                    Point = new Point2d(X, Y),
                    Bulge = bulge
                };
                mPolyList.Add(p);
            }
           
        }
    }

    /// <summary>
    /// Supports Multiple Polygons in one shape - which has shown up in .BendShape data blocks.
    /// </summary>
    /// <param name="multilineString"></param>
    void LoadFrmShape(string multilineString) 
    {
        int polyIndex = 0;
        string[] lines = multilineString.Split('\n');

        mPolygons = new List<DECPolygon>();
        List<DECPolyVertex> mVerts = new List<DECPolyVertex>();

        foreach (var line in lines)
        {
            // The count line must come before any vertex line. The empty polygons it creates are
            // what polyIndex and Last() write into. Without it, storing vertices throws.
            if (line.StartsWith("Med  Res PolyCount="))
            {
                // read the count
                var count = int.Parse(line.Split('=')[1]);
                for (int i = 0; i < count; i++)
                {
                    mPolygons.Add(new DECPolygon(new List<DECPolyVertex>()));
                }
            }

            if (line.StartsWith("Med   Nr="))
            {
                string[] parts = line.Split(new char[] { ' ', '=', '\r' }, StringSplitOptions.RemoveEmptyEntries);

                // Multiple consecutive spaces case seems okay'ish. 

                double X = double.Parse(parts[parts.Length - 5], CultureInfo.InvariantCulture);
                double Y = double.Parse(parts[parts.Length - 3], CultureInfo.InvariantCulture);
                double bulge = double.Parse(parts[parts.Length - 1], CultureInfo.InvariantCulture);

                // parts[1] starts with Nr=
                // parts[2] is the number
                // we need to ensure ONLY if it starts with NR AND has a count above 0, should we save the 'previous count'
                if (parts[1].EndsWith("Nr")
                    && parts[2].CompareTo("0") == 0
                    && mVerts.Any()
                    )
                {
                    // if these is something and we have found a new starting position
                    mPolygons[polyIndex].Vertices.AddRange(mVerts);  // save those
                    // There must be no more polygon starts than PolyCount allows, or
                    // mPolygons[polyIndex] throws.
                    polyIndex++; // next polygon
                    mVerts.Clear(); // restart.
                }

                mVerts.Add(new DECPolyVertex(X, Y, bulge));
            }
        }
        // finish up the last one
        if (mVerts.Any())
        {
            // The last polygon has no following Nr=0 to flush it, so it is stored here. It goes
            // into the last slot, so a PolyCount larger than the polygons found leaves empty
            // polygons in between.
            mPolygons.Last().Vertices.AddRange(mVerts);  // save those
        }
    }
    
    void LoadFrmPlat(string data) 
    {
        mPolyList = new List<ACADPolygon>();
        // Vertices are taken in the order they appear, and the captured vertex number is not used.
        // The number pattern allows digits, '.' and '-' only. Lines that do not match are skipped.
        var regex = new System.Text.RegularExpressions.Regex(@"Vertex=(\d+) +X=\s*([\d\.-]+)\s+Y=\s*([\d\.-]+)\s+B=\s*([\d\.-]+)");

        // Parse the data
        foreach (System.Text.RegularExpressions.Match match in regex.Matches(data))
        {
            double X = double.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            double Y = double.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture);
            double bulge = double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
            ACADPolygon p = new ACADPolygon()
            {
                Point = new Point2d(X, Y),
                Bulge = bulge
            };
            mPolyList.Add(p);
        }
    }

    Region GetRegion() 
    {
        try
        {
            // Create a polyline from the ss variable
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            // A vertex's bulge shapes the segment to the next vertex. Because the polyline is
            // closed, the last vertex's bulge shapes the segment back to the first.
            foreach (ACADPolygon p in mPolyList)
            {
                polyline.AddVertexAt(polyline.NumberOfVertices, p.Point, p.Bulge, 0, 0);
            }
            polyline.Closed = true;

            // Create a region from the polyline
            using (DBObjectCollection curves = new DBObjectCollection())
            {
                curves.Add(polyline);
                using (DBObjectCollection regions = Region.CreateFromCurves(curves))
                {
                    // Only the first region is returned.
                    return (Region)regions[0];
                }
            }
        }
        catch (Exception )
        {
        }
        return null;
    }
    Region GetRegion(DECPolygon polygon)
    {
        try
        {
            // Create a polyline from the ss variable
            Autodesk.AutoCAD.DatabaseServices.Polyline polyline = new Autodesk.AutoCAD.DatabaseServices.Polyline();
            foreach (DECPolyVertex p in polygon.Vertices)
            {
                polyline.AddVertexAt(polyline.NumberOfVertices, new Point2d(p.X, p.Y), p.Bulge, 0, 0);
            }
            polyline.Closed = true;

            // Create a region from the polyline
            using (DBObjectCollection curves = new DBObjectCollection())
            {
                curves.Add(polyline);
                using (DBObjectCollection regions = Region.CreateFromCurves(curves))
                {
                    return (Region)regions[0];
                }
            }
        }
        catch (Exception)
        {
        }
        return null;
    }

    public List<Region> GetRegions() 
    {
        List<Region> regions = new List<Region>();
        foreach (var polygon in mPolygons)
        {
            // This creates a region from the polygon
            Region r = GetRegion(polygon);
            // Polygons that give no region are left out, so the result can have fewer items than
            // mPolygons.
            if (r != null)
            {
                regions.Add(r);
            }
        }
        return regions;
    }

    public Solid3d GetSolid(double height)
    {
        Solid3d solid = null;
        Region baseRegion = GetRegion();
        if (baseRegion != null)
        {
            // Create a solid from the region
            solid = new Autodesk.AutoCAD.DatabaseServices.Solid3d();
            // A taper angle of 0 gives straight walls.
            solid.Extrude(baseRegion, height, 0);
        }
        // The result is null when no region could be built.
        return solid;
    }

    public List<Solid3d> GetSolids(double height)
    {
        List<Solid3d> solids = new List<Solid3d>();
        foreach (var polygon in mPolygons)
        {
            // This creates a region from the polygon
            Region r = GetRegion(polygon);
            if (r != null)
            {
                // Create a solid from the region
                Solid3d solid = new Autodesk.AutoCAD.DatabaseServices.Solid3d();
                solid.Extrude(r, height, 0);
                solids.Add(solid);
            }
        }
        return solids;
    }

    public List<Solid3d> GetRevolveSolids(Point3d stPnt, Point3d endPt, double sweepAngle)
    {
        List<Solid3d> solids = new List<Solid3d>();
        foreach (var polygon in mPolygons)
        {
            // This creates a region from the polygon
            Region r = GetRegion(polygon);
            if (r != null)
            {
                // Create a solid from the region
                Solid3d solid = new Autodesk.AutoCAD.DatabaseServices.Solid3d();

                // revolve solid about the axis with sweep angle.
                RevolveOptionsBuilder rb = new RevolveOptionsBuilder();
                rb.CloseToAxis = false;
                rb.DraftAngle = 0;
                rb.TwistAngle = 0;
                // The axis runs from stPnt in the direction endPt - stPnt. The revolve starts at
                // angle 0 and sweeps sweepAngle in radians.
                solid.CreateRevolvedSolid(r, stPnt, endPt - stPnt, sweepAngle, 0, rb.ToRevolveOptions());
                solids.Add(solid);
            }
        }
        return solids;
    }
}
