/*
 * Edits the CAD settings through one form. The constructor loads a CADSettings object into the
 * text boxes, check boxes and radio buttons. The same object is written back and persisted only
 * when OK is clicked. Each "Set..." button opens a file picker for acad.exe and stores the path of
 * accoreconsole.exe from that folder. The R and U buttons pass a fixed version key to ACADSupport,
 * and their enabled state is set once, in the constructor, from the loaded paths.
 */
using System;
using System.Windows.Forms;
using System.IO;
using SolvaRia.SharedCode;
using static System.Net.Mime.MediaTypeNames;

namespace SolidReviveUI
{
    public partial class frmCadPaths : Form
    {
        /// <summary>
        /// Filled by LoadSettings and reused by SaveSettings, which writes into this same instance,
        /// so LoadSettings has to run before any save.
        /// </summary>
        private CADSettings settings;
        public frmCadPaths()
        {
            InitializeComponent();
            // Has to run after InitializeComponent because it writes into the controls created
            // there, and before the checks below because they read the loaded text.
            LoadSettings();
            //test is empty - disable
            if (string.IsNullOrEmpty(txtACAD2020.Text)) { cmdUnReg2020.Enabled = false; cmdReg2020.Enabled = false; }
            else { cmdUnReg2020.Enabled = true; cmdReg2020.Enabled = true; }
            if (string.IsNullOrEmpty(txtACAD2021.Text)) { cmdUnReg2021.Enabled = false; cmdReg2021.Enabled = false; }
            else { cmdUnReg2021.Enabled = true; cmdReg2021.Enabled = true; }
            if (string.IsNullOrEmpty(txtACAD2022.Text)) { cmdUnReg2022.Enabled = false; cmdReg2022.Enabled = false; }
            else { cmdUnReg2022.Enabled = true; cmdReg2022.Enabled = true; }
            if (string.IsNullOrEmpty(txtACAD2023.Text)) { cmdUnReg2023.Enabled = false; cmdReg2023.Enabled = false; }
            else { cmdUnReg2023.Enabled = true; cmdReg2023.Enabled = true; }
            if (string.IsNullOrEmpty(txtACAD2024.Text)) { cmdUnReg2024.Enabled = false; cmdReg2024.Enabled = false; }
            else { cmdUnReg2024.Enabled = true; cmdReg2024.Enabled = true; }
            if (string.IsNullOrEmpty(txtACAD2025.Text)) { cmdUnReg2025.Enabled = false; cmdReg2025.Enabled = false; }
            else { cmdUnReg2025.Enabled = true; cmdReg2025.Enabled = true; }
        }

