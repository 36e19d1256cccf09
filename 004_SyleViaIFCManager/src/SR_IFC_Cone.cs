/*
 * Builds an IFC cone, or a truncated cone, as a faceted boundary representation from the cone
 * properties of an SR_Graphic. GetConeAsMesh reads the base and apex points and radii, then asks
 * GetVertexList for two rings of 12 points around the base-to-apex axis. CreateFacetedBrep turns
 * the rings into two polygonal caps and one four-sided face per ring segment, using CreateFace and
 * CreateSideFace. All faces go into one closed shell. The brep is then passed to
 * SR_IFC_ExportHelper for colour and layer assignment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.TopologyResource;
using Xbim.Common.Geometry;
using Xbim.IO;

namespace SyleVia.IFCManager
{
    public class SR_IFC_Cone
    {
        /// <summary>
        /// Returns numberOfPoints points; the loop closes by itself, so the first point is not
        /// repeated at the end.
        /// </summary>
        private static List<XbimPoint3D> GenerateCirclePoints(double radius,
            XbimPoint3D centerPoint, XbimVector3D axis, int numberOfPoints)
        {
            var points = new List<XbimPoint3D>();
            // With numberOfPoints 12 the step is 30 degrees, so the points fall at 0, 30, … 330
            // degrees and 360 is never reached.
            double angleStep = 360.0 / numberOfPoints;
            double angle = 0.0;
            XbimVector3D u;
            // A vector perpendicular to the axis is built by zeroing the axis component with the
            // smallest magnitude and swapping and negating the other two. Its dot product with the
            // axis is then zero, and it stays well away from zero length.
            if (Math.Abs(axis.X) < Math.Abs(axis.Y) && Math.Abs(axis.X) < Math.Abs(axis.Z))
            {
                u = new XbimVector3D(0, -axis.Z, axis.Y);
            }
            else if (Math.Abs(axis.Y) < Math.Abs(axis.Z))
            {
                u = new XbimVector3D(-axis.Z, 0, axis.X);
            }
            else
            {
                u = new XbimVector3D(-axis.Y, axis.X, 0);
            }
            u = u.Normalized();
            // For axis (0, 0, 1) the last branch is skipped and the middle one gives u = (−1, 0,
            // 0) and v = axis × u = (0, −1, 0). Since u × v equals the axis, the points run
            // counter-clockwise when seen looking back along the axis.
            XbimVector3D v = axis.CrossProduct(u).Normalized();

            // Point i lies at center + r·cos(angle)·u + r·sin(angle)·v, on the circle of the given
            // radius in the plane normal to the axis.
            for (int i = 0; i < numberOfPoints; i++)
            {
                double rad = angle * Math.PI / 180;
                double X = centerPoint.X + (radius * Math.Cos(rad) * u.X) + (radius * Math.Sin(rad) * v.X);
                double Y = centerPoint.Y + (radius * Math.Cos(rad) * u.Y) + (radius * Math.Sin(rad) * v.Y);
                double Z = centerPoint.Z + (radius * Math.Cos(rad) * u.Z) + (radius * Math.Sin(rad) * v.Z);

                points.Add(new XbimPoint3D(X, Y, Z));
                angle += angleStep;
            }

            return points;
        }
        /// <summary>
        /// Removes the component of the offset along planeNormal. The result lies on the plane only
        /// when planeNormal has unit length. For example, (1, 2, 5) with origin (0, 0, 0) and
        /// normal (0, 0, 1) gives a distance of 5 and projects to (1, 2, 0).
        /// </summary>
        private static XbimPoint3D ProjectToPlane(XbimPoint3D point, XbimPoint3D planeOrigin, XbimVector3D planeNormal)
        {
            XbimVector3D v = new XbimVector3D(point.X - planeOrigin.X, point.Y - planeOrigin.Y, point.Z - planeOrigin.Z);
            double dist = v.DotProduct(planeNormal);
            return new XbimPoint3D(
                point.X - dist * planeNormal.X,
                point.Y - dist * planeNormal.Y,
                point.Z - dist * planeNormal.Z
            );
        }
        /// <summary>
        /// Gives the base ring followed by the apex ring, each holding tesNum points.
        /// </summary>
        private static List<XbimPoint3D> GetVertexList(short tesNum, XbimPoint3D basePoint, XbimPoint3D apexPoint,
            double baseRadius, double apexRadius)
        {

            // Main axis of the cone
            XbimVector3D axis = new XbimVector3D(apexPoint.X - basePoint.X,
                apexPoint.Y - basePoint.Y, apexPoint.Z - basePoint.Z).Normalized();

            // Both rings use the same axis, so they get the same u and v. Point i of the base ring
            // therefore sits at the same angle as point i of the apex ring, which the side faces
            // rely on.
            List<XbimPoint3D> baseVertices = GenerateCirclePoints(baseRadius, basePoint, axis, tesNum);
            List<XbimPoint3D> apexVertices = GenerateCirclePoints(apexRadius, apexPoint, axis, tesNum);

            // Combine the vertices into one list
            List<XbimPoint3D> vertices = new List<XbimPoint3D>();
            vertices.AddRange(baseVertices);
            vertices.AddRange(apexVertices);
            return vertices;
        }
        private static IfcFacetedBrep CreateFacetedBrep(IfcStore model, List<XbimPoint3D> vertices)
        {
            // count is one ring, so with tesNum 12 both caps are 12-point loops. The rings run
            // round the axis, so the base ring is reversed to face away from the apex.
            int count = vertices.Count / 2;
            IfcFace baseFace = CreateFace(model, Enumerable.Reverse(vertices.GetRange(0, count)).ToList());
            IfcFace apexFace = CreateFace(model, vertices.GetRange(count, count));
            List<IfcFace> sideFaces = new List<IfcFace>();

            // Joins each segment of the base ring to the matching segment of the apex ring.
            for (int j = 0; j < count - 1; j++)
            {
                // With count 12, face j uses base points j and j + 1 and apex points j + 13 and j
                // + 12. For j = 0 that is 0, 1, 13, 12, so the loop climbs along the ring's
                // forward direction.
                sideFaces.Add(CreateSideFace(model,
                    vertices[j],
                    vertices[j + 1],
                    vertices[count + j + 1],
                    vertices[count + j]));
            }
            // This last face joins the last point of each ring back to its first.
            sideFaces.Add(CreateSideFace(model,
                    vertices[count - 1],
                    vertices[0],
                    vertices[count],
                    vertices[vertices.Count - 1]));

            // The shell holds two caps plus count side faces, which is 14 faces when tesNum is 12.
            IfcClosedShell closedShell = model.Instances.New<IfcClosedShell>(cs =>
            {
                cs.CfsFaces.Add(baseFace);
                cs.CfsFaces.Add(apexFace);
                foreach (var face in sideFaces)
                {
                    cs.CfsFaces.Add(face);
                }
            });

            return model.Instances.New<IfcFacetedBrep>(fb =>
            {
                fb.Outer = closedShell;
            });
        }
        /// <summary>
        /// Makes one planar face from any number of points, in the order given, with fresh
        /// IfcCartesianPoint instances that no other face shares.
        /// </summary>
        private static IfcFace CreateFace(IfcStore model, List<XbimPoint3D> vertices)
        {
            IfcPolyLoop polyLoop = model.Instances.New<IfcPolyLoop>(pl =>
            {

                foreach (var vertex in vertices)
                {
                    IfcCartesianPoint cp = model.Instances.New<IfcCartesianPoint>(cartesionPoint =>
                    {
                        cartesionPoint.SetXYZ(vertex.X, vertex.Y, vertex.Z);
                    });
                    pl.Polygon.Add(cp);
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
        /// <summary>
        /// Same construction as CreateFace, fixed at four corners. The orientation is therefore set
        /// by the order in which the caller passes p1 to p4.
        /// </summary>
        private static IfcFace CreateSideFace(IfcStore model, XbimPoint3D p1, XbimPoint3D p2, XbimPoint3D p3, XbimPoint3D p4)
        {
            IfcPolyLoop polyLoop = model.Instances.New<IfcPolyLoop>(pl =>
            {
                // The side loops close from p4 back to p1 by themselves, as the cap loops do.
                foreach (var vertex in new List<XbimPoint3D> { p1, p2, p3, p4})
                {
                    IfcCartesianPoint cp = model.Instances.New<IfcCartesianPoint>(cartesionPoint =>
                    {
                        cartesionPoint.SetXYZ(vertex.X, vertex.Y, vertex.Z);
                    });
                    pl.Polygon.Add(cp);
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
        /// <summary>
        /// Returns null when the base radius is not positive, before any entity is created. The
        /// apex radius is passed on as read, so a cone with a pointed tip is still built from a
        /// 12-point ring.
        /// </summary>
        public static IfcFacetedBrep GetConeAsMesh(IfcStore model, SR_Graphic comp)
        {
            XbimPoint3D basePoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("CONE_BASEPOINT"));
            XbimPoint3D apexPoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("CONE_APEXPOINT"));
            double baseRadius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("CONE_BASERADIUS"));
            double apexRadius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("CONE_APEXRADIUS"));
            string layer = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));
            // Sets the number of segments for both rings and for the side faces.
            short tesNum = 12;

            // Consider null value
            if (baseRadius <= 0 || tesNum < 3)
                return null;

            // The two rings are concatenated, so CreateFacetedBrep recovers each ring by splitting
            // the list in half.
            List<XbimPoint3D> vertices = GetVertexList(tesNum, basePoint, apexPoint, baseRadius, apexRadius);
            IfcFacetedBrep final = CreateFacetedBrep(model, vertices);

            // Create ColorRGB Object
            SR_IFC_ExportHelper.SetColor(model, final, comp.GetProperty("COLOR"));
            // Add brep to layer
            SR_IFC_ExportHelper.AddItemtoLayer(model, layer, final);
            return final;
        }
        
    }
}
