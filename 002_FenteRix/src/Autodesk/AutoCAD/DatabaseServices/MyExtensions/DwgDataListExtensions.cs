using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;

namespace Autodesk.AutoCAD.DatabaseServices.MyExtensions
{
    /// <summary>
    /// An extension that takes a DBObject pointer and calls
    /// DwgOutFields() on it, returning a list of the values
    /// written out.
    /// </summary>

    public static class DwgDataListExtensions
    {
        public static IList<DwgDataItem> DwgOut(this DBObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");

            // We use FilerType.CopyFiler here as it doesn't
            // result in information being written to the log

            using (var dataList =DwgDataList.DwgOut(obj, FilerType.CopyFiler))
            {
                return dataList.Data;
            }
        }

        /// <summary>
        /// This needs an active document, and MdiActiveDocument is null when no drawing is open.
        /// </summary>
        public static void DwgDump(this Autodesk.AutoCAD.DatabaseServices.DBObject obj)
        {
            IList<DwgDataItem> data = obj.DwgOut();
            Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
            int counter = 0;

            foreach (DwgDataItem item in data)
            {
                // Each value is printed with its zero-based index so fields can be matched to
                // their position in the output.
                ed.WriteMessage("\n[{0}] {1}", counter++, item.ToString());
            }
        }
    }
}
