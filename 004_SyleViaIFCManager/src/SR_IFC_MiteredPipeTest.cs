using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.TopologyResource;

namespace SyleVia.IFCManager
{
    public class SR_IFC_MiteredPipeTest
    {
        // cal function
        private static List<XbimPoint3D> GetSamplePointsOnCirArc3D(XbimPoint3D startPoint, XbimPoint3D endPoint, double radius, int tesNum)
        {
            // each plane has tesNum vertices, one per step of 360 / tesNum degrees
            tesNum++;
            // The axis from start to end. If the two points coincide, this vector has zero length
            // and the normalisation has no meaningful direction.
            var vector = new XbimVector3D(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z);
            vector = vector.Normalized();

            // Find two vectors that are perpendicular to the central vector to define the vertices of the circles
            XbimVector3D perpendicularVector1;
            // Zeroing the axis component with the smallest magnitude and swapping the other two
            // gives a vector perpendicular to the axis that stays well away from zero length.
            if (System.Math.Abs(vector.X) < System.Math.Abs(vector.Y) && System.Math.Abs(vector.X) < System.Math.Abs(vector.Z))
            {
                perpendicularVector1 = new XbimVector3D(0, -vector.Z, vector.Y);
            }
            else if (System.Math.Abs(vector.Y) < System.Math.Abs(vector.Z))
            {
                perpendicularVector1 = new XbimVector3D(-vector.Z, 0, vector.X);
            }
            else
            {
                perpendicularVector1 = new XbimVector3D(-vector.Y, vector.X, 0);
            }
            perpendicularVector1 = perpendicularVector1.Normalized();

            // The axis and the first perpendicular are both unit length and orthogonal, so their
            // cross product is a unit vector completing the circle's frame.
            XbimVector3D perpendicularVector2 = vector.CrossProduct(perpendicularVector1);

            // Calculate the 2D coordinates of the vertices of the 3D circle using the perpendicular vectors
            List<XbimPoint3D> points = new List<XbimPoint3D>();
            for (int i = 0; i < tesNum - 1; i++)
            {
                // The step divides by (tesNum - 1), which is the caller's original count. With
                // tesNum 10, the loop runs 10 times in steps of 36 degrees and stops before 360
                // degrees, where it would repeat the first point.
                double angle = 2 * System.Math.PI * i / (tesNum - 1);
                double x = radius * System.Math.Cos(angle);
                double y = radius * System.Math.Sin(angle);

                // Project the vertices back to 3D space using the perpendicular vectors
                XbimPoint3D point = new XbimPoint3D(
                    startPoint.X + x * perpendicularVector1.X + y * perpendicularVector2.X,
                    startPoint.Y + x * perpendicularVector1.Y + y * perpendicularVector2.Y,
                    startPoint.Z + x * perpendicularVector1.Z + y * perpendicularVector2.Z
                );

                // All points lie on a circle of the given radius around startPoint, in the plane
                // normal to the axis.
                points.Add(point);
            }

            // With an input of 10, this returns 10 points; the loop closes by itself.
            return points;
        }


        // cal function
        private static XbimPoint3D ProjectToPlane(XbimPoint3D point, XbimPoint3D planeOrigin, XbimVector3D planeNormal, XbimVector3D axis)
        {
            XbimVector3D vectorToPoint = new XbimVector3D(
                point.X - planeOrigin.X,
                point.Y - planeOrigin.Y,
                point.Z - planeOrigin.Z
            );

            // The shift along the axis that lands on the plane, whatever the lengths of
            // planeNormal and axis.
            double projectionDistance = vectorToPoint.DotProduct(planeNormal) / axis.DotProduct(planeNormal);

            // The point moves along the pipe axis, so on a tilted end plane the cap outline stays
            // on the cylinder.
            XbimPoint3D projectedPoint = new XbimPoint3D(
                point.X - projectionDistance * axis.X,
                point.Y - projectionDistance * axis.Y,
                point.Z - projectionDistance * axis.Z
            );

            return projectedPoint;
        }


        private static List<XbimPoint3D> GetVertexList(short tesNum, XbimPoint3D startPoint, XbimPoint3D endPoint, double radius, XbimVector3D startVector, XbimVector3D endVector)
        {
            // The same circle around startPoint is used for both ends. Each end plane then
            // receives its own projected copy.
            List<XbimPoint3D> circlePoints = GetSamplePointsOnCirArc3D(startPoint, endPoint, radius, tesNum);

            List<XbimPoint3D> vertices = new List<XbimPoint3D>();

            foreach (XbimPoint3D point in circlePoints)
            {
                // The first half of the list is the start cap, the second half the end cap. Both
                // come from the same circle in the same order, so index i pairs with index n + i.
                vertices.Add(ProjectToPlane(point, startPoint, startVector, endPoint - startPoint));
            }

            foreach (XbimPoint3D point in circlePoints)
            {
                vertices.Add(ProjectToPlane(point, endPoint, endVector, endPoint - startPoint));
            }

            // For tesNum 10, this returns 20 vertices: 10 per cap.
            return vertices;
        }


