/*
 * Lets the user pick entities in the active drawing, shows the property sets of the SR_CompGroup
 * they belong to, and redraws such groups through Plant3DParts, removing the old group when
 * DrawComp reports a new style. The single-entity path shares the static m_currSrGrp:
 * btnSelection_Click fills it and the grids, btnSetPreferences_Click reads the mapped grid, and
 * btnReplace_Click draws it and clears everything. Other buttons replace a whole selection at
 * once, convert the drawing to solids, or convert it and save it as a separate DWG in the SRPaths
 * DWG folder.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using FenteRix;
using SolvaRia.SharedCode.P3D;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Application;
using System.Windows.Input;
using System.Windows.Media;
using Label = System.Windows.Controls.Label;
using System.Runtime.InteropServices;
using System.IO;

namespace JalbeZo
{
    /// <summary>
    /// Interaction logic for PaletteTabView.xaml
    /// </summary>
    public partial class PaletteTabView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Static, so it is shared by every instance of this view; null means nothing is selected
        /// and makes DrawP3DComp do nothing.
        /// </summary>
        private static SR_CompGroup  m_currSrGrp = null;
        public PaletteTabView()
        {
            InitializeComponent();
            btnReplace.IsEnabled = false;
        }

        private void btnSelection_Click(object sender, RoutedEventArgs e)
        {
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect an AutoCAD entity:");
            PromptEntityResult per = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(peo);

            if (per.Status == PromptStatus.OK)
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;

                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    m_currSrGrp = SR_CompGroup.GetSRGrp(per.ObjectId, doc.Database, trans);
                    // The transaction is only used to read the group, so it is aborted rather than
                    // committed.
                    trans.Abort();
                }

                // Picking an entity outside any component group leaves the grids and the Replace
                // button as they were, although m_currSrGrp is now null.
                if (m_currSrGrp == null)
                    return;

                dgMappedProperties.ItemsSource = m_currSrGrp.P3DProps;
                dgAllProperties.ItemsSource = m_currSrGrp.APProps;
#pragma warning disable CA1861
                dgLineProperties.ItemsSource = m_currSrGrp.P3DLineProps;
                btnReplace.IsEnabled = true;
            }
        }

        private void btnSetPreferences_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cast needs P3DProps to be a Dictionary<string, object>; when nothing has
                // been selected the source is null, TryGetValue throws, and the catch below drops
                // the click silently. Missing keys keep the null and 0.0 defaults.
                Dictionary<string, object> allProps = (Dictionary<string, object>)dgMappedProperties.ItemsSource;

                string linenumber = null;
                string service = null;
                string spec = null;
                double nominalDia = 0.0;


#pragma warning disable CA1854
                if (allProps.TryGetValue("LineNumber", out object value))
                {
                    linenumber = (string)value;
                }
                if (allProps.TryGetValue("Service", out value))
                {
                    service = (string)value;
                }
                if (allProps.TryGetValue("Spec", out value))
                {
                    spec = (string)value;
                }
                if (allProps.TryGetValue("NominalDia", out value))
                {
                    // Converted, so a value stored as an int, a double or a number string is taken.
                    nominalDia = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                }
                Plan3DPreference.SetData(linenumber, spec, nominalDia, "IN");
            }
            catch (System.Exception )
            {
                return;
            }
        }

        // Helper function to get DataGridCell from mouse position
        private DataGridCell GetCellFromMousePosition(DataGrid dataGrid, System.Windows.Point mousePosition)
        {
            // Walks up from the visual hit through its parents until it reaches a DataGridCell or
            // runs out of parents, in which case null is returned.
            DependencyObject hitTestResult = VisualTreeHelper.HitTest(dataGrid, mousePosition).VisualHit;
            while (hitTestResult != null && !(hitTestResult is DataGridCell))
            {
                hitTestResult = VisualTreeHelper.GetParent(hitTestResult);
            }

            return hitTestResult as DataGridCell;
        }

        // Event handler for left button down on DataGrid cell
        private void DataGridCell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is DataGrid dataGrid)
            {
                var cell = GetCellFromMousePosition(dataGrid, e.GetPosition(dataGrid));
                // Only cells showing a TextBlock are copied, and empty text leaves the clipboard
                // unchanged.
                if (cell != null && cell.Content is TextBlock textBlock)
                {
                    string cellValue = textBlock.Text;
                    if (!string.IsNullOrEmpty(cellValue))
                    {
                        Clipboard.SetText(cellValue);
                    }
               }
            }
        }

        private void btnReplace_Click(object sender, RoutedEventArgs e)
        {
            DrawP3DComp();
            // Clearing the grids and m_currSrGrp after drawing means another selection is needed
            // before Replace can run again.
            dgMappedProperties.ItemsSource = null;
            dgAllProperties.ItemsSource = null;
            dgLineProperties.ItemsSource = null;
            btnReplace.IsEnabled = false;
            m_currSrGrp = null;
        }

        private static void DrawP3DComp()
        {
            if (m_currSrGrp != null)
            {
                // Both initialisers run before DrawComp, with Plant3DObjects given the drawing's
                // database and the ND unit read from the document data.
                Plant3DParts.Initialize();
                string ndUnit = APDocData.ReadNDUnit();
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Plant3DObjects.Initialize(doc.Database, ndUnit);

                // Removal needs both a non-null id from DrawComp and isNewStyle set to true by
                // that same call.
                if (Plant3DParts.DrawComp(m_currSrGrp, out bool isNewStyle) != ObjectId.Null & isNewStyle)
                {
                    DEC_CADHelper.RemoveGroupWithEntities(doc.Database, m_currSrGrp.Name);
                }
            }
        }

        private void btnReplaceAssembly_Click(object sender, RoutedEventArgs e)
        {
            // Keyed by group name, so several selected entities from one group draw that group
            // only once.
            Dictionary<string, SR_CompGroup> compsCreated = new Dictionary<string, SR_CompGroup>();
            Plant3DParts.Initialize();
            string ndUnit = APDocData.ReadNDUnit();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Plant3DObjects.Initialize(doc.Database, ndUnit);
            ObjectIdCollection ids = SelectAsby();
            Database dwg = doc.Database;
            // Removal is deferred until after the loop so that entities of a group still waiting
            // in ids are not erased before they are looked up.
            List<string> groupNamesToBeDeleted = new List<string>();
            using (Transaction tr = dwg.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in ids)
                {
                    Group? group = SR_CompGroup.GetGroup(id, dwg, tr);
                    if (group != null && compsCreated.ContainsKey(group!.Name) == false)
                    {
                        SR_CompGroup? srGrp = SR_CompGroup.GetSRGrp(id, dwg, tr);
                        if (srGrp != null)
                        {
                            //DrawComp draws the component and reports through isNewStyle whether the old group has to be removed
                            if (Plant3DParts.DrawComp(srGrp, out bool isNewStyle) != ObjectId.Null & isNewStyle)
                            {
                                groupNamesToBeDeleted.Add(srGrp.Name);
                            }
                            compsCreated.Add(srGrp.Name, srGrp);
                        }
                    }
                }
                // remove old groups if needed
                foreach (var groupName in  groupNamesToBeDeleted)
                {
                    DEC_CADHelper.RemoveGroupWithEntities(dwg, groupName);
                }
                // The commit happens only after all groups were drawn and the old ones removed; an
                // exception earlier leaves the transaction uncommitted when it is disposed.
                tr.Commit();
            }
        }

        private static ObjectIdCollection SelectAsby()
        {
            // Returns an empty collection when the user cancels the selection, so the caller's
            // loop does nothing.
            ObjectIdCollection ids = new ObjectIdCollection();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (Transaction trans = doc.Database.TransactionManager.StartTransaction())
            {
                PromptSelectionResult selRes = doc.Editor.GetSelection();
                if (selRes.Status == PromptStatus.OK)
                {
                    foreach (SelectedObject selObj in selRes.Value)
                    {
                        ids.Add(selObj.ObjectId);
                    }
                    trans.Abort();
                }
            }
            return ids;
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpLaunch.DisplayTopic("");
        }

        private void btnSolidConvert_Click(object sender, RoutedEventArgs e)
        {
            Document drawing = Application.DocumentManager.MdiActiveDocument;

            if (drawing == null)
            {
                return;
            }

            // The label is shown over mainGrid while the conversion runs and is hidden once
            // SR_ConvertAll returns.
            Label msgLabel = UIHelper.CreateCenteredLabel(mainGrid, "Converting to ACAD Solid...", Dispatcher);

            // Convert the drawing to a .DWG solid model
            SolidReviveConversion.SR_ConvertAll(drawing);

            UIHelper.HideProcessing(msgLabel);
        }

        private void btnSolidExport_Click(object sender, RoutedEventArgs e)
        {
            Document drawing = Application.DocumentManager.MdiActiveDocument;

            if (drawing == null)
            {
                return;
            }

            string currDrawingName = drawing.Name;
            string currDrawingSimpleName = Path.GetFileNameWithoutExtension(currDrawingName);

            string currDrawingOutput = Path.Combine(SyleViaPaths.SRPaths.DWGFolder, currDrawingSimpleName + "_Solid.DWG");
            //if File exists ask for confirmation
            if (!FileOperations.DelFileIfExists(currDrawingOutput, out string errMsg))
            {
                drawing.Editor.WriteMessage("Operation Canceled " + errMsg);
                return;
            }
            Label msgLabel = UIHelper.CreateCenteredLabel(mainGrid, "Exporting to ACAD Solid...", Dispatcher);

            // Convert the drawing to a .DWG solid model
            SolidReviveConversion.SR_ConvertAll(drawing);

            // CMDECHO is read before the command string is queued so the LISP can switch echo off
            // for SAVEAS and put the earlier value back.
            object cmdEcho = Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CMDECHO");

            // Backslashes are escape characters inside AutoLISP strings, so the path is written
            // with forward slashes; for example dir\a_Solid.DWG becomes dir/a_Solid.DWG.
            currDrawingOutput = currDrawingOutput.Replace("\\", "/");
            //save the solid model to the new .dwg file
            drawing.SendStringToExecute($"(setvar \"CMDECHO\" 0)" +
                $"(command \"_.SAVEAS\" \"\" \"{currDrawingOutput}\")" +
                $"(setvar \"CMDECHO\" {cmdEcho.ToString()})" +
                $"(princ) ", false, false, false);

            // currDrawingName was captured before the SAVEAS was queued, so this opens the drawing
            // file the export started from.
            DocumentCollectionExtension.Open(Application.DocumentManager, currDrawingName);

            UIHelper.HideProcessing(msgLabel);
        }
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same folder the export writes to.
            UIHelper.OpenFolder(SyleViaPaths.SRPaths.DWGFolder);
        }
    }
}
