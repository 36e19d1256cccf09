/*
 * Builds an IFC dome solid from a graphic component's properties. GetDomeAsSolid reads the center,
 * normal, radius, height and color, and traces a quarter-ellipse arc in the XY plane with
 * Generate3DEllipsePoints. It closes that arc through the origin and turns it into an area profile
 * with CreateProfileDef. MakeRevolveAreaSolid then spins the profile a full turn about the
 * profile's X axis. A placement moves the solid to the center point and turns its local X axis,
 * the apex direction, onto the normal.
 */
using System;
using System.Collections.Generic;
using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Common.Step21;
using Xbim.Common;
using Xbim.Common.Geometry;

namespace SyleVia.IFCManager
{
    public class SR_IFC_Dome
    {
        /// <summary>
        /// Returns nSegments + 1 points on the first quadrant of an ellipse, running from (xRadius,
        /// 0, 0) to about (0, yRadius, 0), all with z = 0.
        /// </summary>
        private static List<XbimPoint3D> Generate3DEllipsePoints(double xRadius, double yRadius, int nSegments)
        {
            List<XbimPoint3D> ellipsePoints = new List<XbimPoint3D>();
            // The steps cover a quarter turn: with nSegments = 8 the step is 2π/32 = π/16, so i =
            // 8 lands on π/2.
            double angleIncrement = (2 * Math.PI) / (nSegments * 4); // Increment for each segment

            // The inclusive bound keeps the end point of the quarter arc.
            for (int i = 0; i <= nSegments; i++)
            {
                double angle = i * angleIncrement;
                double x = xRadius * Math.Cos(angle);
                double y = yRadius * Math.Sin(angle);
                ellipsePoints.Add(new XbimPoint3D(x, y, 0));
            }

            return ellipsePoints;
        }

        
        /// <summary>
        /// Makes one IfcCartesianPoint per input point, in the same order and including repeated
        /// coordinates, and joins them into the polyline that bounds an area profile. The caller
        /// closes the outline by repeating the first point.
        /// </summary>
        private static IfcArbitraryClosedProfileDef CreateProfileDef(IfcStore model, List<XbimPoint3D> profilePoints)
        {
            var ifcProfilePoints = new List<IfcCartesianPoint>();
            foreach (var point in profilePoints)
            {
                ifcProfilePoints.Add(model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(point.X, point.Y, point.Z)));
            }

            var polyline = model.Instances.New<IfcPolyline>(pl =>
            {
                foreach (var p in ifcProfilePoints)
                {
                    pl.Points.Add(p);
                }
            });

            return model.Instances.New<IfcArbitraryClosedProfileDef>(apd =>
            {
                apd.ProfileType = IfcProfileTypeEnum.AREA;
                apd.OuterCurve = polyline;
            });
        }

        /// <summary>
        /// sweepAngle is taken in radians and stored in degrees. The revolve axis runs through
        /// cnPnt along normal in the solid's local frame, and Position is left for the caller to
        /// set.
        /// </summary>
        public static IfcRevolvedAreaSolid MakeRevolveAreaSolid(IfcStore model, IfcProfileDef profile, XbimPoint3D cnPnt, XbimVector3D normal, double sweepAngle)
        {
            var revolvedAreaSolid = model.Instances.New<IfcRevolvedAreaSolid>();
            revolvedAreaSolid.SweptArea = profile;
            // For example, 2π becomes 360.
            revolvedAreaSolid.Angle = sweepAngle * (180 / Math.PI);

            var axisPlacement = model.Instances.New<IfcAxis1Placement>(axis1Placement =>
            {
                axis1Placement.Location = model.Instances.New<IfcCartesianPoint>(p => p.SetXYZ(cnPnt.X, cnPnt.Y, cnPnt.Z));
                axis1Placement.Axis = model.Instances.New<IfcDirection>(d => d.SetXYZ(normal.X, normal.Y, normal.Z));
            });
            revolvedAreaSolid.Axis = axisPlacement;
           
            return revolvedAreaSolid;
        }

        /// <summary>
        /// Returns null when the radius or height is zero or negative, so callers must handle a
        /// null result.
        /// </summary>
        public static IfcRevolvedAreaSolid GetDomeAsSolid(IfcStore model, SR_Graphic comp)
        {
            var centerP = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("DOME_CENTERPOINT")); // center point
            var normal = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("DOME_NORMAL")); // normal
            var radius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("DOME_RADIUS")); // radius
            var height = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("DOME_HEIGHT")); // height
            var layer = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));

            // check validity
            if (radius <= 0.0 || height <= 0.0)
            {
                return null;
            }


            // Generate 3D points for the elliptical profile
            // Generate a list of points that represent an ellipse
            int numberOfPoints = 8; // Ellipse resolution
            // Height is passed as xRadius, so the arc runs from (height, 0) on the revolve axis to
            // about (0, radius). The dome rises along X and its base radius lies along Y.
            var profilePoints = Generate3DEllipsePoints(height, radius, numberOfPoints);
           
            // add a reference point at [0,0,0]
            profilePoints.Add(XbimPoint3D.Zero);
            // close shape
            profilePoints.Add(profilePoints[0]);
            
            // After the origin and a copy of the first point are appended, the 8-segment outline
            // has 11 points: the arc, a corner at the origin, and a return to (height, 0), which
            // encloses a quarter-ellipse.
            var profileDef = CreateProfileDef(model, profilePoints);            
            
            // revolve dome profile about its X axis, which lies in the profile's plane and which
            // the Position below turns onto the normal
            var revolvedDomeSolid = MakeRevolveAreaSolid(model, profileDef, new XbimPoint3D(0, 0, 0), new XbimVector3D(1, 0, 0), 360 / 180 * Math.PI);           
            
            // The full-turn sweep above is 360 / 180 * π, where the integer division gives 2, so
            // the sweep is 2π and is stored as 360.
            var normalDir = normal.Normalized();

            revolvedDomeSolid.Position = model.Instances.New<IfcAxis2Placement3D>(p =>
            {
                p.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXYZ(centerP.X, centerP.Y, centerP.Z));
                // RefDirection is the local X axis, which is the revolve axis, so the dome's apex
                // points along the normal.
                p.RefDirection = model.Instances.New<IfcDirection>(d => d.SetXYZ(normalDir.X, normalDir.Y, normalDir.Z));

                // Ensure RefDirection is not parallel to Axis
                XbimVector3D axisDirection = normalDir.CrossProduct(new XbimVector3D(0, 0, 1));
                // For a normal of (0, 0, 1), the cross product with Z is zero, so Y is used
                // instead, which gives an Axis of (-1, 0, 0).
                if (axisDirection.Length < 1e-6)
                {
                    axisDirection = normalDir.CrossProduct(new XbimVector3D(0, 1, 0));
                }
                axisDirection = axisDirection.Normalized();
                p.Axis = model.Instances.New<IfcDirection>(d => d.SetXYZ(axisDirection.X, axisDirection.Y, axisDirection.Z));                           
            });

            // The color from the COLOR property is applied to the solid itself before it is
            // returned.
            SR_IFC_ExportHelper.SetColor(model, revolvedDomeSolid, comp.GetProperty("COLOR"));
            return revolvedDomeSolid;
        }
    }
}
