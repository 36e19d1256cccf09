// Stand-in for the Xbim IFC4 entity classes (not served here): the entities and attributes the
// IFC export library sets, each class naming its IFC4 attributes in schema order for the writer.
using System;
using System.Collections.Generic;
using System.Linq;
using Xbim.Common;
using Xbim.Ifc4.GeometricConstraintResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.MeasureResource;
using Xbim.Ifc4.PresentationAppearanceResource;
using Xbim.Ifc4.PresentationOrganizationResource;
using Xbim.Ifc4.ProfileResource;
using Xbim.Ifc4.PropertyResource;
using Xbim.Ifc4.RepresentationResource;
using Xbim.Ifc4.TopologyResource;

namespace Xbim.Ifc4.Interfaces
{
    public interface IIfcExtrudedAreaSolid { }
}

namespace Xbim.Ifc4.MeasureResource
{
    public interface IfcValue : IExpressValue { }

    public struct IfcText : IfcValue
    {
        public object Value { get; }
        public IfcText(string value) { Value = value; }
    }

    public struct IfcNumericMeasure : IfcValue
    {
        public object Value { get; }
        public IfcNumericMeasure(double value) { Value = value; }
    }

    public struct IfcParameterValue : IExpressValue
    {
        public object Value { get; }
        public IfcParameterValue(double value) { Value = value; }
    }

    public enum IfcUnitEnum { LENGTHUNIT, AREAUNIT, VOLUMEUNIT }
    public enum IfcSIPrefix { MILLI }
    public enum IfcSIUnitName { METRE, SQUARE_METRE, CUBIC_METRE }

    [Express("*,UnitType")]
    public abstract class IfcNamedUnit : PersistEntity
    {
        public IfcUnitEnum UnitType { get; set; }
    }

    [Express("Prefix,Name")]
    public class IfcSIUnit : IfcNamedUnit
    {
        public IfcSIPrefix? Prefix { get; set; }
        public IfcSIUnitName Name { get; set; }
    }

    [Express("Units")]
    public class IfcUnitAssignment : PersistEntity
    {
        public List<IfcNamedUnit> Units { get; } = new List<IfcNamedUnit>();
    }
}

namespace Xbim.Ifc4.Kernel
{
    /// <summary>
    /// OwnerHistory and Description are named for the writer but have no property here, so SaveAs
    /// always writes them as $; the Xbim IfcRoot lets both be set.
    /// </summary>
    [Express("GlobalId,OwnerHistory,Name,Description")]
    public abstract class IfcRoot : PersistEntity
    {
        private const string Base64 = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";

        /// <summary>A new GUID in the 22-character IFC form: 2 bits, then 21 groups of 6 bits.</summary>
        public string GlobalId { get; set; } = NewGlobalId();
        public string Name { get; set; }

        private static string NewGlobalId()
        {
            var bytes = Guid.NewGuid().ToByteArray();
            var chars = new char[22];
            int bit = -4;
            for (int i = 0; i < 22; i++, bit += 6)
            {
                int value = 0;
                for (int b = Math.Max(bit, 0); b < bit + 6; b++)
                    value = (value << 1) | ((bytes[b / 8] >> (7 - b % 8)) & 1);
                chars[i] = Base64[value];
            }
            return new string(chars);
        }
    }

    [Express("ObjectType")]
    public abstract class IfcObjectDefinition : IfcRoot { }

    [Express("ObjectPlacement,Representation")]
    public abstract class IfcProduct : IfcObjectDefinition
    {
        public IfcLocalPlacement ObjectPlacement { get; set; }
        public IfcProductRepresentation Representation { get; set; }
    }

    [Express("LongName,Phase,RepresentationContexts,UnitsInContext")]
    public class IfcProject : IfcObjectDefinition
    {
        public List<IfcGeometricRepresentationContext> RepresentationContexts { get; } = new List<IfcGeometricRepresentationContext>();
        public IfcUnitAssignment UnitsInContext { get; set; }

