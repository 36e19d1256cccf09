/*
 * Builds an IFC4 faceted boundary representation of a straight round pipe whose two ends are cut
 * by arbitrary planes. GetMiteredPipeAsMesh reads the axis end points, radius, end-plane normals,
 * layer and colour from a graphic component. GetVertexList samples one circle around the axis and
 * slides each sample along the axis onto both end planes, giving two matching rings.
 * CreateFacetedBrep turns the rings into two cap faces plus one quadrilateral per ring segment,
 * through CreateFace and CreateSideFace, and wraps them in a closed shell. Every entity is created
 * in the given model's instance store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.TopologyResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.ProductExtension;
using Xbim.Common.Geometry;


namespace SyleVia.IFCManager
{
    /// <summary>
    /// Only static helpers with no shared state; GetMiteredPipeAsMesh is the sole non-private entry
    /// point.
    /// </summary>
    internal class SR_IFC_MiteredPipe
    {
        /// <summary>
        /// Returns tesNum points on a circle of the given radius around startPoint, in the
        /// plane normal to startPoint→endPoint. With tesNum = 10 there are 10 points: angles 0,
        /// 36°, …, 324°; the loop closes by itself.
        /// </summary>
        private static List<Xbim.Common.Geometry.XbimPoint3D> GetSamplePointsOnCirArc3D(Xbim.Common.Geometry.XbimPoint3D startPoint, Xbim.Common.Geometry.XbimPoint3D endPoint, double radius, int tesNum)
        {
            // The step divides by tesNum - 1 after this increment, so the loop stops one step
            // before 2π, where it would land on the first point.
            tesNum = tesNum + 1;
            // Start and end points must differ, or there is no axis direction to build the circle
            // around.
            Xbim.Common.Geometry.XbimVector3D main_direction = new Xbim.Common.Geometry.XbimVector3D(endPoint.X - startPoint.X, endPoint.Y - startPoint.Y, endPoint.Z - startPoint.Z);
            main_direction = main_direction.Normalized();

            Xbim.Common.Geometry.XbimVector3D arbitraryVector;
            // Zeroes the smallest component of the direction and swaps and negates the other two,
            // which always gives a perpendicular vector. For direction (0,0,1) the else-if branch
            // gives (-1,0,0), whose dot product with the axis is 0.
            if (Math.Abs(main_direction.X) < Math.Abs(main_direction.Y) && Math.Abs(main_direction.X) < Math.Abs(main_direction.Z))
            {
                arbitraryVector = new Xbim.Common.Geometry.XbimVector3D(0, -main_direction.Z, main_direction.Y);
            }
            else if (Math.Abs(main_direction.Y) < Math.Abs(main_direction.Z))
            {
                arbitraryVector = new Xbim.Common.Geometry.XbimVector3D(-main_direction.Z, 0, main_direction.X);
            }
            else
            {
                arbitraryVector = new Xbim.Common.Geometry.XbimVector3D(-main_direction.Y, main_direction.X, 0);
            }

            arbitraryVector = arbitraryVector.Normalized();
            // The cross product of two perpendicular unit vectors is itself unit length, so the
            // circle's two in-plane axes are orthonormal. Continuing the example, (0,0,1)×(-1,0,0)
            // = (0,-1,0).
            Xbim.Common.Geometry.XbimVector3D crossProduct = main_direction.CrossProduct(arbitraryVector);

            List<Xbim.Common.Geometry.XbimPoint3D> points = new List<Xbim.Common.Geometry.XbimPoint3D>();

            for (int i = 0; i < tesNum - 1; i++)
            {
                // With tesNum 10 raised to 11 the divisor is 10, so i = 0..9 gives 0°, 36°, …,
                // 324°.
                double angle = 2 * Math.PI * i / (tesNum - 1);
                double x = radius * Math.Cos(angle);
                double y = radius * Math.Sin(angle);

                // Point = centre + radius·cos·u + radius·sin·v, so every sample lies at exactly
                // radius from startPoint in the plane normal to the axis.
                Xbim.Common.Geometry.XbimPoint3D point = new Xbim.Common.Geometry.XbimPoint3D(
                    startPoint.X + x * arbitraryVector.X + y * crossProduct.X,
                    startPoint.Y + x * arbitraryVector.Y + y * crossProduct.Y,
                    startPoint.Z + x * arbitraryVector.Z + y * crossProduct.Z
                );
                points.Add(point);
            }

            return points;
        }

        /// <summary>
        /// Moves the point along the pipe axis onto the plane, so it stays on the cylinder; neither
        /// planeNormal nor axis need be unit length.
        /// </summary>
        private static Xbim.Common.Geometry.XbimPoint3D ProjectToPlane(Xbim.Common.Geometry.XbimPoint3D point, Xbim.Common.Geometry.XbimPoint3D planeOrigin, Xbim.Common.Geometry.XbimVector3D planeNormal, Xbim.Common.Geometry.XbimVector3D axis)
        {
            Xbim.Common.Geometry.XbimVector3D pointToPoint = new Xbim.Common.Geometry.XbimVector3D(point.X - planeOrigin.X, point.Y - planeOrigin.Y, point.Z - planeOrigin.Z);
            // Solves for t in ((p − t·axis) − origin)·n = 0. Example: origin (0,0,0), n = (1,0,1),
            // axis (0,0,10), p = (1,0,0) gives t = 1/10 = 0.1 and the result (1,0,-1), which lies
            // on the plane. The end-plane normal must not be perpendicular to the axis, or the
            // divisor is zero.
            double distance = pointToPoint.DotProduct(planeNormal) / axis.DotProduct(planeNormal);
            return new Xbim.Common.Geometry.XbimPoint3D(
                point.X - distance * axis.X,
                point.Y - distance * axis.Y,
                point.Z - distance * axis.Z
            );
        }

        /// <summary>
        /// The list holds the start-plane loop followed by the end-plane loop in the same order, so
        /// index i and index i + count/2 are the same angle on the two mitred ends. With tesNum =
        /// 10 this gives 10 + 10 = 20 points.
        /// </summary>
        private static List<Xbim.Common.Geometry.XbimPoint3D> GetVertexList(short tesNum, Xbim.Common.Geometry.XbimPoint3D startPoint, Xbim.Common.Geometry.XbimPoint3D endPoint, double radius, Xbim.Common.Geometry.XbimVector3D startVector, Xbim.Common.Geometry.XbimVector3D endVector)
        {
            // Both end loops are projected from the same circle at startPoint. Each point's shift
            // onto an end plane runs along the pipe axis.
            List<Xbim.Common.Geometry.XbimPoint3D> orig_pt_list = GetSamplePointsOnCirArc3D(startPoint, endPoint, radius, tesNum);
            List<Xbim.Common.Geometry.XbimPoint3D> pt_list = new List<Xbim.Common.Geometry.XbimPoint3D>();
            foreach (Xbim.Common.Geometry.XbimPoint3D pt in orig_pt_list)
            {
                // Start ring: plane through startPoint with normal startVector. The axis is passed
                // unnormalised, since its length cancels in ProjectToPlane.
                pt_list.Add(ProjectToPlane(pt, startPoint, startVector, endPoint - startPoint));
            }
            foreach (Xbim.Common.Geometry.XbimPoint3D pt in orig_pt_list)
            {
                // End ring: same samples, plane through endPoint with normal endVector, so the
                // ring order matches the start ring.
                pt_list.Add(ProjectToPlane(pt, endPoint, endVector, endPoint - startPoint));
            }

            return pt_list;
        }




        private static Xbim.Ifc4.GeometricModelResource.IfcFacetedBrep CreateFacetedBrep(IfcStore model, List<Xbim.Common.Geometry.XbimPoint3D> vertices)
        {
            // The vertex list must hold two rings of equal length. With 20 vertices each ring has
            // 10.
            int verticesPerLoop = vertices.Count / 2;

            // Top and bottom faces; the start loop runs round the axis, so it is reversed to face
            // away from the end
            Xbim.Ifc4.TopologyResource.IfcFace topFace = CreateFace(model, Enumerable.Reverse(vertices.GetRange(0, verticesPerLoop)).ToList());
            // The end ring keeps its sampling order, opposite to the reversed start cap, so the
            // two caps face away from each other.
            Xbim.Ifc4.TopologyResource.IfcFace bottomFace = CreateFace(model, vertices.GetRange(verticesPerLoop, verticesPerLoop));

            List<Xbim.Ifc4.TopologyResource.IfcFace> sideFaces = new List<Xbim.Ifc4.TopologyResource.IfcFace>();

            // Normal quadrilateral side faces
            for (int i = 0; i < verticesPerLoop - 1; i++)
            {
                // Quad i joins start i, start i+1, end i+1 and end i. With 10 per ring this runs
                // from 0-1-11-10 to 8-9-19-18, and the face added after the loop, 9-0-10-19,
                // closes the tube.
                sideFaces.Add(CreateSideFace(model, vertices[i], vertices[i + 1], vertices[verticesPerLoop + i + 1], vertices[verticesPerLoop + i]));
            }
            // Last quadrilateral side face
            sideFaces.Add(CreateSideFace(model, vertices[verticesPerLoop - 1], vertices[0], vertices[verticesPerLoop], vertices[vertices.Count - 1]));

            // Create the closed shell
            Xbim.Ifc4.TopologyResource.IfcClosedShell closedShell = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcClosedShell>(cs =>
            {
                // Caps come first, then the side quads. Ten samples per ring give 2 + 10 = 12
                // faces.
                cs.CfsFaces.Add(topFace);
                cs.CfsFaces.Add(bottomFace);
                foreach (var sideFace in sideFaces)
                {
                    cs.CfsFaces.Add(sideFace);
                }
            });

            // Create the faceted brep
            return model.Instances.New<Xbim.Ifc4.GeometricModelResource.IfcFacetedBrep>(f =>
            {
                // The shell becomes the brep's single outer boundary.
                f.Outer = closedShell;
            });
        }

        /// <summary>
        /// Builds a face with one outer polygon from the given points in order, used for the caps.
        /// </summary>
        private static Xbim.Ifc4.TopologyResource.IfcFace CreateFace(IfcStore model, List<Xbim.Common.Geometry.XbimPoint3D> vertices)
        {
            Xbim.Ifc4.TopologyResource.IfcPolyLoop polyLoop = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcPolyLoop>(pl =>
            {
                foreach (var vertex in vertices)
                {
                    // A new IfcCartesianPoint is made for each vertex, so corners shared by
                    // neighbouring faces are separate point entities, not shared references.
                    Xbim.Ifc4.GeometryResource.IfcCartesianPoint cartesianPoint = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcCartesianPoint>(cp =>
                    {
                        cp.SetXYZ(vertex.X, vertex.Y, vertex.Z);
                    });
                    pl.Polygon.Add(cartesianPoint);
                }
            });

            Xbim.Ifc4.TopologyResource.IfcFaceOuterBound faceOuterBound = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcFaceOuterBound>(fob =>
            {
                fob.Bound = polyLoop;
                // True means the loop's vertex order is used as given, so the face's orientation
                // follows the order the caller chose.
                fob.Orientation = true;
            });

            return model.Instances.New<Xbim.Ifc4.TopologyResource.IfcFace>(f =>
            {
                f.Bounds.Add(faceOuterBound);
            });
        }

        /// <summary>
        /// Same construction as CreateFace, fixed to four points, used for the tube's side quads.
        /// </summary>
        private static Xbim.Ifc4.TopologyResource.IfcFace CreateSideFace(IfcStore model, Xbim.Common.Geometry.XbimPoint3D p1, Xbim.Common.Geometry.XbimPoint3D p2, Xbim.Common.Geometry.XbimPoint3D p3, Xbim.Common.Geometry.XbimPoint3D p4)
        {
            Xbim.Ifc4.TopologyResource.IfcPolyLoop polyLoop = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcPolyLoop>(pl =>
            {
                // The polygon closes from p4 back to p1 by itself.
                foreach (var vertex in new List<Xbim.Common.Geometry.XbimPoint3D> { p1, p2, p3, p4 })
                {
                    Xbim.Ifc4.GeometryResource.IfcCartesianPoint cartesianPoint = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcCartesianPoint>(cp =>
                    {
                        cp.SetXYZ(vertex.X, vertex.Y, vertex.Z);
                    });
                    pl.Polygon.Add(cartesianPoint);
                }
            });

            Xbim.Ifc4.TopologyResource.IfcFaceOuterBound faceOuterBound = model.Instances.New<Xbim.Ifc4.TopologyResource.IfcFaceOuterBound>(fob =>
            {
                fob.Bound = polyLoop;
                fob.Orientation = true;
            });

            return model.Instances.New<Xbim.Ifc4.TopologyResource.IfcFace>(f =>
            {
                f.Bounds.Add(faceOuterBound);
            });
        }



        /// <summary>
        /// Reads the geometry from the component's MITEREDCYLINDER_* properties, builds the brep,
        /// and attaches colour and layer before returning it.
        /// </summary>
        public static Xbim.Ifc4.GeometricModelResource.IfcFacetedBrep GetMiteredPipeAsMesh(IfcStore model, SR_Graphic comp)
        {
            Xbim.Common.Geometry.XbimPoint3D startPoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("MITEREDCYLINDER_STARTPOINT"));
            Xbim.Common.Geometry.XbimPoint3D endPoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("MITEREDCYLINDER_ENDPOINT"));
            double radius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("MITEREDCYLINDER_RADIUS"));
            string layerName = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));
            Xbim.Common.Geometry.XbimVector3D startVector = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("MITEREDCYLINDER_STARTVECTOR"));
            Xbim.Common.Geometry.XbimVector3D endVector = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("MITEREDCYLINDER_ENDVECTOR"));

            // A sample count of 10 gives 20 vertices and a 12-face shell.
            List<Xbim.Common.Geometry.XbimPoint3D> vertex_list = GetVertexList(10, startPoint, endPoint, radius, startVector, endVector);
            Xbim.Ifc4.GeometricModelResource.IfcFacetedBrep fb = CreateFacetedBrep(model, vertex_list);

            // Colour is applied to the brep itself, after all its faces exist.
            SR_IFC_ExportHelper.SetColor(model, fb, comp.GetProperty("COLOR"));

            // The brep is placed on the layer named by the component's LAYER property.
            SR_IFC_ExportHelper.AddItemtoLayer(model, layerName, fb);

            return fb;
        }
    }
}
