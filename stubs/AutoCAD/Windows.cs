// Stand-in for the AutoCAD .NET API: palettes, the Properties palette's category interface and
// the COM object it hands to a dynamic property. The palette shows nothing.
using System;
using System.Windows.Media;

namespace Autodesk.AutoCAD.Windows
{
    [Flags]
    public enum PaletteSetStyles
    {
        ShowPropertiesMenu = 1,
        ShowAutoHideButton = 2,
        ShowCloseButton = 8
    }

    public class Palette { }

    public class PaletteSet : IDisposable
    {
        public PaletteSet(string name, string cmd, Guid toolId) { }

        public bool Visible { get; set; }
        public PaletteSetStyles Style { get; set; }
        public System.Drawing.Size Size { get; set; }

        public Palette AddVisual(string name, Visual control) { return new Palette(); }

        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    public interface IAcPiCategorizeProperties
    {
        void MapPropertyToCategory(int dispatchId, out int categoryId);
        void GetCategoryName(int categoryId, uint lcid, out string categoryName);
        void GetCategoryDescription(int categoryId, uint lcid, out string categoryDescription);
        void GetCategoryWeight(int categoryId, out int categoryWeight);
        void GetParentCategory(int categoryId, out int parentCategoryId);
        void GetUniqueID(out string value);
        void GetCommandButtons(int categoryId, out object commandButtons);
    }
}

namespace Autodesk.AutoCAD.Interop.Common
{
    /// <summary>The COM object of a database object; ObjectID is its object id's value.</summary>
    public interface AcadObject
    {
        long ObjectID { get; }
    }
}
