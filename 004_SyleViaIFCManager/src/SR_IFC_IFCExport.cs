/*
 * Exports a list of components to an IFC file. ExportSRComps creates a new model, runs the
 * graphics and helper set-up, then passes each component to ExportSRComp and saves the model to
 * the given path. ExportSRComp builds one IFC element in its own transaction. It gathers the
 * representation items made from the component's graphics into one Body shape. It attaches that
 * shape only when the shape has at least one item, then adds properties and commits. The model
 * sits in a static field that both methods share, so ExportSRComp relies on ExportSRComps having
 * set it first.
 */
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.HvacDomain;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.RepresentationResource;

namespace SyleVia.IFCManager
{
    public class SR_IFC_IFCExport
    {
        /// <summary>
        /// Holds the model for the export in progress; ExportSRComps assigns it and ExportSRComp
        /// reads it.
        /// </summary>
        private static IfcStore m_Model;

        private static void ExportSRComp(SR_Component srComp)
        {
            var model = m_Model;
            using (var txn = model.BeginTransaction("Create IFC Component"))
            {
                IfcElement ifcPipe = SR_IFC_ExportHelper.GetIFCClass(m_Model, srComp);
                var shape = model.Instances.New<IfcShapeRepresentation>();
                // FirstOrDefault gives null when the model holds no geometric context, and that
                // null then becomes the shape's context.
                var rep = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
                shape.ContextOfItems = rep;
                shape.RepresentationType = "SweptSolid";
                shape.RepresentationIdentifier = "Body";
                // add graphics
                if (srComp.Graphics != null)
                {
                    // A graphic whose conversion returns null is skipped, so the shape never holds
                    // a null item.
                    foreach (SR_Graphic srGraphic in srComp.Graphics)
                    {
                        IfcRepresentationItem ifcRepItem = SR_IFC_BasicGraphics.GetGraphics(model, srGraphic);
                        if (ifcRepItem != null)
                        {
                            shape.Items.Add(ifcRepItem);
                        }
                    }
                }
                // A component that yields no items keeps no representation or placement, but it
                // still gets its properties and is committed.
                if (shape.Items.Count > 0)
                {
                    var prsd = model.Instances.New<IfcProductDefinitionShape>();
                    prsd.Representations.Add(shape);
                    ifcPipe.Representation = prsd;
                    // The graphics are in world coordinates, so the placement is the identity at
                    // the origin.
                    var lp = model.Instances.New<IfcLocalPlacement>(p => p.RelativePlacement = model.Instances.New<IfcAxis2Placement3D>(a => a.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXYZ(0, 0, 0))));
                    ifcPipe.ObjectPlacement = lp;
                }
                // add properties to comp
                SR_IFC_ExportHelper.AddPropertiestoComp(model, ifcPipe, srComp);
                // One commit per component, so each component's instances are written before the
                // next component starts.
                txn.Commit();
            }
        }


        // this method provides an entry to export sr_comps to ifc file
        public static void ExportSRComps(List<SR_Component> srCompList, string ifcFilePath, string projectName = "Test")
        {
            // create ifc basic model
            m_Model =  SR_IFC_ExportHelper.CreateandInitModel(projectName);
            // initialize settings
            SR_IFC_BasicGraphics.Initialize();
            // These calls run after the model exists and before any component is exported.
            SR_IFC_ExportHelper.Initialize();
            SR_IFC_ExportHelper.InitializeLogger();
            // add components
            foreach (SR_Component srComp in srCompList)
            {
                // Each call opens and commits its own transaction, and the components are
                // processed in list order.
                ExportSRComp(srComp);
            }
            // save ifc file
            m_Model.SaveAs(ifcFilePath);
        }


        // this is a test method
        public static IfcExtrudedAreaSolid getBasicProfileDescirption(IfcStore model)
        {
            double radius = 4;
            XbimPoint3D startPoint = new XbimPoint3D(0, 0, 0);
            XbimPoint3D endPoint = new XbimPoint3D(0, 0, 100);
            IfcExtrudedAreaSolid extrudedPipeSegment = null;
            using (var txn = model.BeginTransaction("Create Wall"))
            {
                var pipeProfile = model.Instances.New<IfcCircleProfileDef>();
                pipeProfile.ProfileType = IfcProfileTypeEnum.AREA;
                pipeProfile.Radius = radius;
                extrudedPipeSegment = model.Instances.New<IfcExtrudedAreaSolid>();
                // The depth comes from the two fixed points, which lie 100 apart along Z.
                extrudedPipeSegment.Depth = SR_IFC_ExportHelper.CalculateDistance(startPoint, endPoint);
                extrudedPipeSegment.SweptArea = pipeProfile;
                extrudedPipeSegment.ExtrudedDirection = model.Instances.New<IfcDirection>();
                // The extrusion runs along +Z, the same direction as going from startPoint to
                // endPoint.
                extrudedPipeSegment.ExtrudedDirection.SetXYZ(0, 0, 1);
                var origin = model.Instances.New<IfcCartesianPoint>();
                origin.SetXYZ(0, 0, 0);
                extrudedPipeSegment.Position = model.Instances.New<IfcAxis2Placement3D>();
                extrudedPipeSegment.Position.Location = origin;
                txn.Commit();
            }
            return extrudedPipeSegment;
        }


        // this is a test method
        private static IfcPipeSegment CreatePipe(IfcStore model, string className)
        {
            IfcPipeSegment ifcPipe = null;
            // This call runs and commits its own transaction, which ends before the one below
            // begins.
            IfcExtrudedAreaSolid extrudedPipeSegment = getBasicProfileDescirption(model);
            
            using (var txn = model.BeginTransaction("Create Wall"))
            {
                // The requested class name is stored as the segment's Name, and the entity is
                // always a pipe segment.
                ifcPipe = model.Instances.New<IfcPipeSegment>(p => p.Name = className);

                var shape = model.Instances.New<IfcShapeRepresentation>();
                var rep = model.Instances.OfType<IfcGeometricRepresentationContext>().FirstOrDefault();
                shape.ContextOfItems = rep;
                shape.RepresentationType = "SweptSolid";
                shape.RepresentationIdentifier = "Body";
                shape.Items.Add(extrudedPipeSegment);
                var prsd = model.Instances.New<IfcProductDefinitionShape>();
                prsd.Representations.Add(shape);
                ifcPipe.Representation = prsd;
                // The solid is already placed at the origin, so this placement is the identity.
                var lp = model.Instances.New<IfcLocalPlacement>(p => p.RelativePlacement = model.Instances.New<IfcAxis2Placement3D>(a => a.Location = model.Instances.New<IfcCartesianPoint>(pt => pt.SetXYZ(0, 0, 0))));
                ifcPipe.ObjectPlacement = lp;
                txn.Commit();
            }
            return ifcPipe;
        }
    }
}
