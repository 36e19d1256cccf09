using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Microsoft.Win32;
using FenteRix;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace JalbeZo
{
    /// <summary>
    /// Interaction logic for PCFTabView.xaml
    /// </summary>
    /// 
    public partial class PCFTabView : UserControl
    {
        public ObservableCollection<ItemWithCheckedStatus> Items { get; set; }
        public PCFTabView()
        {
            InitializeComponent();
            // Select All, Deselect All, Select Manually, Generate PCF and Delete Lines all read
            // Items, which stays null until a load, so they start disabled.
            ButtonsActivate(false);
        }

        /// <summary>
        /// Loading, converting, opening the folder, importing and help do not depend on the line
        /// list, so only the list-bound buttons are toggled here.
        /// </summary>
        private void ButtonsActivate(bool bEnable)
        {
            btnSelectAll.IsEnabled = bEnable;
            btnDeSelectAll.IsEnabled = bEnable;
            btnSelectManual.IsEnabled = bEnable;
            btnGeneratePCF.IsEnabled = bEnable;
            btnDeleteLines.IsEnabled = bEnable;
        }

        // Loads lines in ListBox
        private void btnLoadLines_Click(object sender, RoutedEventArgs e)
        {
            // Show "Processing..." label
            // Nothing works without loading Lines first.
            Label lblProcessing = UIHelper.CreateCenteredLabel(pcfGrid, "Loading Lines...", this.Dispatcher);
            // Loading runs on the UI thread, so the label is created before the call and hidden
            // only after it returns.
            LoadLines();
            UIHelper.HideProcessing(lblProcessing);
        }
        // Loads lines in ListBox
        private void LoadLines()
        {
            // Create a list of ItemWithCheckedStatus objects
            Items = new ObservableCollection<ItemWithCheckedStatus>();

            // Items is replaced on every load, so all ticks from an earlier load are lost.
            var lines = PCFExporter.GetLineList();

            // populate the Items list with your data
            foreach (var line in lines)
            {
                Items.Add(new ItemWithCheckedStatus { LineData = line, IsChecked = false });
            }

            // Set the ItemsSource of the ListBox to the Items list
            processLinesListBox.ItemsSource = Items;

            // The list-bound buttons are enabled only when at least one line was found.
            if (Items.Count > 0) ButtonsActivate(true);

        }
        // Select all lines in the list of lines
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Loop through the items in the ListBox
            foreach (ItemWithCheckedStatus item in Items)
            {
                item.IsChecked = true;
            }

            // Update the ListBox control to reflect the changes to the items
            processLinesListBox.Items.Refresh();
        }

        // Deselect all lines in the list of lines
        private void btnDeSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Loop through the items in the ListBox
            foreach (ItemWithCheckedStatus item in Items)
            {
                item.IsChecked = false;
            }

            // Update the ListBox control to reflect the changes to the items
            processLinesListBox.Items.Refresh();
        }

        /// <summary>
        /// Ticks the list entry whose line matches the picked entity's group. Nothing happens on
        /// cancel, when the entity has no group or line number, or when no entry matches; existing
        /// ticks are never cleared.
        /// </summary>
        private void btnSelectManual_Click(object sender, RoutedEventArgs e)
        {
            var po = new PromptEntityOptions("\nSelect an AutoCAD entity:");
            var pr = Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(po);
            if (pr.Status == PromptStatus.OK)
            {
                // Get the current document
                var doc = Application.DocumentManager.MdiActiveDocument;
                // Start a transaction
                SR_CompGroup srGrp = null;
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    srGrp = SR_CompGroup.GetSRGrp(pr.ObjectId, doc.Database, tr);
                    // The transaction is used only to look up the group, so it is aborted rather
                    // than committed.
                    tr.Abort();
                    if (srGrp != null) 
                    {
                        var line = srGrp.LineNumber;
                        // Loop through and find index of matching line
                        // Set checkmark
                        if (line != null)
                        {
                            foreach(ItemWithCheckedStatus item in Items)
                            {
                                // The match ignores case, so "L-100" ticks an entry shown as
                                // "l-100".
                                if (string.Compare(item.LineData, line,true) == 0) {
                                    item.IsChecked = true;
                                    // Update the ListBox control to reflect the changes to the items
                                    processLinesListBox.Items.Refresh();
                                    // Stops at the first match, so only one of several equal
                                    // entries gets ticked.
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Generate PCF for lines Checked
        private void btnGeneratePCF_Click(object sender, RoutedEventArgs e)
        {
            // The log is reset once per batch so it covers only the lines exported in this run.
            PCFExporter.LogInfoReset();

            // Show "Processing..." label
            Label lblProcessing = UIHelper.CreateCenteredLabel(pcfGrid, "Generating PCF for selected process lines...", this.Dispatcher);

            // Each ticked line is exported by its own call, in list order.
            foreach (var item in processLinesListBox.Items)
            {
                if (item is ItemWithCheckedStatus checkedItem && checkedItem.IsChecked)
                {
                    PCFExporter.ExportLine(checkedItem.LineData);
                }
            }
            
            UIHelper.HideProcessing(lblProcessing);
        }
        private void btnEquipConvert_Click(object sender, RoutedEventArgs e)
        {
            // Show "Processing..." label
            Label lblProcessing = UIHelper.CreateCenteredLabel(pcfGrid, "Converting Equipments to Plant3D...", this.Dispatcher);

            PCFExporter.ConvertEquipments();

            UIHelper.HideProcessing(lblProcessing);
        }
        // Delete the lines that are checked
        private void btnDeleteLines_Click(object sender, RoutedEventArgs e)
        {
            // Show "Processing..." label
            Label lblProcessing = UIHelper.CreateCenteredLabel(pcfGrid, "Deleting selected lines...", this.Dispatcher);

            // Each ticked line is deleted by its own call; the list is reloaded afterwards, so all
            // ticks are cleared.
            foreach (var item in processLinesListBox.Items)
            {
                if (item is ItemWithCheckedStatus checkedItem && checkedItem.IsChecked)
                {
                    PCFExporter.DeleteLine(checkedItem.LineData);
                }
            }

            UIHelper.HideProcessing(lblProcessing);

            // Reload the lines after deletion to refresh the lines.
            LoadLines();

        }

        // Launch SolidRevive Help
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            SolvaRia.SharedCode.P3D.HelpLaunch.DisplayTopic("");

        }

        /// <summary>
        /// Returns null when the dialog is cancelled. The extension is a wildcard pattern: "*.pxf"
        /// gives the filter "*.pxf files (*.pxf)|*.pxf|All Files (*.*)|*.*".
        /// </summary>
        private string[] SelectFiles(string extension)
        {
            string[] selectedFiles = null;
            // Allow the user to select files
            // Configure the dialog properties
            OpenFileDialog openFileDialog = new()
            {
                Filter = $"{extension} files ({extension})|{extension}|All Files (*.*)|*.*",
                FilterIndex = 1,
                Multiselect = true
            };
            if (openFileDialog.ShowDialog() == true)
            {
                selectedFiles = openFileDialog.FileNames;
            }
            return selectedFiles;
        }
        // file selections for PXF files
        private void btnPXFImport_Click(object sender, RoutedEventArgs e)
        {
            string[] filePaths = SelectFiles("*.pxf");

            if (filePaths != null)
            {
                foreach (string path in filePaths)
                {
                    PXFExporter.ConverttoPCF(path,"");
                }
            }
        }

        // File explorer dialog to select Export files
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            UIHelper.OpenFolder(SyleViaPaths.SRPaths.PCFFolder);
        }

        // Imports the files as Local Pipe.
        private void btnPCFImport_Click(object sender, RoutedEventArgs e)
        {
            var dm = Application.DocumentManager;
            // The command is queued rather than run inline, so this handler returns before the
            // import starts.
            dm.ExecuteInApplicationContext((_) =>
            {
                // Invoke the PCF to Local Pipe import command
                dm.MdiActiveDocument.SendStringToExecute("._PLANTPCFTOPIPE ", true, false, true);
            }, null);
        }
    }
}