        private static IfcFacetedBrep CreateFacetedBrep(IfcStore model, List<XbimPoint3D> vertices)
        {
            // This relies on GetVertexList's layout of two equal halves, each holding one cap.
            int n = vertices.Count / 2;

            // The start cap runs round the axis, so it is reversed to face away from the end.
            IfcFace topFace = CreateFace(model, Enumerable.Reverse(vertices.GetRange(0, n)).ToList());
            IfcFace bottomFace = CreateFace(model, vertices.GetRange(n, n));
            List<IfcFace> sideFaces = new List<IfcFace>();

            // create side faces for the first half
            for (int i = 0; i < n - 1; i++)
            {
                // Each side quad joins consecutive points on the start cap to the matching points
                // on the end cap. For n = 10, this loop makes 9 quads.
                sideFaces.Add(CreateSideFace(model, vertices[i], vertices[i + 1], vertices[n + i + 1], vertices[n + i]));
            }

            // create side faces for the last side
            sideFaces.Add(CreateSideFace(model, vertices[n-1], vertices[0], vertices[n], vertices[vertices.Count-1]));

            // The shell holds the two caps followed by the side faces.
            IfcClosedShell closedShell = model.Instances.New<IfcClosedShell>(cs =>
            {
                cs.CfsFaces.Add(topFace);
                cs.CfsFaces.Add(bottomFace);
                foreach (IfcFace sideFace in sideFaces)
                {
                    cs.CfsFaces.Add(sideFace);
                }
            });

            return model.Instances.New<IfcFacetedBrep>(fb =>
            {
                fb.Outer = closedShell;
            });
        }


        private static IfcFace CreateFace(IfcStore model, List<XbimPoint3D> vertices)
        {
            IfcPolyLoop polyLoop = model.Instances.New<IfcPolyLoop>(pl =>
            {
                foreach (XbimPoint3D vertex in vertices)
                {
                    IfcCartesianPoint cartPoint = model.Instances.New<IfcCartesianPoint>(cp =>
                    {
                        cp.SetXYZ(vertex.X, vertex.Y, vertex.Z);
                    });
                    // Every vertex gets its own new point instance. Shared corners between faces
                    // are therefore not the same entity.
                    pl.Polygon.Add(cartPoint);
                }
            });

            IfcFaceOuterBound faceOuterBound = model.Instances.New<IfcFaceOuterBound>(fob =>
            {
                fob.Bound = polyLoop;
                // Orientation true means the loop's point order is used as given.
                fob.Orientation = true;
            });

            return model.Instances.New<IfcFace>(f =>
            {
                f.Bounds.Add(faceOuterBound);
            });
        }


        private static IfcFace CreateSideFace(IfcStore model, XbimPoint3D p1, XbimPoint3D p2, XbimPoint3D p3, XbimPoint3D p4)
        {
            IfcPolyLoop polyLoop = model.Instances.New<IfcPolyLoop>(pl =>
            {
                // The four corners close from p4 back to p1 by themselves.
                foreach (XbimPoint3D vertex in new List<XbimPoint3D> { p1, p2, p3, p4 })
                {
                    IfcCartesianPoint cartPoint = model.Instances.New<IfcCartesianPoint>(cp =>
                    {
                        cp.SetXYZ(vertex.X, vertex.Y, vertex.Z);
                    });
                    pl.Polygon.Add(cartPoint);
                }
            });

            IfcFaceOuterBound faceOuterBound = model.Instances.New<IfcFaceOuterBound>(fob =>
            {
                fob.Bound = polyLoop;
                fob.Orientation = true;
            });

            return model.Instances.New<IfcFace>(f =>
            {
                f.Bounds.Add(faceOuterBound);
            });
        }


        public static IfcFacetedBrep GetMiteredPipeAsMesh(IfcStore model, SR_Graphic comp)
        {
            // Define pipe parameters
            var MITEREDCYLINDER_STARTPOINT = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("MITEREDCYLINDER_STARTPOINT"));
            var MITEREDCYLINDER_ENDPOINT = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("MITEREDCYLINDER_ENDPOINT"));
            var MITEREDCYLINDER_RADIUS = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("MITEREDCYLINDER_RADIUS"));
            var layerName = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));

            var MITEREDCYLINDER_STARTVECTOR = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("MITEREDCYLINDER_STARTVECTOR"));
            var MITEREDCYLINDER_ENDVECTOR = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("MITEREDCYLINDER_ENDVECTOR"));

            // The tessellation count is fixed here. The check below rejects values under 3, which
            // could not form a cap polygon.
            short tesNum = 10;

            // A zero or negative radius is rejected before any geometry entities are created in
            // the model.
            if (MITEREDCYLINDER_RADIUS <= 0 || tesNum < 3)
            {
                throw new System.ArgumentException("Invalid radius or tessellation number.");
            }

            // Calculate vertices of the two ends of the pipe
            List<XbimPoint3D> vertices = GetVertexList(tesNum, MITEREDCYLINDER_STARTPOINT, MITEREDCYLINDER_ENDPOINT, MITEREDCYLINDER_RADIUS, MITEREDCYLINDER_STARTVECTOR, MITEREDCYLINDER_ENDVECTOR);

            // Create IfcFacetedBrep for the pipe
            IfcFacetedBrep pipeBrep = CreateFacetedBrep(model, vertices);
            // Colour and layer are attached to the solid itself, not to the element that later
            // holds it.
            SR_IFC_ExportHelper.SetColor(model, pipeBrep, comp.GetProperty("COLOR"));
            SR_IFC_ExportHelper.AddItemtoLayer(model, layerName, pipeBrep);

            return pipeBrep;
        }
    }
}
