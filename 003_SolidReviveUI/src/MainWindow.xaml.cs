/*
 * Lets the user list source folders and then either converts or costs every .dwg drawing in them,
 * one file at a time, on the UI thread. PrepareDrawingstoProcess walks each folder row in
 * ConFoldCollection and fills _filesToProcess, _totalSteps and the progress bar. Each click
 * handler sets _mode, then calls ProcessOperation once per queued file, and finally sets _mode
 * back to 0. ProcessOperation reads _mode and _currentStep to pick the file and the work to do. In
 * costing mode the results gather in _costAgg, are saved as a CSV after the last file, loaded into
 * CostGrid, and can be exported again through Save As.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SolidReviveUI.Forms;
using SolvaRia.SharedCode;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using File = System.IO.File;
using MoldExportUI.ViewModel;

namespace SolidReviveUI
{
    /// <summary>
    /// One row of the folder grid. The ComboBox handlers change CadKey and DataType after the row
    /// is added, and PrepareDrawingstoProcess copies the current values into every file it queues
    /// from this folder.
    /// </summary>
    public class FoldertoConvert
    {
        public FoldertoConvert(string src, string trg, string key, string dataType)
        {
            SourceFolder = src;
            TargetFolder = trg;
            CadKey = key;
            DataType = dataType;
        }

        public string SourceFolder { get; set; }
        public string TargetFolder { get; set; }
        public string CadKey { get; set; }
        public string DataType { get; set; }
    }

    /// <summary>
    /// One queued drawing with full source and destination paths. Conversion receives the whole
    /// object, while costing uses only SourceFile and CadKey.
    /// </summary>
    public class FiletoConvert
    {
        public FiletoConvert(string src, string trg, string key, string dataType)
        {
            SourceFile = src;
            TargetFile = trg;
            CadKey = key;
            DataType = dataType;
        }

        public string SourceFile { get; set; }
        public string TargetFile { get; set; }
        public string CadKey { get; set; }
        public string DataType { get; set; }
    }

    /// <summary>
    /// Shows elapsed processing time: StartTimer stores the start moment, and each Increment call
    /// formats the time passed since then.
    /// </summary>
    public class TimeCalculator
    {
        private DateTime _startTime;

        // Method to calculate time difference
        public static string CalculateTimeDifference(DateTime startTime, DateTime endTime)
        {
            // Only the Hours, Minutes and Seconds parts are formatted, each padded to two digits;
            // a start of 10:00:00 and an end of 10:01:30 give "00:01:30".
            TimeSpan timeDifference = endTime - startTime;

            int hours = timeDifference.Hours;
            int minutes = timeDifference.Minutes;
            int seconds = timeDifference.Seconds;

            // Format the result as needed
            return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
        }

        /// <summary>
        /// Must run before Increment, because _startTime stays DateTime.MinValue until this sets
        /// it.
        /// </summary>
        public string StartTimer()
        {
            _startTime = DateTime.Now;
            return "Processing Time: 0";
        }

        /// <summary>
        /// ProcessOperation calls this before it handles each file, so the label shows the time
        /// used up to the start of the current file.
        /// </summary>
        public string Increment()
        {
            DateTime endtime = DateTime.Now;

            return "Processing Time: " + CalculateTimeDifference(_startTime, endtime);
        }
    }

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// 0 means idle. Each button handler returns at once unless this is 0, and sets it back to
        /// 0 once its loop ends.
        /// </summary>
        private short _mode; // 1 for conversion, 2 for costing, 
        /// <summary>
        /// Zero-based index of the next file in _filesToProcess; ProcessOperation raises it by one
        /// before any work, so it also counts the files started so far.
        /// </summary>
        private int _currentStep;
        private List<FiletoConvert> _filesToProcess;
        /// <summary>
        /// A new instance is created for each costing run, so results from earlier runs are not
        /// carried over.
        /// </summary>
        private CostManagerAggregator _costAgg;
        /// <summary>
        /// Set only when the last step of a costing run completes; Estimate_Click loads this path
        /// into CostGrid if the file exists.
        /// </summary>
        private string mCvsFile;
        private string _clientName;
        /// <summary>
        /// Result of the machine-name license check in the constructor; it is passed to every
        /// conversion call and adds a suffix to the window title.
        /// </summary>
        private bool _bNodeLicenseValid = false;
        private ObservableCollection<FoldertoConvert> mFolderCol;

        private TimeCalculator _timeCalc;

        public ObservableCollection<FoldertoConvert> ConFoldCollection
        {
            // The collection is created on first access, so FolderAdd_Click and
            // PrepareDrawingstoProcess can use it before anything assigns it.
            get => mFolderCol ?? (mFolderCol = new ObservableCollection<FoldertoConvert>());
            set => mFolderCol = value;
        }

        /// <summary>
        /// Shows the registration dialog modally, centred on this window, and returns true whatever
        /// the dialog does.
        /// </summary>
        public bool RegisterApplication()
        {
            var userReg = new UserRegistration();

            // Get the parent window's position and size
            var parentPosition = this.PointToScreen(new Point(0, 0));
            // Centring takes the screen position of the window's top-left corner and adds half of
            // its size, minus half of the child's size; a parent at X 100, 800 wide, with a
            // 400-wide child gives Left = 100 + 400 - 200 = 300.
            var parentWidth = this.Width;
            var parentHeight = this.Height;

            // Set the child window's position to center it
            userReg.Left = parentPosition.X + (parentWidth / 2) - (userReg.Width / 2);
            userReg.Top = parentPosition.Y + (parentHeight / 2) - (userReg.Height / 2);

            userReg.ShowDialog();
            return true; // treat it as a dummy
        }

        /// <summary>
        /// The registration dialog appears only when the registration file is missing, so it shows
        /// once per install until that file exists.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!File.Exists(SolidRevivePath.UserRegistrationFilePath))
            {
                RegisterApplication();
            }
        }

        /// <summary>
        /// The machine name is the client identity sent to the license check; any exception leaves
        /// the result false and only writes the message to the console.
        /// </summary>
        private bool ValidNodeLicense(out string clientName)
        {
            clientName = null;
            string msg;
            var bRet = false;
            try
            {
                clientName = Environment.MachineName;
                bRet = LicenseChecker.CheckIfCanUse(clientName, out msg);
            }
            catch (Exception ex)
            {
                msg = "An error occurred while validating the license: " + ex.Message;
                Console.WriteLine(msg);
            }

            return bRet;
        }

        public MainWindow()
        {
            // InitializeComponent must run first, because prgOperation and the title are only
            // usable after the XAML has loaded.
            InitializeComponent();

            _timeCalc = new TimeCalculator();

            SwitchToDarkTheme();

            prgOperation.Visibility = Visibility.Hidden; // initialize to hide progress bar
            // The license check runs once, at construction, and its result and client name hold
            // for every later batch.
            _bNodeLicenseValid = ValidNodeLicense(out _clientName);
            if (_bNodeLicenseValid)
            {
                this.Title = this.Title + " - (" + "Node License Active - " + _clientName + " )";
            }
        }

        private void SwitchToDarkTheme()
        {
            // Clearing every merged dictionary before adding the theme leaves only that one theme
            // file merged into the application resources.
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("DarkTheme.xaml", UriKind.Relative)
            });
        }

        private void SwitchToLightTheme()
        {
            Application.Current.Resources.MergedDictionaries.Clear();
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("LightTheme.xaml", UriKind.Relative)
            });
        }

        /// <summary>
        /// Called between files so the progress bar, labels and output appear before the next
        /// blocking call to process a file.
        /// </summary>
        private static void AllowUIToUpdate()
        {
            // The nested frame keeps running the dispatcher queue until the Render-priority
            // callback sets Continue to false, and then PushFrame returns.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                new DispatcherOperationCallback(parameter =>
                {
                    frame.Continue = false;
                    return null;
                }), null);

            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// Holds 100 only until the first preparation, which replaces it with the real file count.
        /// </summary>
        private int _totalSteps = 100;

        /// <summary>
        /// Handles exactly one queued file per call. The caller must first run
        /// PrepareDrawingstoProcess and then call this _totalSteps times, because it indexes
        /// _filesToProcess by _currentStep.
        /// </summary>
        private void ProcessOperation()
        {
            // Updated before the file is processed, so the time shown does not include this file.
            labelTime.Content = _timeCalc.Increment();
            try
            {
                var fileInfo = _filesToProcess[_currentStep];
                // The step is raised before processing, so a file that throws still counts, and
                // the next call moves on to the next file.
                _currentStep += 1;
                prgOperation.Value = _currentStep;
                // Shown one-based: with 3 files queued, the first call shows "Processing File 1 of
                // 3".
                labelTotFiles.Content = $@"Processing File {_currentStep} of {_totalSteps}";

                AllowUIToUpdate();
                txtOutput.AppendText($@"Processing File: {fileInfo.SourceFile}" + "\n");


                var oOutput = "";
                // Mode 1 sends the whole file record for conversion. Mode 2 costs the source file
                // with its CadKey and keeps a cost result only when one is returned.
                if (_mode == 1)
                {
                    oOutput = ACADSupport.ProcessDwgFileViaConsole_ForConversion(fileInfo, _bNodeLicenseValid, _clientName);
                }
                else if (_mode == 2)
                {
                    var costMgr = ACADSupport.ProcessDwgFileViaConsole_ForCost(fileInfo.SourceFile, fileInfo.CadKey, out oOutput);
                    if (costMgr != null)
                    {
                        _costAgg.Add(costMgr);
                    }
                }

                // oOutput holds the text collected for this file; it stays empty when _mode is
                // neither 1 nor 2.
                txtOutput.AppendText(oOutput + "\n");
            }
            catch (Exception ex)
            {
                // An error in one file is written to the output and does not stop the batch.
                txtOutput.AppendText($@"Error: {ex.Message}" + "\n");
            }

            try
            {
                // Completion work (CSV save or completion message, hiding the bar) runs when the
                // last step is reached, also when the last file threw.
                if (_currentStep >= _totalSteps)
                {
                    // In costing mode the aggregated results are saved, and the returned path is
                    // kept in mCvsFile for Estimate_Click.
                    if (_mode == 2)
                    {
                        mCvsFile = _costAgg.SaveResultinCSV();
                    }
                    else
                        txtOutput.AppendText("Conversion completed. \n");

                    prgOperation.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                txtOutput.AppendText($@"Error: {ex.Message}" + "\n");
            }
        }

        /// <summary>
        /// Adds one folder row per pick; picking the same folder twice adds two rows.
        /// </summary>
        private void FolderAdd_Click(object sender, RoutedEventArgs e)
        {
            using (var fbd = new System.Windows.Forms.FolderBrowserDialog())
            {
                // Customize the folder browser dialog
                fbd.ShowNewFolderButton = true;
                fbd.Description = "Select AutoPLANT Folder";

                // Show the dialog and get result
                var result = fbd.ShowDialog();

                // Display the selected folder path
                if (result == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(fbd.SelectedPath))
                {
                    var oFilePath = fbd.SelectedPath;
                    // The target is a sibling of the chosen folder: "C:\Jobs\Plant" becomes
                    // "C:\Jobs\Plant_Upgrade". A drive root has no parent, so "D:\" gets "D:\_Upgrade".
                    var oDirectoryPath = Path.GetDirectoryName(oFilePath) ?? oFilePath;
                    var fileName = Path.GetFileName(oFilePath) + "_Upgrade";
                    var oTargetFolder = Path.Combine(oDirectoryPath, fileName);

                    // A new row starts with the first configured CAD version, or an empty key when
                    // none is configured, and with the first data conversion option; the grid's
                    // combo boxes can change both later.
                    var cadVersions = CADSettingsManager.CADVersions;
                    var firstOption = CADSettingsManager.DataConvOptions[0];

                    var firstCadVersion = "";
                    if (cadVersions.Count > 0)
                    {
                        firstCadVersion = cadVersions[0];
                    }

                    ConFoldCollection.Add(new FoldertoConvert(oFilePath, oTargetFolder, firstCadVersion, firstOption));

                    // Setting ItemsSource to the same observable collection each time is harmless;
                    // the grid then shows the new row because the collection reports additions.
                    FolderNameGrid.ItemsSource = ConFoldCollection;
                }
            }

        }

        /// <summary>
        /// The combo box sits inside a grid row, so its DataContext is that row's FoldertoConvert;
        /// the selected item's text becomes the CAD key for every file queued from that folder.
        /// </summary>
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.SelectedItem != null)
            {
                if (comboBox.DataContext is FoldertoConvert folderInfo)
                {
                    var selectedValue = comboBox.SelectedItem.ToString();
                    folderInfo.CadKey = selectedValue;
                }
            }
        }

        /// <summary>
        /// Builds the queue from each folder row in order, creating target folders on the way, then
        /// resets the step counter, the progress bar and the output. It must run before any
        /// ProcessOperation loop.
        /// </summary>
        public void PrepareDrawingstoProcess(bool includeSubFolder = true)
        {
            // Prepare a List of want to processed (based on read only and already done)
            _filesToProcess = new List<FiletoConvert>();
            labelTime.Content = _timeCalc.StartTimer();
            foreach (var folderInfo in ConFoldCollection)
            {
                var srcFolder = folderInfo.SourceFolder;
                var trgFolder = folderInfo.TargetFolder;

                // Target folders are created here, during preparation, even when no file in them
                // ends up queued.
                if (!Directory.Exists(trgFolder))
                {
                    Directory.CreateDirectory(trgFolder);
                }

                // The recursive walk mirrors the whole source tree under the target folder; the
                // flat walk takes only the top-level drawings.
                if (includeSubFolder)
                    ProcessFilesInFolderRecursively(srcFolder, trgFolder, folderInfo.CadKey, folderInfo.DataType);
                else
                    ProcessFilesInFolder(srcFolder, trgFolder, folderInfo.CadKey, folderInfo.DataType);
            }

            // The progress bar runs from 0 to this count, so the Value set in each
            // ProcessOperation call reaches Maximum on the last file.
            _totalSteps = _filesToProcess.Count;

            // Reset the index
            _currentStep = 0;

            // Initialize the progress bar
            prgOperation.Visibility = Visibility.Visible;
            prgOperation.Minimum = _currentStep;
            prgOperation.Maximum = _totalSteps;
            prgOperation.Value = _currentStep;

            // Clear the output textbox
            txtOutput.Document.Blocks.Clear();
        }

        /// <summary>
        /// Queues the .dwg files directly inside srcFolder; each destination keeps the file name,
        /// so C:\Jobs\Plant\a.dwg goes to C:\Jobs\Plant_Upgrade\a.dwg.
        /// </summary>
        private void ProcessFilesInFolder(string srcFolder, string trgFolder, string cadKey, string dataType)
        {
            var dwgFiles = Directory.GetFiles(srcFolder, "*.dwg");

            foreach (var dwgFile in dwgFiles)
            {
                var fileName = Path.GetFileName(dwgFile);

                // Construct the destination file path
                var destFile = Path.Combine(trgFolder, fileName);

                // Check the mode of operation
                if (_mode == 2)
                {
                    // Costing queues every drawing, because it only reads the source and does not
                    // depend on earlier output.
                    _filesToProcess.Add(new FiletoConvert(dwgFile, destFile, cadKey, dataType));
                }
                else if (!File.Exists(destFile)) // For non-costing: Check if file doesn't exist in the destination folder
                {
                    _filesToProcess.Add(new FiletoConvert(dwgFile, destFile, cadKey, dataType));
                }
            }
        }

        /// <summary>
        /// Processes the files of this folder first, then each subfolder depth-first, with a
        /// matching target folder for each.
        /// </summary>
        private void ProcessFilesInFolderRecursively(string srcFolder, string trgFolder, string cadKey, string dataType)
        {
            // Process files in the current folder
            ProcessFilesInFolder(srcFolder, trgFolder, cadKey, dataType);

            // Get subdirectories in the source folder
            var subFolders = Directory.GetDirectories(srcFolder);

            foreach (var subFolder in subFolders)
            {
                // A drive root's target lies inside it and is no source subfolder.
                if (subFolder == trgFolder)
                    continue;

                // Create corresponding subfolder in the target folder
                var subfolderName = Path.GetFileName(subFolder);
                // C:\Jobs\Plant\Area1 maps to C:\Jobs\Plant_Upgrade\Area1, and the nesting
                // continues the same way below it.
                var newTargetSubFolder = Path.Combine(trgFolder, subfolderName);

                if (!Directory.Exists(newTargetSubFolder))
                {
                    Directory.CreateDirectory(newTargetSubFolder);
                }

                // Recursively process files in the subfolder
                ProcessFilesInFolderRecursively(subFolder, newTargetSubFolder, cadKey, dataType);
            }
        }

        /// <summary>
        /// Same queue and progress setup as PrepareDrawingstoProcess, but each source folder is
        /// scanned only at its top level, with the file loop written inline.
        /// </summary>
        public void PrepareDrawingstoProcessOld()
        {
            // Prepare a List of want to processed (based on read only and already done)
            _filesToProcess = new List<FiletoConvert>();
            labelTime.Content = _timeCalc.StartTimer();
            foreach (var folderInfo in ConFoldCollection)
            {
                var srcFolder = folderInfo.SourceFolder;
                var trgFolder = folderInfo.TargetFolder;

                if (!Directory.Exists(trgFolder))
                {
                    Directory.CreateDirectory(trgFolder);
                }

                var dwgFiles = Directory.GetFiles(srcFolder, "*.dwg");

                foreach (var dwgFile in dwgFiles)
                {
                    var fileName = Path.GetFileName(dwgFile);

                    // Construct the destination file path
                    var destFile = Path.Combine(trgFolder, fileName);

                    // Check the mode of operation
                    if (_mode == 2)
                    {
                        _filesToProcess.Add(new FiletoConvert(dwgFile, destFile, folderInfo.CadKey, folderInfo.DataType));
                    }
                    else if (!File.Exists(destFile)) // For non-costing: Check if file doesn't exist in the destination folder
                    {
                        _filesToProcess.Add(new FiletoConvert(dwgFile, destFile, folderInfo.CadKey, folderInfo.DataType));
                    }
                }
            }

            _totalSteps = _filesToProcess.Count;

            // Reset the index
            _currentStep = 0;

            // Initialize the progress bar
            prgOperation.Visibility = Visibility.Visible;
            prgOperation.Minimum = _currentStep;
            prgOperation.Maximum = _totalSteps;
            prgOperation.Value = _currentStep;

            // Clear the output textbox
            txtOutput.Document.Blocks.Clear();
        }

        /// <summary>
        /// Runs a conversion batch on the UI thread. The prepare step honours the IncludeSubFolder
        /// setting, and the loop calls ProcessOperation once per queued file.
        /// </summary>
        private void btnConvert_Click(object sender, RoutedEventArgs e)
        {
            // A click during a batch (AllowUIToUpdate lets it in) is ignored.
            if (_mode != 0)
                return;
            _mode = 1;
            var includeSubFolder = CADSettingsManager.Settings.IncludeSubFolder;
            PrepareDrawingstoProcess(includeSubFolder);

            // Zero means every drawing already has a file at its destination, or no drawings were
            // found; the loop below then does nothing.
            if (_totalSteps == 0)
            {
                txtOutput.AppendText("No file to process. Seems all drawings are already converted in target folder.\n");
            }

            for (var i = 0; i < _totalSteps; i++)
            {
                ProcessOperation();
            }
            _mode = 0;
        }
        /// <summary>
        /// A costing run that always includes subfolders. Unlike Estimate_Click, it does not clear
        /// the cost folder or load the CSV into CostGrid.
        /// </summary>
        private void btnCost_Click(object sender, RoutedEventArgs e)
        {
            if (_mode != 0)
                return;
            _mode = 2;
            _costAgg = new CostManagerAggregator();

            PrepareDrawingstoProcess(true);
            for (var i = 0; i < _totalSteps; i++)
            {
                ProcessOperation();
            }

            _mode = 0;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void txtOutput_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var frm = new frmCadPaths();
            frm.ShowDialog();
        }

        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            var frm = new frmCadPaths();

            frm.ShowDialog();
        }

        private void DataTypeSelectionChange(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox comboBox && comboBox.SelectedItem != null)
            {
                if (comboBox.DataContext is FoldertoConvert folderInfo)
                {
                    var selectedValue = comboBox.SelectedItem.ToString();
                    folderInfo.DataType = selectedValue;
                }
            }
        }

        private void btnLogFiles_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Looks for Help\SolidRevive.pdf next to the running executable and passes the path to
        /// Process.Start; if the file is missing, a note goes to the output instead.
        /// </summary>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            var oAppDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            var oFile = Path.Combine(oAppDir, @"Help\SolidRevive.pdf");
            if (File.Exists(oFile))
            {
                Process.Start(oFile);
            }
            else
            {
                txtOutput.AppendText("Help file not found. \n");
            }
        }

        /// <summary>
        /// Opens the mappings window modally, centred over this window in the same way as the
        /// registration dialog.
        /// </summary>
        private void btnMappings_Click(object sender, RoutedEventArgs e)
        {
            var frmMapping = new MappingWindow();
            //Get the parent window's position and size
            var parentPosition = this.PointToScreen(new Point(0, 0));
            var parentWidth = this.Width;
            var parentHeight = this.Height;

            // Set the child window's position to center it
            frmMapping.Left = parentPosition.X + (parentWidth / 2) - (frmMapping.Width / 2);
            frmMapping.Top = parentPosition.Y + (parentHeight / 2) - (frmMapping.Height / 2);

            frmMapping.ShowDialog();
        }

        /// <summary>
        /// Shows the About dialog modally, centred over this window.
        /// </summary>
        private void btnAbout_Click(object sender, RoutedEventArgs e)
        {
            var frmAbout = new AboutDialog();

            var parentPosition = this.PointToScreen(new Point(0, 0));
            var parentWidth = this.Width;
            var parentHeight = this.Height;

            // Set the child window's position to center it
            frmAbout.Left = parentPosition.X + (parentWidth / 2) - (frmAbout.Width / 2);
            frmAbout.Top = parentPosition.Y + (parentHeight / 2) - (frmAbout.Height / 2);

            frmAbout.ShowDialog();
        }

        /// <summary>
        /// Shows the licensing window modally, centred over this window.
        /// </summary>
        private void btnSRLicensing_Click(object sender, RoutedEventArgs e)
        {
            var frmLicensing = new SRLicensing();

            var parentPosition = this.PointToScreen(new Point(0, 0));
            var parentWidth = this.Width;
            var parentHeight = this.Height;

            // Set the child window's position to center it
            frmLicensing.Left = parentPosition.X + (parentWidth / 2) - (frmLicensing.Width / 2);
            frmLicensing.Top = parentPosition.Y + (parentHeight / 2) - (frmLicensing.Height / 2);

            frmLicensing.ShowDialog();
        }

        /// <summary>
        /// A costing run that shows its result. It clears the cost folder, runs every queued file,
        /// and then loads the saved CSV into CostGrid.
        /// </summary>
        private void Estimate_Click(object sender, RoutedEventArgs e)
        {
            if (_mode != 0)
                return;
            //Application clears folder everytime
            WindowsSupport.DeleteAllFiles(SolidRevivePath.CostFolder);

            // The aggregator must be new and _mode set to 2 before preparation, because
            // ProcessFilesInFolder queues every drawing only when _mode is 2.
            _costAgg = new CostManagerAggregator();
            _mode = 2;

            var includeSubFolder = CADSettingsManager.Settings.IncludeSubFolder;

            PrepareDrawingstoProcess(includeSubFolder);

            //This will make progress bar
            for (var i = 0; i < _totalSteps; i++)
            {
                ProcessOperation();
            }

            // mCvsFile is set only when the final step's completion code runs, so the grid reloads
            // only when a CSV path exists on disk.
            if (File.Exists(mCvsFile))
            {
                LoadCSVIntoDataGrid(CostGrid, mCvsFile);
            }

            _mode = 0;
        }
        /// <summary>
        /// Rebuilds the grid from a comma-split CSV. The first line names the columns, and blank
        /// header entries are dropped.
        /// </summary>
        private void LoadCSVIntoDataGrid(DataGrid dataGrid, string filePath)
        {
            // First Clear exiting columns if there is any
            dataGrid.Columns.Clear();
            // Old columns and the old binding are cleared first, so an empty file or a read error
            // leaves the grid blank, not showing stale data.
            dataGrid.ItemsSource = null;

            DataTable dataTable = new DataTable();
            try
            {
                // Read all lines from the CSV file
                string[] lines = File.ReadAllLines(filePath);

                // Check if the file is not empty
                if (lines.Length == 0)
                {
                    MessageBox.Show("The CSV file is empty.", "Empty File", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Create columns from the first row (assuming it contains headers)
                foreach (string header in lines[0].Split(','))
                {
                    if (!string.IsNullOrWhiteSpace(header))
                    {
                        dataTable.Columns.Add(header.Trim());
                    }
                }

                // Add rows to the DataTable
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] fields = lines[i].Split(',');
                    // A row is kept only when its field count equals the column count: with the
                    // header "Name,Cost" a line "Pipe,5" is loaded and "Pipe,5,x" is skipped.
                    // Commas inside values are not handled, because lines are split on every
                    // comma.
                    if (fields.Length == dataTable.Columns.Count) // Ensure row has correct number of columns
                    {
                        DataRow dataRow = dataTable.NewRow();
                        for (int j = 0; j < fields.Length; j++)
                        {
                            dataRow[j] = fields[j].Trim();
                        }
                        dataTable.Rows.Add(dataRow);
                    }
                }

                // Assign the DataView to the ItemsSource of the DataGrid
                dataGrid.ItemsSource = dataTable.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while loading the CSV file:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Earlier CSV loader. Every header entry becomes a column, blanks included, and every line
        /// becomes a row without a field-count check.
        /// </summary>
        private void LoadCSVIntoDataGridOld(DataGrid dataGrid, string filePath)
        {
            // First Clear exiting columns if there is any
            dataGrid.Columns.Clear();
            // Create a DataTable to hold the CSV data
            DataTable dataTable = new DataTable();

            try
            {
                // Read all lines from the CSV file
                string[] lines = File.ReadAllLines(filePath);

                // Check if the file is not empty
                if (lines.Length == 0)
                {
                    MessageBox.Show("The CSV file is empty.", "Empty File", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Create columns from the first row (assuming it contains headers)
                string[] headers = lines[0].Split(',');
                foreach (string header in headers)
                {
                    // An empty header name is accepted; DataTable gives such a column a default
                    // name.
                    dataTable.Columns.Add(header.Trim());
                }

                // Add rows to the DataTable
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] fields = lines[i].Split(',');
                    DataRow dataRow = dataTable.NewRow();
                    // A line with more fields than columns makes dataRow[j] throw, and the catch
                    // below reports that as a load error; a line with fewer fields leaves the
                    // remaining columns empty.
                    for (int j = 0; j < fields.Length; j++)
                    {
                        dataRow[j] = fields[j].Trim();
                    }
                    dataTable.Rows.Add(dataRow);
                }

                // Assign the DataView to the ItemsSource of the DataGrid
                dataGrid.ItemsSource = dataTable.DefaultView;
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occurred while loading the CSV file:\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Writes the visible grid by reading each cell's TextBlock text. Every value, header
        /// included, is followed by a comma.
        /// </summary>
        private void SaveDataGridToCSVOld(DataGrid dataGrid, string filePath)
        {
            StringBuilder csvContent = new StringBuilder();

            // Add headers
            foreach (var column in dataGrid.Columns)
            {
                csvContent.Append(column.Header).Append(",");
            }
            csvContent.AppendLine();

            // Add data
            foreach (var item in dataGrid.Items)
            {
                // ContainerFromItem returns null for items that have no generated row, and those
                // items are not written.
                DataGridRow row = dataGrid.ItemContainerGenerator.ContainerFromItem(item) as DataGridRow;
                if (row != null)
                {
                    foreach (var column in dataGrid.Columns)
                    {
                        var cell = column.GetCellContent(row);
                        if (cell != null)
                        {
                            var value = cell.GetValue(TextBlock.TextProperty);
                            csvContent.Append(value).Append(",");
                        }
                    }
                    csvContent.AppendLine();
                }
            }

            File.WriteAllText(filePath, csvContent.ToString());
        }

        /// <summary>
        /// Exports from the bound DataView rather than from the row visuals, so every row in the
        /// view is written, not just the rows on screen.
        /// </summary>
        private void ExportDataGridToCSV(DataGrid dataGrid, string filePath)
        {
            if (dataGrid.ItemsSource is DataView dataView)
            {
                // ToTable copies the rows the view currently exposes, in its current sort order,
                // into a new table.
                DataTable dataTable = dataView.ToTable();

                // Create CSV content
                StringBuilder csvContent = new StringBuilder();

                // Add headers
                foreach (DataColumn column in dataTable.Columns)
                {
                    csvContent.Append(column.ColumnName).Append(",");
                }
                csvContent.AppendLine();

                // Add rows
                foreach (DataRow row in dataTable.Rows)
                {
                    for (int i = 0; i < dataTable.Columns.Count; i++)
                    {
                        // Commas inside a value become spaces so the value stays one field: "Pipe,
                        // 2in" is written as "Pipe  2in". Each line still ends with a trailing
                        // comma.
                        csvContent.Append(row[i]?.ToString().Replace(",", " ")) // Replace commas in data with spaces
                            .Append(",");
                    }
                    csvContent.AppendLine();
                }

                // Write to file
                File.WriteAllText(filePath, csvContent.ToString());
                MessageBox.Show("Data exported successfully!", "Export Complete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("The DataGrid is not bound to a valid data source.", "Export Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Exports CostGrid only when the user confirms a file name; cancelling writes nothing.
        /// </summary>
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog.Filter = "CSV Files (*.csv)|*.csv";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = saveFileDialog.FileName;
                ExportDataGridToCSV(CostGrid, filePath);
            }
        }

    }
}
