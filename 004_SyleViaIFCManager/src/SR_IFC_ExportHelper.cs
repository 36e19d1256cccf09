/*
 * Builds an IFC4 model with the Xbim toolkit from SR_ component data, supplying the steps a caller
 * strings together: create the store with a project, pick an IFC element class for each component,
 * attach its property set, place extruded solids from a matrix, group items into named
 * presentation layers and colour them. Source values arrive as typed SR_GeomProperty wrappers, and
 * the GetXbim* readers turn them into Xbim values with a fallback when the type tag does not
 * match. Layer assignments are cached by name in one static dictionary that lives until Initialize
 * clears it. CreateandInitModel and AddNewSurfaceStyle open their own transactions, while the
 * other helpers that create instances open none and run inside whatever transaction the caller
 * holds.
 */
using SyleVia.IFCManager;
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common.Geometry;
using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.HvacDomain;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.Kernel;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.ProductExtension;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.SharedComponentElements;

namespace SyleVia.IFCManager
{
    /// <summary>
    /// Every member except AddNewSurfaceStyle is static, so the layer cache below is process-wide
    /// state rather than per instance.
    /// </summary>
    class SR_IFC_ExportHelper
    {
        /// <summary>
        /// Layer name to its assignment; null until the first AddItemtoLayer call and shared by
        /// every model built in the process.
        /// </summary>
        static Dictionary<string, IfcPresentationLayerAssignment> mLayerObjList;

        public static void Initialize()
        {
            // The next AddItemtoLayer then starts an empty dictionary, so assignments created in
            // an earlier store are not reused when a new model is built.
            mLayerObjList = null;
        }

        /// <summary>
        /// Replaces the solid's Position with a new placement: the location is the matrix's
        /// translation row (OffsetX/Y/Z), the local Z axis is the second row and the reference X
        /// direction is the first row; for the identity matrix that gives Axis (0,1,0) and
        /// RefDirection (1,0,0).
        /// </summary>
        public static void ApplyMat3DTransform(IfcStore model, IfcExtrudedAreaSolid ifcItem, XbimMatrix3D mat)
        {
            IfcCartesianPoint ifcCPoint = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcCartesianPoint>(); ;
            ifcCPoint.SetXYZ(mat.OffsetX, mat.OffsetY, mat.OffsetZ);
            ifcItem.Position = model.Instances.New<IfcAxis2Placement3D>();
            ifcItem.Position.Location = ifcCPoint;
            ifcItem.Position.Axis = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcDirection>(d => d.SetXYZ(mat.M21, mat.M22, mat.M23));
            ifcItem.Position.RefDirection = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcDirection>(d => d.SetXYZ(mat.M11, mat.M12, mat.M13));
            ifcItem.Position.Axis = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcDirection>(d => d.SetXYZ(mat.M21, mat.M22, mat.M23));
            ifcItem.Position.RefDirection = model.Instances.New<Xbim.Ifc4.GeometryResource.IfcDirection>(d => d.SetXYZ(mat.M11, mat.M12, mat.M13));
        }

        /// <summary>
        /// The first call for a name creates one IfcPresentationLayerAssignment and caches it;
        /// later calls append to the same one, so adding two items to "Pipes" yields a single layer
        /// holding both. Names are compared case-sensitively by the default dictionary comparer.
        /// </summary>
        public static void AddItemtoLayer(IfcStore model, string layerName, IfcLayeredItem item)
        {
            IfcPresentationLayerAssignment pLayer = null;
            if (mLayerObjList == null)
            {
                mLayerObjList = new Dictionary<string, IfcPresentationLayerAssignment>();
            }
            if (mLayerObjList.ContainsKey(layerName)) { 
                pLayer = mLayerObjList[layerName];
                pLayer.AssignedItems.Add(item);
            }
            else
            {
                pLayer = model.Instances.New<IfcPresentationLayerAssignment>(layer =>
                {
                    layer.Name = layerName;
                    layer.AssignedItems.Add(item);
                });
                // Caching here is what makes the next call with this name reach the branch above
                // instead of creating a second layer.
                mLayerObjList.Add(layerName, pLayer);
            }
        }