        /// <summary>Assigns millimetre, square metre and cubic metre and adds the 3D model context.</summary>
        public void Initialize(ProjectUnits units)
        {
            var inst = Model.Instances;
            UnitsInContext = inst.New<IfcUnitAssignment>(a =>
            {
                a.Units.Add(inst.New<IfcSIUnit>(u => { u.UnitType = IfcUnitEnum.LENGTHUNIT; u.Prefix = IfcSIPrefix.MILLI; u.Name = IfcSIUnitName.METRE; }));
                a.Units.Add(inst.New<IfcSIUnit>(u => { u.UnitType = IfcUnitEnum.AREAUNIT; u.Name = IfcSIUnitName.SQUARE_METRE; }));
                a.Units.Add(inst.New<IfcSIUnit>(u => { u.UnitType = IfcUnitEnum.VOLUMEUNIT; u.Name = IfcSIUnitName.CUBIC_METRE; }));
            });
            RepresentationContexts.Add(inst.New<IfcGeometricRepresentationContext>(c =>
            {
                c.ContextType = "Model";
                c.CoordinateSpaceDimension = 3;
                c.Precision = 1e-5;
                c.WorldCoordinateSystem = inst.New<IfcAxis2Placement3D>(p => p.Location = inst.New<IfcCartesianPoint>(pt => pt.SetXYZ(0, 0, 0)));
            }));
        }
    }

    [Express("RelatedObjects,RelatingPropertyDefinition")]
    public class IfcRelDefinesByProperties : IfcRoot
    {
        public List<IfcObjectDefinition> RelatedObjects { get; } = new List<IfcObjectDefinition>();
        public IfcPropertySet RelatingPropertyDefinition { get; set; }
    }

    [Express("HasProperties")]
    public class IfcPropertySet : IfcRoot
    {
        public List<IfcPropertySingleValue> HasProperties { get; } = new List<IfcPropertySingleValue>();
    }
}

namespace Xbim.Ifc4.PropertyResource
{
    /// <summary>
    /// Description and Unit have no property in this stub and always come out as $, while the Xbim
    /// class lets both be set.
    /// </summary>
    [Express("Name,Description,NominalValue,Unit")]
    public class IfcPropertySingleValue : PersistEntity
    {
        public string Name { get; set; }
        public IfcValue NominalValue { get; set; }
    }
}

namespace Xbim.Ifc4.ProductExtension
{
    /// <summary>
    /// Tag here, like ObjectType on IfcObjectDefinition, has no property and is always written as
    /// $, whereas the Xbim classes let both be set.
    /// </summary>
    [Express("Tag")]
    public abstract class IfcElement : Xbim.Ifc4.Kernel.IfcProduct { }

    public abstract class IfcBuildingElement : IfcElement { }
}

namespace Xbim.Ifc4.HvacDomain
{
    /// <summary>
    /// PredefinedType is named for the writer, but this class has no such property, so it is always
    /// written as $; the same holds for the fitting, valve and fastener classes, all of which have
    /// PredefinedType as a settable enum in Xbim.
    /// </summary>
    [Express("PredefinedType")]
    public class IfcPipeSegment : Xbim.Ifc4.ProductExtension.IfcElement { }

    [Express("PredefinedType")]
    public class IfcPipeFitting : Xbim.Ifc4.ProductExtension.IfcElement { }

    [Express("PredefinedType")]
    public class IfcValve : Xbim.Ifc4.ProductExtension.IfcElement { }
}

namespace Xbim.Ifc4.SharedComponentElements
{
    [Express("PredefinedType")]
    public class IfcFastener : Xbim.Ifc4.ProductExtension.IfcElement { }
}

namespace Xbim.Ifc4.GeometricConstraintResource
{
    [Express("PlacementRelTo,RelativePlacement")]
    public class IfcLocalPlacement : PersistEntity
    {
        public IfcAxis2Placement3D RelativePlacement { get; set; }
    }
}

namespace Xbim.Ifc4.RepresentationResource
{
    [Express("ContextIdentifier,ContextType,CoordinateSpaceDimension,Precision,WorldCoordinateSystem,TrueNorth")]
    public class IfcGeometricRepresentationContext : PersistEntity
    {
        public string ContextType { get; set; }
        public int CoordinateSpaceDimension { get; set; }
        public double? Precision { get; set; }
        public IfcAxis2Placement3D WorldCoordinateSystem { get; set; }
    }

    [Express("ContextOfItems,RepresentationIdentifier,RepresentationType,Items")]
    public class IfcShapeRepresentation : PersistEntity
    {
        public IfcGeometricRepresentationContext ContextOfItems { get; set; }
        public string RepresentationIdentifier { get; set; }
        public string RepresentationType { get; set; }
        public List<IfcRepresentationItem> Items { get; } = new List<IfcRepresentationItem>();
    }

