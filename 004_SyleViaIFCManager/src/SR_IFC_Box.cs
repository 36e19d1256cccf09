/*
 * Builds an IFC box, or a frustum when the two ends differ in size, as a faceted boundary
 * representation from the box properties of an SR_Graphic. GetBoxAsMesh reads the properties and
 * rejects any size that is not positive. GetBoxVertices then sets up a local frame and places four
 * corners at each end. CreateFacetedBrep turns those eight points into six planar faces inside one
 * closed shell. The finished brep is handed to SR_IFC_ExportHelper for colour and layer
 * assignment.
 */
using System;
using System.Collections.Generic;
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
    public class SR_IFC_Box
    {
        /// <summary>
        /// Gives the unit direction from basePoint to topPoint, which becomes the box's local Z
        /// axis.
        /// </summary>
        private static XbimVector3D GetNormal(XbimPoint3D basePoint, XbimPoint3D topPoint)
        {
            XbimVector3D ret = new XbimVector3D(
                topPoint.X - basePoint.X,
                topPoint.Y - basePoint.Y,
                topPoint.Z - basePoint.Z);
            // When both points coincide the length is zero, so normalising is skipped and the zero
            // vector is returned as is.
            if (ret.Length != 0)
                ret = ret.Normalized();
            return ret;
        }
        /// <summary>
        /// Maps local coordinates into world space as origin + X·xAxis + Y·yAxis + Z·zAxis. For
        /// example, local (1, 0, 0) with origin (5, 5, 0) and xAxis (0, 1, 0) lands at (5, 6, 0).
        /// </summary>
        private static List<XbimPoint3D> TransformPoints(List<XbimPoint3D> points, XbimPoint3D origin,
        XbimVector3D xAxis, XbimVector3D yAxis, XbimVector3D zAxis)
        {
            List<XbimPoint3D> ret = new List<XbimPoint3D>();
            foreach (var v in points)
            {
                // Each world component sums the matching components of the three axes, each
                // weighted by one local coordinate.
                double X = origin.X + v.X * xAxis.X + v.Y * yAxis.X + v.Z * zAxis.X;
                double Y = origin.Y + v.X * xAxis.Y + v.Y * yAxis.Y + v.Z * zAxis.Y;
                double Z = origin.Z + v.X * xAxis.Z + v.Y * yAxis.Z + v.Z * zAxis.Z;
                ret.Add(new XbimPoint3D(X, Y, Z));
            }
            return ret;
        }

        /// <summary>
        /// Returns eight points: indices 0–3 are the base corners and 4–7 are the top corners, in
        /// the same order, so index i and i + 4 sit above each other.
        /// </summary>
        private static List<XbimPoint3D> GetBoxVertices(XbimPoint3D basePoint, XbimVector3D baseSize,
            XbimPoint3D topPoint, XbimVector3D topSize, XbimVector3D refVec)
        {
            XbimVector3D xAxis = refVec.Normalized();
            XbimVector3D zAxis = GetNormal(basePoint, topPoint);
            // Y is Z × X, which makes X, Y and Z a right-handed frame, so the counter-clockwise
            // local corner order faces along Z.
            XbimVector3D yAxis = zAxis.CrossProduct(xAxis).Normalized();

            // Corners run counter-clockwise from (−X, −Y). A base size of 2 by 4 gives local
            // corners (−1, −2), (1, −2), (1, 2) and (−1, 2), all at height 0.
            List<XbimPoint3D> baseVertices = new List<XbimPoint3D>
            {
                new XbimPoint3D(-baseSize.X / 2, -baseSize.Y / 2, 0),
                new XbimPoint3D(baseSize.X / 2, -baseSize.Y / 2, 0),
                new XbimPoint3D(baseSize.X / 2, baseSize.Y / 2, 0),
                new XbimPoint3D(-baseSize.X / 2, baseSize.Y / 2, 0)
            };

            List<XbimPoint3D> topVertices = new List<XbimPoint3D>();
            topVertices.Add(new XbimPoint3D(-topSize.X / 2, -topSize.Y / 2, 0));
            topVertices.Add(new XbimPoint3D(topSize.X / 2, -topSize.Y / 2, 0));
            topVertices.Add(new XbimPoint3D(topSize.X / 2, topSize.Y / 2, 0));
            topVertices.Add(new XbimPoint3D(-topSize.X / 2, topSize.Y / 2, 0));

            // Both ends share one frame, so they stay aligned. Only their origins differ, which
            // lets the top be offset or tilted along the base-to-top direction.
            List<XbimPoint3D> transformedBaseVertices = TransformPoints(baseVertices, basePoint, xAxis, yAxis, zAxis);
            List<XbimPoint3D> transformedTopVertices = TransformPoints(topVertices, topPoint, xAxis, yAxis, zAxis);

            List<XbimPoint3D> vertices = new List<XbimPoint3D>();
            vertices.AddRange(transformedBaseVertices);
            vertices.AddRange(transformedTopVertices);

            return vertices;
        }
        private static IfcFacetedBrep CreateFacetedBrep(IfcStore model, List<XbimPoint3D> vertices)
        {
            // The first two faces are the base and top caps, and the other four are the sides,
            // each joining an edge of the base to the matching edge of the top. The base runs
            // backwards so that its normal, like every other, points out of the box.
            List<List<XbimPoint3D>> faceVertices = new List<List<XbimPoint3D>>
            {
                new List<XbimPoint3D> { vertices[3], vertices[2], vertices[1], vertices[0] },
                new List<XbimPoint3D> { vertices[4], vertices[5], vertices[6], vertices[7] },
                new List<XbimPoint3D> { vertices[0], vertices[1], vertices[5], vertices[4] },
                new List<XbimPoint3D> { vertices[1], vertices[2], vertices[6], vertices[5] },
                new List<XbimPoint3D> { vertices[2], vertices[3], vertices[7], vertices[6] },
                new List<XbimPoint3D> { vertices[3], vertices[0], vertices[4], vertices[7] }
            };

            // Every face creates its own IfcCartesianPoint instances, so each corner is written
            // once per face it touches, giving 24 points in total.
            IfcClosedShell closedShell = model.Instances.New<IfcClosedShell>(cs =>
            {
                foreach (var faceVerts in faceVertices)
                {
                    IfcPolyLoop polyLoop = model.Instances.New<IfcPolyLoop>(pl =>
                    {
                        foreach (var vertex in faceVerts)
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
                        // Orientation true makes the loop order as listed define the face normal,
                        // so the winding chosen above decides which side is outside.
                        fob.Orientation = true;
                    });

                    IfcFace face = model.Instances.New<IfcFace>(f =>
                    {
                        f.Bounds.Add(faceOuterBound);
                    });

                    cs.CfsFaces.Add(face);
                }
            });

            return model.Instances.New<IfcFacetedBrep>(fb =>
            {
                fb.Outer = closedShell;
            });
        }
        /// <summary>
        /// Returns null before anything is added to the model when any of the four sizes is zero or
        /// negative.
        /// </summary>
        public static IfcFacetedBrep GetBoxAsMesh(IfcStore model, SR_Graphic comp)
        {
            XbimPoint3D basePoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("BOX_BASEPOINT"));
            XbimPoint3D topPoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("BOX_TOPPOINT"));
            double baseWidth = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("BOX_BASEWIDTH"));
            double baseLength = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("BOX_BASELENGTH"));
            double topWidth = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("BOX_TOPWIDTH"));
            double topLength = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("BOX_TOPLENGTH"));
            XbimVector3D refVec = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("BOX_REFVEC"));
            string layer = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));

            if (baseWidth <= 0 || baseLength <= 0 || topWidth <= 0 || topLength <= 0)
                return null;

            XbimVector3D baseSize = new XbimVector3D(baseWidth, baseLength, 0);
            XbimVector3D topSize = new XbimVector3D(topWidth, topLength, 0);

            List<XbimPoint3D> vertices = GetBoxVertices(basePoint, baseSize, topPoint, topSize, refVec);
            // The brep has to exist before colour and layer can be attached to it, so this call
            // comes before the two helper calls below.
            IfcFacetedBrep final = CreateFacetedBrep(model, vertices);

            // Create ColorRGB Object
            SR_IFC_ExportHelper.SetColor(model, final, comp.GetProperty("COLOR"));
            // Add brep to layer
            SR_IFC_ExportHelper.AddItemtoLayer(model, layer, final);
            return final;
        }
    }
}