        /// <summary>
        /// Each call adds a new chain styled item, surface style for both sides, rendering, RGB
        /// colour, pointing at the item; existing styles on the item are neither reused nor
        /// removed.
        /// </summary>
        public static void SetColor(IfcStore model, IfcRepresentationItem ifcComp, SR_GeomProperty geomProperty)
        {
          
            // When the property is not a colour, the values are whatever a fresh XbimColour holds,
            // since GetXbimColour only fills them for SR_DT_Color.
            XbimColour curColour = GetXbimColour(geomProperty);
            model.Instances.New<IfcStyledItem>(styleItem =>
            {
                styleItem.Item = ifcComp;
                styleItem.Styles.Add(model.Instances.New<IfcSurfaceStyle>(style =>
                {
                    style.Side = IfcSurfaceSide.BOTH;
                    style.Styles.Add(model.Instances.New<IfcSurfaceStyleRendering>(rendering =>
                    {
                        rendering.SurfaceColour = model.Instances.New<IfcColourRgb>(colour =>
                        {
                            colour.Name = curColour.Name;
                            colour.Red = curColour.Red;
                            colour.Green = curColour.Green;
                            colour.Blue = curColour.Blue;
                        });
                    }));
                }));
            });   
        }

        /// <summary>
        /// Same chain as SetColor, but only the colour name comes from the property; the RGB is
        /// fixed at 0.1, 0.1, 0.8.
        /// </summary>
        public static void SetColor2(IfcStore model, IfcRepresentationItem ifcComp, SR_GeomProperty geomProperty)
        {
            XbimColour curColour = GetXbimColour(geomProperty);
            model.Instances.New<IfcStyledItem>(styleItem =>
            {
                styleItem.Item = ifcComp;
                styleItem.Styles.Add(model.Instances.New<IfcSurfaceStyle>(style =>
                {
                    style.Side = IfcSurfaceSide.BOTH;
                    style.Styles.Add(model.Instances.New<IfcSurfaceStyleRendering>(rendering =>
                    {
                        rendering.SurfaceColour = model.Instances.New<IfcColourRgb>(colour =>
                        {
                            colour.Name = curColour.Name;
                            colour.Red = 0.1;
                            colour.Green = 0.1;
                            colour.Blue = 0.8;
                        });
                    }));
                }));
            });
        }

        /// <summary>
        /// Puts every entry of the component's property dictionary into one property set named
        /// "Basic set of properties", linked to the IFC object through a single
        /// IfcRelDefinesByProperties.
        /// </summary>
        public static void AddPropertiestoComp(IfcStore model, IfcObjectDefinition ifcComp, SR_Component srComp)
        {
            // Nothing is created for a null component or null dictionary; an empty dictionary
            // still creates the relation and an empty set.
            if (srComp == null || srComp.Properties == null)
            {
                return;
            }
            Dictionary<string, SR_Property> mPropDict = srComp.Properties;

            IfcRelDefinesByProperties relDefinesByProperties = model.Instances.New<IfcRelDefinesByProperties>();

            IfcPropertySet basicPSet = model.Instances.New<IfcPropertySet>(pSet => { pSet.Name = "Basic set of properties"; });


            relDefinesByProperties.RelatedObjects.Add(ifcComp);
            relDefinesByProperties.RelatingPropertyDefinition = basicPSet;

            foreach (var propPair in mPropDict)
            {
                var property = mPropDict[propPair.Key];

                var ifcProperty = model.Instances.New<IfcPropertySingleValue>();
                ifcProperty.Name = propPair.Key;
                // Strings become IfcText, doubles IfcNumericMeasure, and points and vectors their
                // text form; any other type, such as SR_DT_Int or a colour, leaves NominalValue
                // unset while the named property is still added. A Value whose runtime type
                // differs from its tag makes the cast throw.
                switch (property.Type)
                {
                    case SR_PropertyType.SR_DT_String:
                        ifcProperty.NominalValue = new IfcText((string)property.Value);
                        break;
                    case SR_PropertyType.SR_DT_Double:
                        ifcProperty.NominalValue = new IfcNumericMeasure((double)property.Value);
                        break;
                    case SR_PropertyType.SR_DT_Point3D:
                        {
                            SR_Point3D curP3D = (SR_Point3D)property.Value;
                            ifcProperty.NominalValue = new IfcText(curP3D.ToP3DString());
                            break;
                        }
                    case SR_PropertyType.SR_DT_Vector3D:
                        {
                            SR_Vector3D curV3D = (SR_Vector3D)property.Value;
                            ifcProperty.NominalValue = new IfcText(curV3D.ToV3DString());
                            break;
                        }
                }

                basicPSet.HasProperties.Add(ifcProperty);
            }
        }