    [Express("Name,Description,Representations")]
    public abstract class IfcProductRepresentation : PersistEntity
    {
        public List<IfcShapeRepresentation> Representations { get; } = new List<IfcShapeRepresentation>();
    }

    public class IfcProductDefinitionShape : IfcProductRepresentation { }
}

namespace Xbim.Ifc4.PresentationOrganizationResource
{
    public interface IfcLayeredItem { }

    [Express("Name,Description,AssignedItems,Identifier")]
    public class IfcPresentationLayerAssignment : PersistEntity
    {
        public string Name { get; set; }
        public List<IfcLayeredItem> AssignedItems { get; } = new List<IfcLayeredItem>();
    }
}

namespace Xbim.Ifc4.GeometryResource
{
    public abstract class IfcRepresentationItem : PersistEntity, IfcLayeredItem
    {
        public IEnumerable<IfcStyledItem> StyledByItem => Model.Instances.OfType<IfcStyledItem>().Where(s => s.Item == this);
    }

    [Express("Coordinates")]
    public class IfcCartesianPoint : IfcRepresentationItem
    {
        public List<double> Coordinates { get; } = new List<double>();
        public void SetXY(double x, double y) { Coordinates.Clear(); Coordinates.AddRange(new[] { x, y }); }
        public void SetXYZ(double x, double y, double z) { Coordinates.Clear(); Coordinates.AddRange(new[] { x, y, z }); }
    }

    [Express("DirectionRatios")]
    public class IfcDirection : IfcRepresentationItem
    {
        public List<double> DirectionRatios { get; } = new List<double>();
        public void SetXYZ(double x, double y, double z) { DirectionRatios.Clear(); DirectionRatios.AddRange(new[] { x, y, z }); }
    }

    [Express("Location")]
    public abstract class IfcPlacement : IfcRepresentationItem
    {
        public IfcCartesianPoint Location { get; set; }
    }

    [Express("Axis,RefDirection")]
    public class IfcAxis2Placement3D : IfcPlacement
    {
        public IfcDirection Axis { get; set; }
        public IfcDirection RefDirection { get; set; }
    }

    [Express("RefDirection")]
    public class IfcAxis2Placement2D : IfcPlacement { }

    [Express("Axis")]
    public class IfcAxis1Placement : IfcPlacement
    {
        public IfcDirection Axis { get; set; }
    }

    [Express("Position,Radius")]
    public class IfcCircle : IfcRepresentationItem
    {
        public IfcAxis2Placement3D Position { get; set; }
        public double Radius { get; set; }
    }

    public enum IfcTrimmingPreference { PARAMETER }

    [Express("BasisCurve,Trim1,Trim2,SenseAgreement,MasterRepresentation")]
    public class IfcTrimmedCurve : IfcRepresentationItem
    {
        public IfcCircle BasisCurve { get; set; }
        public List<IfcParameterValue> Trim1 { get; } = new List<IfcParameterValue>();
        public List<IfcParameterValue> Trim2 { get; } = new List<IfcParameterValue>();
        public bool SenseAgreement { get; set; }
        public IfcTrimmingPreference MasterRepresentation { get; set; }
    }

    [Express("Points")]
    public class IfcPolyline : IfcRepresentationItem
    {
        public List<IfcCartesianPoint> Points { get; } = new List<IfcCartesianPoint>();
    }
}

namespace Xbim.Ifc4.TopologyResource
{
    [Express("Polygon")]
    public class IfcPolyLoop : IfcRepresentationItem
    {
        public List<IfcCartesianPoint> Polygon { get; } = new List<IfcCartesianPoint>();
    }

    [Express("Bound,Orientation")]
    public class IfcFaceOuterBound : IfcRepresentationItem
    {
        public IfcPolyLoop Bound { get; set; }
        public bool Orientation { get; set; }
    }

    [Express("Bounds")]
    public class IfcFace : IfcRepresentationItem
    {
        public List<IfcFaceOuterBound> Bounds { get; } = new List<IfcFaceOuterBound>();
    }

    [Express("CfsFaces")]
    public class IfcClosedShell : IfcRepresentationItem
    {
        public List<IfcFace> CfsFaces { get; } = new List<IfcFace>();
    }
}

namespace Xbim.Ifc4.ProfileResource
{
    public enum IfcProfileTypeEnum { AREA }

