/*
 * A WPF panel for exporting the model to IFC: it loads process line names, lets the user check
 * lines with buttons or by picking an entity in the drawing, and hands the work to IFCExporter.
 * The constructor disables the six selection and export buttons. LoadLines enables them once at
 * least one line is found, so the selection handlers do not run before Items is filled. The load,
 * help and folder buttons are not touched. Each export handler shows a centered wait label over
 * ifcGrid, runs its export synchronously, then hides the label.
 */
namespace JalbeZo
{
    using Autodesk.AutoCAD.Colors;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.EditorInput;


    using FenteRix;

    using SolvaRia.SharedCode.P3D;
    using SolvaRia.SharedCode;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for IFCTabView.xaml
    /// </summary>
    public partial class IFCTabView : UserControl
    {
        public IFCTabView()
        {
            InitializeComponent();
            ButtonsActivate(false);
        }

        /// <summary>
        /// Bound as the list box's ItemsSource; it is null until LoadLines runs and is replaced by
        /// a new collection on each load.
        /// </summary>
        public ObservableCollection<ItemWithCheckedStatus> Items { get; set; }

        private void ButtonsActivate(bool bEnable)
        {
            btnSelectAll.IsEnabled = bEnable;
            btnDeSelectAll.IsEnabled = bEnable;
            btnSelectManual.IsEnabled = bEnable;
            btnGenerateIFC.IsEnabled = bEnable;
            btnIFCbyLine.IsEnabled = bEnable;
            btnIFCforEquipments.IsEnabled = bEnable;
        }

        private void btnLoadLines_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Label waitLabel = UIHelper.CreateCenteredLabel(ifcGrid, "Loading Lines...", Dispatcher);
            LoadLines();
            UIHelper.HideProcessing(waitLabel);

        }
        private void LoadLines()
        {
            // A fresh collection on every load drops earlier check marks, and every line starts
            // unchecked.
            Items = new ObservableCollection<ItemWithCheckedStatus>();
            List<string> lines = IFCExporter.GetLineList();
            foreach (string line in lines)
            {
                Items.Add(new ItemWithCheckedStatus { LineData = line, IsChecked = false });

            }
            processLinesListBox.ItemsSource = Items;

            // The buttons are enabled only when the exporter returned at least one line; an empty
            // list leaves them as they were.
            if (Items.Count > 0)
            {
                ButtonsActivate(true);
            }
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ItemWithCheckedStatus item in Items)
            {
                item.IsChecked = true;
            }
            // Refresh makes the list box re-read each item so the changed check boxes show.
            processLinesListBox.Items.Refresh();
        }

        private void btnDeSelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ItemWithCheckedStatus item in Items)
            {
                item.IsChecked = false;
            }
            processLinesListBox.Items.Refresh();
        }

        private void btnSelectManual_Click(object sender, RoutedEventArgs e)
        {

            PromptEntityOptions peo = new PromptEntityOptions("\nSelect an AutoCAD entity:");
            // Prompts in the active document's editor; any status other than OK, such as a cancel,
            // ends the handler without changes.
            PromptEntityResult per = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.GetEntity(peo);
            if (per.Status == PromptStatus.OK)
            {
                Autodesk.AutoCAD.ApplicationServices.Document doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                using (Transaction trans = doc.TransactionManager.StartTransaction())
                {
                    SR_CompGroup srGrp = SR_CompGroup.GetSRGrp(per.ObjectId, doc.Database, trans);
                    // Aborting right after the lookup commits nothing to the database; a picked
                    // entity with no group yields null and the handler returns.
                    trans.Abort();
                    if (srGrp == null)
                    {
                        return;
                    }
                    string strLine=srGrp.LineNumber;
                    if (strLine != null)
                    {
                        foreach (ItemWithCheckedStatus item in Items)
                        {
                            // Matching ignores case, so a picked line "ab-1" checks the item
                            // "AB-1"; only the first matching item is checked before returning.
                            if (string.Compare(item.LineData, strLine, true) == 0)
                            {
                                item.IsChecked = true;
                                processLinesListBox.Items.Refresh();
                                return;
                            }
                        }

                    }

                }
            }
        }

        private void btnGenerateIFC_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Label waitLabel = UIHelper.CreateCenteredLabel(ifcGrid, "Gnerating IFC for current Model...", Dispatcher);
            IFCExporter.ExportDWGtoIFC();
            UIHelper.HideProcessing(waitLabel);
        }

        private void btnIFCbyLine_Click(object sender, RoutedEventArgs e)
        {

            System.Windows.Controls.Label waitLabel = UIHelper.CreateCenteredLabel(ifcGrid, "Gnerating IFC for selected lines...", Dispatcher);
            // Walks the list box items rather than Items and exports each checked line with its
            // own ExportLinetoIFC call, in list order.
            foreach (var item in processLinesListBox.Items)
            {
                if (item is ItemWithCheckedStatus listItem && listItem.IsChecked)
                {
                    IFCExporter.ExportLinetoIFC(listItem.LineData);
                }
            }
            UIHelper.HideProcessing(waitLabel);
        }

        private void btnIFCforEquipments_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Label waitLabel = UIHelper.CreateCenteredLabel(ifcGrid, "Gnerating IFC for all Equipments...", Dispatcher);
            IFCExporter.ExportEquiptoIFC();
            UIHelper.HideProcessing(waitLabel);

        }
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpLaunch.DisplayTopic("");
        }

        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            UIHelper.OpenFolder(SyleViaPaths.SRPaths.IFCFolder);
        }
    }
}