        /// <summary>
        /// Creates an IFC4x1 store backed by an Esent database and adds the single IfcProject,
        /// named by the caller, in a committed transaction before returning the model.
        /// </summary>
        public static IfcStore CreateandInitModel(string projectName)
        {
            IfcStore model;
            var credentials = new XbimEditorCredentials
            {
                ApplicationDevelopersName = "Sample Developers",
                ApplicationFullName = "SyleVia",
                ApplicationIdentifier = "SR",
                ApplicationVersion = "1.0",
                EditorsFamilyName = "Doe",
                EditorsGivenName = "Jane",
                EditorsOrganisationName = "Example Organisation",
            };
            model = IfcStore.Create(credentials, Xbim.Common.Step21.XbimSchemaVersion.Ifc4x1, Xbim.IO.XbimStoreType.EsentDatabase);
            
            using (var txn = model.BeginTransaction("Initialise Model"))
            {
                var project = model.Instances.New<IfcProject>();
               
                // Sets the project's units from Xbim's UK SI preset before the name is applied.
                project.Initialize(Xbim.Common.ProjectUnits.SIUnitsUK);
                project.Name = projectName;

                txn.Commit();
            }

            return model;
        }

        public static void InitializeLogger()
        {
        }

        /// <summary>
        /// Straight-line distance; for (0,0,0) and (3,4,0) it gives sqrt(9+16+0) = 5.
        /// </summary>
        public static double CalculateDistance(XbimPoint3D point1, XbimPoint3D point2)
        {
            double dX = point2.X - point1.X;
            double dY = point2.Y - point1.Y;
            double dZ = point2.Z - point1.Z;

            return Math.Sqrt(dX * dX + dY * dY + dZ * dZ);
        }

        /// <summary>
        /// Creates one IfcElement for the component, with its name chosen from the properties and
        /// its IFC type chosen from substrings of the class string.
        /// </summary>
        public static IfcElement GetIFCClass(IfcStore model, SR_Component srComp)
        {
            string curClass = srComp.Class;

            string sLabel = curClass;

            SR_Property prop;
            // Piping components are named by their "LongDescription" property, others by "Tag";
            // without that property the class string is the name. Properties must be non-null
            // here, unlike in AddPropertiestoComp.
            if (srComp.Type=="Piping")
            {
                if (srComp.Properties.TryGetValue("LongDescription", out prop))
                {
                    sLabel = (string)prop.Value;
                }
            }
            else
            {
                if (srComp.Properties.TryGetValue("Tag", out prop))
                {
                    sLabel = (string)prop.Value;
                }
            }
            IfcElement iElem = null;

            // Tests run in order and the first match wins, so "VALVE_TEE" becomes IfcValve and
            // "ELBOW_90" becomes IfcPipeFitting. Contains is case-sensitive, so "elbow" and any
            // unmatched class fall through to IfcPipeSegment.
            if (curClass.Contains("VALVE") || curClass.Contains("VALV"))
                {
                    iElem = model.Instances.New<IfcValve>(p => p.Name = sLabel);
                }
            else if (curClass.Contains("ELBOW") || curClass.Contains("TEE") || curClass.Contains("REDUCER"))
                {
                    iElem = model.Instances.New<IfcPipeFitting>(p => p.Name = sLabel);
                }
                else if (curClass.Contains("FLANGE") || curClass.Contains("GASKET") || curClass.Contains("BUTTWELD"))
                {
                    iElem = model.Instances.New<IfcFastener>(p => p.Name = sLabel);
                }
                else
                {                   
                    iElem = model.Instances.New<IfcPipeSegment>(p => p.Name = sLabel);
                }

            return iElem;
        }