    [Express("ProfileType,ProfileName")]
    public abstract class IfcProfileDef : PersistEntity
    {
        public IfcProfileTypeEnum ProfileType { get; set; }
    }

    [Express("Position,Radius")]
    public class IfcCircleProfileDef : IfcProfileDef
    {
        public IfcAxis2Placement2D Position { get; set; }
        public double Radius { get; set; }
    }

    [Express("OuterCurve")]
    public class IfcArbitraryClosedProfileDef : IfcProfileDef
    {
        public IfcPolyline OuterCurve { get; set; }
    }
}

namespace Xbim.Ifc4.GeometricModelResource
{
    [Express("SweptArea,Position")]
    public abstract class IfcSweptAreaSolid : IfcRepresentationItem
    {
        public IfcProfileDef SweptArea { get; set; }
        public IfcAxis2Placement3D Position { get; set; }
    }

    [Express("ExtrudedDirection,Depth")]
    public class IfcExtrudedAreaSolid : IfcSweptAreaSolid, IIfcExtrudedAreaSolid
    {
        public IfcDirection ExtrudedDirection { get; set; }
        public double Depth { get; set; }
    }

    [Express("Axis,Angle")]
    public class IfcRevolvedAreaSolid : IfcSweptAreaSolid
    {
        public IfcAxis1Placement Axis { get; set; }
        public double Angle { get; set; }
    }

    [Express("Directrix,Radius,InnerRadius,StartParam,EndParam")]
    public class IfcSweptDiskSolid : IfcRepresentationItem
    {
        public IfcTrimmedCurve Directrix { get; set; }
        public double Radius { get; set; }
        public double? InnerRadius { get; set; }
        public double? StartParam { get; set; }
        public double? EndParam { get; set; }
    }

    [Express("Position,Radius")]
    public class IfcSphere : IfcRepresentationItem
    {
        public IfcAxis2Placement3D Position { get; set; }
        public double Radius { get; set; }
    }

    [Express("TreeRootExpression")]
    public class IfcCsgSolid : IfcRepresentationItem
    {
        public IfcSphere TreeRootExpression { get; set; }
    }

    [Express("Outer")]
    public class IfcFacetedBrep : IfcRepresentationItem
    {
        public IfcClosedShell Outer { get; set; }
    }
}

namespace Xbim.Ifc4.PresentationAppearanceResource
{
    public enum IfcSurfaceSide { BOTH }
    public enum IfcReflectanceMethodEnum { NOTDEFINED }

    [Express("Name,Red,Green,Blue")]
    public class IfcColourRgb : PersistEntity
    {
        public string Name { get; set; }
        public double Red { get; set; }
        public double Green { get; set; }
        public double Blue { get; set; }
    }

    /// <summary>
    /// Only SurfaceColour, Transparency and ReflectanceMethod can be set in this stub; the other
    /// six named attributes have no property and are always written as $, unlike the Xbim class,
    /// which exposes them all.
    /// </summary>
    [Express("SurfaceColour,Transparency,DiffuseColour,TransmissionColour,DiffuseTransmissionColour,ReflectionColour,SpecularColour,SpecularHighlight,ReflectanceMethod")]
    public class IfcSurfaceStyleRendering : PersistEntity
    {
        public IfcColourRgb SurfaceColour { get; set; }
        public double? Transparency { get; set; }
        public IfcReflectanceMethodEnum ReflectanceMethod { get; set; }
    }

    /// <summary>
    /// Name has no property on this stub class and is always written as $, while Xbim's
    /// IfcSurfaceStyle lets it be set.
    /// </summary>
    [Express("Name,Side,Styles")]
    public class IfcSurfaceStyle : PersistEntity
    {
        public IfcSurfaceSide Side { get; set; }
        public List<IfcSurfaceStyleRendering> Styles { get; } = new List<IfcSurfaceStyleRendering>();
    }

    [Express("Styles")]
    public class IfcPresentationStyleAssignment : PersistEntity
    {
        public List<IfcSurfaceStyle> Styles { get; } = new List<IfcSurfaceStyle>();
    }

    [Express("Item,Styles,Name")]
    public class IfcStyledItem : IfcRepresentationItem
    {
        public IfcRepresentationItem Item { get; set; }
        public List<PersistEntity> Styles { get; } = new List<PersistEntity>();
    }
}
