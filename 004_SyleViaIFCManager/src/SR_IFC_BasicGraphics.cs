/*
 * Turns an SR_Graphic shape description into an IFC4 geometry item created inside the given Xbim
 * IfcStore. GetGraphics picks a builder from the graphic's Type string. Cylinders, tori and
 * spheres are built here from named geometry properties, and cones, mitered pipes, boxes and domes
 * go to their own builder classes. The three local builders read their inputs through
 * SR_IFC_ExportHelper, create new entities in model.Instances, then give the finished item a
 * colour and a layer before returning it. An unrecognised type is appended to a temporary log file
 * and produces null, so callers must allow for a null item.
 */
using Xbim.Ifc;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Common.Geometry;
using Xbim.Ifc4.Interfaces;
using System;
using Xbim.Ifc4.Kernel;
using Xbim.Common.Step21;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.TopologyResource;
using System.IO;

namespace SyleVia.IFCManager
{
    class SR_IFC_BasicGraphics
    {
        /// <summary>
        /// Every unknown shape type is appended to this file in the temporary folder.
        /// </summary>
        private static string logFilePath = Path.Combine(Path.GetTempPath(), "debug_log.txt");
        public static void Initialize()
        {

        }
        /// <summary>
        /// Builds a circular extrusion that runs from START_POINT to END_POINT. The profile is
        /// extruded by the distance between the two points, and a placement puts the solid's origin
        /// at the start point with its extrusion axis pointing toward the end point.
        /// </summary>
        private static IfcRepresentationItem GetCylinder(IfcStore model, SR_Graphic comp)
        {
            // GetGraphics only calls this for that type, so the guard matters only when the method
            // is called some other way.
            if(comp.Type != "ST_CYLINDER")
                return null;

            var s_ptCoord = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("START_POINT"));
            var e_ptCoord = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("END_POINT"));
            var radius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("RADIUS"));
            // The cylinder's length comes from the two end points rather than from a stored
            // property. For example, (0,0,0) to (0,0,3) gives a height of 3.
            var height = SR_IFC_ExportHelper.CalculateDistance(s_ptCoord, e_ptCoord);
            var layer = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));

            var profile = SR_IFC_ModelBuilder.MakeCircleProfileDef(model, radius);
            var solid = SR_IFC_ModelBuilder.MakeExtrudedAreaSolid(model, profile, height);

            // The start-to-end vector is normalised and becomes the placement's Z axis, which sets
            // the direction of the extrusion.
            var axisVector = new XbimVector3D(e_ptCoord.X - s_ptCoord.X, e_ptCoord.Y - s_ptCoord.Y, e_ptCoord.Z - s_ptCoord.Z);
            var dir = axisVector.Normalized();
            var axis = model.Instances.New<IfcAxis2Placement3D>(p =>
            {
                p.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXYZ(s_ptCoord.X, s_ptCoord.Y, s_ptCoord.Z));
                p.Axis = model.Instances.New<IfcDirection>(d => d.SetXYZ(dir.X, dir.Y, dir.Z));
                // RefDirection has to be perpendicular to the axis, so it is taken as the cross
                // product of the axis with global Z. For an axis of (1,0,0) this gives (0,-1,0).
                var refVector = dir.CrossProduct(new XbimVector3D(0, 0, 1));
                // An axis parallel to Z gives a near-zero cross product, which cannot be
                // normalised into a direction, so global Y is used instead. For an axis of (0,0,1)
                // the result is (-1,0,0).
                if (refVector.Length < 1e-6)
                    refVector = dir.CrossProduct(new XbimVector3D(0, 1, 0));
                var xDirection = refVector.Normalized();
                p.RefDirection = model.Instances.New<IfcDirection>(d => d.SetXYZ(xDirection.X, xDirection.Y, xDirection.Z));

            });
            // The solid's position replaces the placement that MakeExtrudedAreaSolid set, so the
            // extrusion starts at the start point and not at the origin.
            solid.Position = axis;

            // Colour and layer are attached after the geometry is complete, and the same order is
            // used for each shape built here.
            SR_IFC_ExportHelper.SetColor(model, solid, comp.GetProperty("COLOR"));
            SR_IFC_ExportHelper.AddItemtoLayer(model, layer, solid);

            return solid;
        }

        /// <summary>
        /// Builds a torus segment by sweeping a disk of TORUS_TUBESTARTRADIUS along an arc. The arc
        /// lies on a circle around TORUS_CENTERPOINT, and the circle's radius is the distance from
        /// the centre to TORUS_TUBESTARTPOINT. For example, a centre at (0,0,0) and a tube start at
        /// (5,0,0) give a major radius of 5.
        /// </summary>
        private static IfcRepresentationItem GetTorus(IfcStore model, SR_Graphic comp)
        {
            if (comp.Type != "SR_TORUS")
                return null;

            var tubeStartPoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("TORUS_TUBESTARTPOINT"));
            var tubeStartAxis = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("TORUS_STARTAXIS"));
            var tubeStartRadius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("TORUS_TUBESTARTRADIUS"));
            var centerPoint = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("TORUS_CENTERPOINT"));
            var normal = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("TORUS_NORMAL"));
            var sweepAngle = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("TORUS_SWEEPNGLLE"));
            var startAngle = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("TORUS_STARTANGLLE"));
            var layer = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));
            
            //  Calculate the major radius
            var majorRadius = SR_IFC_ExportHelper.CalculateDistance(tubeStartPoint, centerPoint);

            // Step 1: Define the circular cross-section of the torus
            var circle = model.Instances.New<IfcCircleProfileDef>(p =>
            {
                p.ProfileType = IfcProfileTypeEnum.AREA;
                // This circle profile only feeds the local variable. The swept solid below gets
                // its thickness from its own Radius.
                p.Radius = tubeStartRadius; // Tube thickness
                p.Position = model.Instances.New<IfcAxis2Placement2D>(pos =>
                {
                    pos.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXY(0, 0));
                });
            });

            // Step 2: Define the circular path for the torus
            var xDirection = tubeStartAxis.Normalized();
            var zDirection = normal.Normalized();
            // TORUS_STARTAXIS sets the arc's reference X direction, from which angles are
            // measured, and TORUS_NORMAL sets the plane's Z axis. So the arc lies in the plane
            // perpendicular to the normal.
            var arcPosition = model.Instances.New<IfcAxis2Placement3D>(p =>
            {
                p.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXYZ(centerPoint.X, centerPoint.Y, centerPoint.Z));
                p.RefDirection = model.Instances.New<IfcDirection>(d => d.SetXYZ(xDirection.X, xDirection.Y, xDirection.Z));
                p.Axis = model.Instances.New<IfcDirection>(d => d.SetXYZ(zDirection.X, zDirection.Y, zDirection.Z));
            });

            var basisCurve = model.Instances.New<IfcCircle>(c =>
            {
                c.Position = arcPosition;
                c.Radius = majorRadius;
            });

            // The arc is cut from the full circle by parameter values, not by points. A start of 0
            // with a sweep of 90 trims from 0 to 90, and the two values are read as angles in the
            // model's plane-angle unit.
            var trimmedCurve = model.Instances.New<IfcTrimmedCurve>(tc =>
            {
                tc.BasisCurve = basisCurve;

                tc.Trim1.Add(new IfcParameterValue(startAngle));
                tc.Trim2.Add(new IfcParameterValue(startAngle + sweepAngle));
                // SenseAgreement true makes the arc run from Trim1 to Trim2 in the circle's own
                // direction, so a positive sweep goes counter-clockwise about the normal.
                tc.SenseAgreement = true;
                tc.MasterRepresentation = IfcTrimmingPreference.PARAMETER;
            });

            // Step 3: Sweep the circular cross-section along the path
            var torus = model.Instances.New<IfcSweptDiskSolid>(s =>
            {
                s.Directrix = trimmedCurve; // The circular path
                s.Radius = tubeStartRadius; // Radius of the cross-section
                s.InnerRadius = 0.0;       // Solid (not hollow)
                // The sweep runs over the trimmed range, in the basis circle's parameters.
                s.StartParam = startAngle;
                s.EndParam = startAngle + sweepAngle;
            });

            SR_IFC_ExportHelper.SetColor(model, torus, comp.GetProperty("COLOR"));
            SR_IFC_ExportHelper.AddItemtoLayer(model, layer, torus);

            return torus;
        }

        /// <summary>
        /// Builds a sphere centred at SPHERE_CENTERPOINT with radius SPHERE_RADIUS. The placement
        /// sets only a location, so the sphere keeps the default axes.
        /// </summary>
        public static IfcRepresentationItem GetSphere(IfcStore model, SR_Graphic comp)
        {
            if (comp.Type != "SR_SPHERE")
                return null;
            var centerPt = SR_IFC_ExportHelper.GetXbimPoint3D(comp.GetProperty("SPHERE_CENTERPOINT"));
            var radius = SR_IFC_ExportHelper.GetXbimDouble(comp.GetProperty("SPHERE_RADIUS"));
            var layer = SR_IFC_ExportHelper.GetXbimString(comp.GetProperty("LAYER"));
            var normal = SR_IFC_ExportHelper.GetXbimVector3D(comp.GetProperty("SPHERE_NORMAL"));

            var sphere = model.Instances.New<IfcSphere>(s =>
            {
                s.Position = model.Instances.New<IfcAxis2Placement3D>(p =>
                {
                    p.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXYZ(centerPt.X, centerPt.Y, centerPt.Z));
                });
                s.Radius = radius;
            });
            // The sphere primitive is wrapped as the root of a CSG solid, and that wrapper is the
            // item that gets the colour and layer and is returned.
            var rep = model.Instances.New<IfcCsgSolid>(cs =>
            {
                cs.TreeRootExpression = sphere;
            });

            SR_IFC_ExportHelper.SetColor(model, rep, comp.GetProperty("COLOR"));
            SR_IFC_ExportHelper.AddItemtoLayer(model, layer, rep);

            return rep;
        }

        /// <summary>
        /// This builder and the next three only hand over to their shape classes. Any type check,
        /// colour or layer work for those shapes happens there.
        /// </summary>
        public static IfcRepresentationItem GetMiteredPipe(IfcStore model, SR_Graphic comp)
        {
            return SR_IFC_MiteredPipe.GetMiteredPipeAsMesh(model, comp);
        }
        public static IfcRepresentationItem GetCone(IfcStore model, SR_Graphic comp)
        {
            return SR_IFC_Cone.GetConeAsMesh(model, comp);
        }
        public static IfcRepresentationItem GetBox(IfcStore model, SR_Graphic comp)
        {
            return SR_IFC_Box.GetBoxAsMesh(model, comp);
        }

        public static IfcRepresentationItem GetDome(IfcStore model, SR_Graphic comp)
        {
            return SR_IFC_Dome.GetDomeAsSolid(model, comp);
        }
        /// <summary>
        /// Opens the file in append mode on every call and closes it again, so each message becomes
        /// one more line that stays in the file between runs.
        /// </summary>
        private static void LogDebugInfo(string message)
        {
            // Open the file for appending (creates the file if it doesn't exist)
            using (StreamWriter writer = new StreamWriter(logFilePath, true))
            {
                writer.WriteLine(message);
            }
        }

        /// <summary>
        /// Entry point for every shape. The Type string must match one of the cases exactly,
        /// including its prefix, which is ST_ for the cylinder and SR_ for the others.
        /// </summary>
        public static IfcRepresentationItem GetGraphics(IfcStore model, SR_Graphic comp)
        {
            switch(comp.Type)
            {
                case "ST_CYLINDER":
                    return GetCylinder(model, comp);
                case "SR_TORUS":
                    return GetTorus(model, comp);
                case "SR_SPHERE":
                    return GetSphere(model, comp);
                case "SR_CONE":
                    return GetCone(model, comp);
                case "SR_MITEREDCYLINDER":
                    return GetMiteredPipe(model, comp);
                case "SR_BOX":
                    return GetBox(model, comp);
                case "SR_DOME":
                    return GetDome(model, comp);
                // Any other type, including null, is written to the log, and the caller gets no
                // item.
                default:
                    LogDebugInfo(comp.Type);
                    return null;
            }
        }
    }
}