        /// <summary>
        /// Returns a rotation that turns the source direction onto the target direction about their
        /// common perpendicular, combined with a translation equal to targetStart minus
        /// sourceStart. Under row vectors a point is rotated about the origin first and then
        /// translated.
        /// </summary>
        public static XbimMatrix3D CalculateTransformationMatrix(XbimPoint3D sourceStart, XbimPoint3D sourceEnd, XbimPoint3D targetStart, XbimPoint3D targetEnd)
        {
            // Calculate the translation vector
            XbimVector3D translation = targetStart - sourceStart;

            // Calculate the direction vectors of both axes
            XbimVector3D sourceDir = sourceEnd - sourceStart;
            XbimVector3D targetDir = targetEnd - targetStart;

            // Normalize the direction vectors
            double sourceLen = sourceDir.Length;
            double targetLen = targetDir.Length;

            sourceDir = sourceDir.Normalized();
            targetDir = targetDir.Normalized();

            // Calculate the rotation axis (cross product of the source and target direction vectors)
            XbimVector3D rotationAxis = sourceDir.CrossProduct(targetDir);

            // Calculate the rotation angle (dot product of the source and target direction vectors)
            double dotProduct = sourceDir.DotProduct(targetDir);
            // Atan2 of the sine-sized cross length and the cosine-sized dot product gives the
            // angle in the range 0 to pi; for source (1,0,0) and target (0,1,0) the cross is
            // (0,0,1) with length 1 and the dot is 0, so the angle is pi/2.
            double rotationAngle = Math.Atan2(rotationAxis.Length, dotProduct);

            // Normalize the rotation axis
            rotationAxis = rotationAxis.Normalized();

            // Convert the rotation axis and angle into a rotation matrix
            double cosTheta = Math.Cos(rotationAngle);
            double sinTheta = Math.Sin(rotationAngle);
            // The 1 - cos factor scales the axis outer-product terms of the axis-angle rotation
            // formula built below.
            double oneMinusCos = 1 - cosTheta;

            // Filled row-major in column-vector form: rows 0 to 2 hold the rotation with the
            // translation in their last column, and the last row is 0, 0, 0, 1.
            double[] rotationMatrix = new double[16];

            // For axis (0,0,1) and 90 degrees, entries 0 and 5 are 0, entry 1 is -1 and entry 4 is
            // 1, so as a column vector (1,0,0) turns into (0,1,0).
            rotationMatrix[0] = oneMinusCos * rotationAxis.X * rotationAxis.X + cosTheta;
            rotationMatrix[1] = oneMinusCos * rotationAxis.X * rotationAxis.Y - sinTheta * rotationAxis.Z;
            rotationMatrix[2] = oneMinusCos * rotationAxis.X * rotationAxis.Z + sinTheta * rotationAxis.Y;
            rotationMatrix[3] = translation.X;

            rotationMatrix[4] = oneMinusCos * rotationAxis.X * rotationAxis.Y + sinTheta * rotationAxis.Z;
            rotationMatrix[5] = oneMinusCos * rotationAxis.Y * rotationAxis.Y + cosTheta;
            rotationMatrix[6] = oneMinusCos * rotationAxis.Y * rotationAxis.Z - sinTheta * rotationAxis.X;
            rotationMatrix[7] = translation.Y;

            rotationMatrix[8] = oneMinusCos * rotationAxis.X * rotationAxis.Z - sinTheta * rotationAxis.Y;
            rotationMatrix[9] = oneMinusCos * rotationAxis.Y * rotationAxis.Z + sinTheta * rotationAxis.X;
            rotationMatrix[10] = oneMinusCos * rotationAxis.Z * rotationAxis.Z + cosTheta;
            rotationMatrix[11] = translation.Z;

            rotationMatrix[12] = 0;
            rotationMatrix[13] = 0;
            rotationMatrix[14] = 0;
            rotationMatrix[15] = 1;

            // XbimMatrix3D uses row vectors, so the 3x3 block is passed transposed and the
            // translation goes into the last row (OffsetX/Y/Z).
            return new XbimMatrix3D(
                rotationMatrix[0], rotationMatrix[4], rotationMatrix[8], 0,
                rotationMatrix[1], rotationMatrix[5], rotationMatrix[9], 0,
                rotationMatrix[2], rotationMatrix[6], rotationMatrix[10], 0,
                rotationMatrix[3], rotationMatrix[7], rotationMatrix[11], 1
            );
        }
        /// <summary>
        /// Any property not tagged as a point gives the origin; the getters below fall back
        /// likewise to the zero vector, 0 or null.
        /// </summary>
        public static XbimPoint3D GetXbimPoint3D(SR_GeomProperty geomProperty)
        {
           return geomProperty.Type == SR_PropertyType.SR_DT_Point3D ? new XbimPoint3D(((SR_Point3D)geomProperty.Value).X, ((SR_Point3D)geomProperty.Value).Y, ((SR_Point3D)geomProperty.Value).Z) : XbimPoint3D.Zero;
        }
        public static XbimVector3D GetXbimVector3D(SR_GeomProperty geomProperty)
        {
            return geomProperty.Type == SR_PropertyType.SR_DT_Vector3D ? new XbimVector3D(((SR_Vector3D)geomProperty.Value).X, ((SR_Vector3D)geomProperty.Value).Y, ((SR_Vector3D)geomProperty.Value).Z) : XbimVector3D.Zero;
        }
        public static double GetXbimDouble(SR_GeomProperty geomProperty)
        {
            return geomProperty.Type == SR_PropertyType.SR_DT_Double ? (double)geomProperty.Value: 0;
        }
        public static int GetXbimInt(SR_GeomProperty geomProperty)
        {
            return geomProperty.Type == SR_PropertyType.SR_DT_Int ? (int)geomProperty.Value : 0;
        }
        public static string GetXbimString(SR_GeomProperty geomProperty)
        {
            return geomProperty.Type == SR_PropertyType.SR_DT_String ? (string)geomProperty.Value : null;
        }
        /// <summary>
        /// Scales 0 to 255 channels into the 0 to 1 range; R 255, G 128, B 0 gives 1, about 0.502
        /// and 0. The colour name is never set here.
        /// </summary>
        public static XbimColour GetXbimColour(SR_GeomProperty geomProperty)
        {
            XbimColour curColor = new XbimColour();
            if (geomProperty.Type == SR_PropertyType.SR_DT_Color)
            {
                SR_DT_Color dtCol = (SR_DT_Color)geomProperty.Value;
                curColor.Red = (float)dtCol.R / 255;
                curColor.Green = (float)dtCol.G / 255;
                curColor.Blue = (float)dtCol.B / 255;
            }
            return curColor;
        }