        /// <summary>
        /// Returns true with selectedPath set to accoreconsole.exe beside the chosen acad.exe. For
        /// example, C:\CAD\acad.exe gives C:\CAD\accoreconsole.exe. On cancel or an exception it
        /// returns false and selectedPath stays null. Whether accoreconsole.exe exists there is not
        /// checked.
        /// </summary>
        private static bool SelectACADPath(out string selectedPath)
        {
            selectedPath = null;
            // The filter pattern lists only files named acad.exe, and CheckFileExists makes the
            // dialog refuse a typed name that does not exist, so FileName points at a real
            // acad.exe.
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "Select acad.exe Path",
                Filter = "AutoCAD Executable (*.exe)|acad.exe",
                FilterIndex = 1,
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false
            };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                var filePath = openFileDialog.FileName;
                try
                {
                    string folder = Path.GetDirectoryName(filePath);
                    selectedPath = Path.Combine(folder, "accoreconsole.exe");
                    return true;
                }
                catch (Exception ex)
                {
                    // The error only goes to the console; the caller gets false and leaves its
                    // text box as it was.
                    Console.WriteLine("Error renaming file: " + ex.Message);
                    return false;
                }
            }
            else return false;
        }

        private void btnACAD2020_Click(object sender, EventArgs e)
        {
            if (SelectACADPath(out string selectedPath))
            {
                // The box is overwritten only on success, so cancelling the dialog keeps the
                // previous path.
                txtACAD2020.Text = selectedPath;
            }
        }

        private void btnACAD2021_Click(object sender, EventArgs e)
        {
            if (SelectACADPath(out string selectedPath))
            {
                txtACAD2021.Text = selectedPath;
            }
        }

        private void btnACAD2022_Click(object sender, EventArgs e)
        {
            if (SelectACADPath(out string selectedPath))
            {
                txtACAD2022.Text = selectedPath;
            }
        }

        private void btnACAD2023_Click(object sender, EventArgs e)
        {
            if (SelectACADPath(out string selectedPath))
            {
                txtACAD2023.Text = selectedPath;
            }
        }

        private void btnACAD2024_Click(object sender, EventArgs e)
        {
            if (SelectACADPath(out string selectedPath))
            {
                txtACAD2024.Text = selectedPath;
            }
        }

        private void btnACAD2025_Click(object sender, EventArgs e)
        {
            if (SelectACADPath(out string selectedPath))
            {
                txtACAD2025.Text = selectedPath;
            }

        }

        private void LoadSettings()
        {
            // Each version path goes straight into its box. A null or empty value leaves the box
            // empty, and the constructor then disables that row's R and U buttons.
            settings = CADSettingsManager.LoadSettings();
            txtACAD2020.Text = settings.ACAD2020;
            txtACAD2021.Text = settings.ACAD2021;
            txtACAD2022.Text = settings.ACAD2022;
            txtACAD2023.Text = settings.ACAD2023;
            txtACAD2024.Text = settings.ACAD2024;
            txtACAD2025.Text = settings.ACAD2025;
            chkBoxIncludeSubFolder.Checked = settings.IncludeSubFolder;
            txtLayerPrefix.Text = settings.LayerPrePost;
            chkDeleteOld.Checked = settings.DeleteOld;
            // A value that matches no case leaves every radio button in the group unchecked.
            // SaveSettings then stores its default for that group.
            switch (settings.ProStructureLevel)
            {
                case "Level1":
                    rbPSLevel1.Checked = true;
                    break
                    ;
                case "Level2":
                    rbPSLevel2.Checked = true;
                    break;
            }
            switch (settings.AutoPLANTLevel)
            {
                case "Level1":
                    rbAPLevel1.Checked = true;
                    break
                    ;
                case "Level2":
                    rbAPLevel2.Checked = true;
                    break;
            }
            switch (settings.LayerOption)
            {
                case "Preserved":
                    rbPreserve.Checked = true;
                    break
                    ;
                case "Prefix":
                    rbPrefix.Checked = true;
                    break;
                case "Postfix":
                    rbPostfix.Checked = true;
                    break;
            }
        }
        private void SaveSettings()
        {
            settings.ACAD2020 = txtACAD2020.Text;
            settings.ACAD2021 = txtACAD2021.Text;
            settings.ACAD2022 = txtACAD2022.Text;
            settings.ACAD2023 = txtACAD2023.Text;
            settings.ACAD2024 = txtACAD2024.Text;
            settings.ACAD2025 = txtACAD2025.Text;
            settings.IncludeSubFolder = chkBoxIncludeSubFolder.Checked;
            // With neither Level 2 button checked, including when nothing in the group is checked,
            // the group is saved as "Level1".
            string PSOption = "Level1"; //default
            string APOption = "Level1";//default
            string LayerOption = "Preserved";//default
            if (rbPSLevel2.Checked) { PSOption = "Level2"; }
            if (rbAPLevel2.Checked) { APOption = "Level2"; }
            // The "Preserved" default above is always replaced by this chain. If no layer button
            // is checked, the final else saves "Postfix".
            if (rbPreserve.Checked) { LayerOption = "Preserved"; }
            else if(rbPrefix.Checked) { LayerOption = "Prefix"; }
            else { LayerOption = "Postfix"; }
            // The prefix/postfix text is stored whichever layer option is selected, including
            // Preserve.
            settings.LayerPrePost = txtLayerPrefix.Text;
            settings.ProStructureLevel = PSOption;
            settings.AutoPLANTLevel = APOption;
            settings.LayerOption = LayerOption;
            settings.DeleteOld = chkDeleteOld.Checked;
            // This is the only place the settings are persisted. Cancel, or closing the window any
            // other way, discards every edit made on the form.
            CADSettingsManager.SaveSettings(settings);
        }
        private void btnOK_Click(object sender, EventArgs e)
        {
            // Saves before closing, so the stored settings already hold the new values once the
            // form is gone.
            SaveSettings();
             this.Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void cmdReg2020_Click(object sender, EventArgs e)
        {
            // Only the version key is passed. The path typed in the text box is not handed over,
            // and it is saved only by OK.
            ACADSupport.RunConsole_ToRegisterSRPallete("ACAD2020");
        }

        private void cmdReg2021_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToRegisterSRPallete("ACAD2021");
        }

        private void cmdReg2022_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToRegisterSRPallete("ACAD2022");
        }

        private void cmdReg2023_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToRegisterSRPallete("ACAD2023");
        }

        private void cmdReg2024_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToRegisterSRPallete("ACAD2024");
        }

        private void cmdReg2025_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToRegisterSRPallete("ACAD2025");
        }

        /// <summary>
        /// Unregistering uses the same version keys as the R buttons; each U button is paired with
        /// the R button of its year.
        /// </summary>
        private void cmdUnReg2020_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToUnRegisterSRPallete("ACAD2020");
        }

        private void cmdUnReg2021_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToUnRegisterSRPallete("ACAD2021");
        }

        private void cmdUnReg2022_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToUnRegisterSRPallete("ACAD2022");
        }

        private void cmdUnReg2023_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToUnRegisterSRPallete("ACAD2023");
        }

        private void cmdUnReg2024_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToUnRegisterSRPallete("ACAD2024");
        }

        private void txtACAD2020_TextChanged(object sender, EventArgs e)
        {

        }

        private void cmdUnReg2025_Click(object sender, EventArgs e)
        {
            ACADSupport.RunConsole_ToUnRegisterSRPallete("ACAD2025");
        }
    }
}
