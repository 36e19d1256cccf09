using Xbim.Ifc;
using Xbim.Ifc4.GeometricModelResource;
using Xbim.Ifc4.GeometryResource;
using Xbim.Ifc4.ProfileResource;

namespace SyleVia.IFCManager
{
    /// <summary>
    /// Makes the basic profiles and swept solids that the graphic builders place afterwards.
    /// </summary>
    class SR_IFC_ModelBuilder
    {
        public static IfcCircleProfileDef MakeCircleProfileDef(IfcStore model, double radius)
        {
            var profile = model.Instances.New<IfcCircleProfileDef>();
            profile.ProfileType = IfcProfileTypeEnum.AREA;
            profile.Radius = radius;
            return profile;
        }

        /// <summary>
        /// Extrudes the profile along +Z by depth; the caller sets the Position.
        /// </summary>
        public static IfcExtrudedAreaSolid MakeExtrudedAreaSolid(IfcStore model, IfcProfileDef profile, double depth)
        {
            var solid = model.Instances.New<IfcExtrudedAreaSolid>();
            solid.SweptArea = profile;
            solid.Depth = depth;
            solid.ExtrudedDirection = model.Instances.New<IfcDirection>(d => d.SetXYZ(0, 0, 1));
            return solid;
        }
    }
}