        /// <summary>
        /// Returns false without changes when there is no representation, no "SweptSolid"
        /// representation, or no extruded solid in it. Otherwise the styles of the solid's first
        /// styled item, or of a new one when it has none, are replaced by a colour with red 1,
        /// green 0, blue 1.
        /// </summary>
        bool AddNewSurfaceStyle(IfcBuildingElement element)
        {
            var repr = element.Representation?.Representations;
            if (repr == null || repr.Count == 0)
            {
                return false;
            }

            // Only the first representation typed "SweptSolid" is examined; any others are left
            // untouched.
            var sweptRepr = repr.FirstOrDefault(a => a.RepresentationType == "SweptSolid");

            if (sweptRepr == null)
            {
                return false;
            }

            IfcRepresentationItem sweptSolid = sweptRepr.Items.FirstOrDefault(a => a is IIfcExtrudedAreaSolid);

            if (sweptSolid == null)
            {
                return false;
            }

            // The first existing styled item is reused, so styles attached through other styled
            // items stay as they were.
            IfcStyledItem curStyle = sweptSolid.StyledByItem.FirstOrDefault();


            // Opens its own transaction on the element's model, unlike the static helpers that
            // create instances.
            using (var txn = element.Model.BeginTransaction("Create Style"))
            {
                // The surface style is wrapped in a presentation style assignment here, whereas
                // SetColor adds the surface style straight to the styled item.
                var assignment = element.Model.Instances.New<IfcPresentationStyleAssignment>();
                var style = element.Model.Instances.New<IfcSurfaceStyle>();
                var shad = element.Model.Instances.New<IfcSurfaceStyleRendering>();
                var clrB = element.Model.Instances.New<IfcColourRgb>();

                clrB.Blue = 1.0;
                clrB.Red = 1.0;
                clrB.Green = 0.0;
                // Transparency 0 renders the magenta colour fully opaque.
                shad.Transparency = 0.0;
                shad.SurfaceColour = clrB;

                style.Styles.Add(shad);

                assignment.Styles.Add(style);
                if (curStyle == null)
                    curStyle = element.Model.Instances.New<IfcStyledItem>(s => s.Item = sweptSolid);
                // Clearing first leaves the new assignment as the item's only style.
                curStyle.Styles.Clear();
                curStyle.Styles.Add(assignment);

                txn.Commit();
            }
            return true;
        }
    }
}
