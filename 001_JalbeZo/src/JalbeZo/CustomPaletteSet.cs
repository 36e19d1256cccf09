/*
 * Docked palette set with three tabs that follows the drawing lifecycle. One static flag stores
 * whether the palette was shown. The document-manager events save that flag before a drawing is
 * deactivated or closed, and restore it when another drawing becomes current or is created. The
 * palette is hidden when the last drawing closes.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace JalbeZo
{
    internal class CustomPaletteSet : PaletteSet
    {
        /// <summary>
        /// Static and initialised to true, so the first drawing shows the palette and the saved
        /// state carries over from one document to the next.
        /// </summary>
        private static bool wasVisible;

        public CustomPaletteSet():base("Solid Revive", "CMD_SRPallete", new System.Guid("{a6729615-085b-4a16-b6e3-3b67f850d1a7}"))
        {
            wasVisible = true;
            Style = PaletteSetStyles.ShowPropertiesMenu |
                             PaletteSetStyles.ShowAutoHideButton |
                             PaletteSetStyles.ShowCloseButton;

            Size = new System.Drawing.Size(250,150);

            AddVisual("I&C", new PaletteTabView());
            AddVisual("IFC Export", new IFCTabView());
            AddVisual("PCF Export", new PCFTabView());

            DocumentCollection docs = Application.DocumentManager;
            docs.DocumentBecameCurrent += (s, e) =>
            {                
                // With no current document the palette is hidden, but wasVisible is left as it was
                // for the next drawing.
                Visible = e.Document == null ? false : wasVisible;
            };
            docs.DocumentCreated += (s, e) =>
            {
                Visible = wasVisible;
            };
            docs.DocumentToBeDeactivated += (s, e) =>
            {
                wasVisible = Visible;
            };
            docs.DocumentToBeDestroyed += (s, e) =>
            {
                // docs.Count still includes the drawing being destroyed, so a count of 1 means it
                // is the last one.
                wasVisible = Visible;
                // Hide palette if there are no drawings left (i.e., the
                // current one is about to be closed)
                if (docs.Count == 1)
                {
                    Visible = false;
                }
            };
        }
    }   
}
