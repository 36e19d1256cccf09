namespace SolidReviveUI
{
    partial class frmCadPaths
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnACAD2020 = new System.Windows.Forms.Button();
            this.txtACAD2020 = new System.Windows.Forms.TextBox();
            this.txtACAD2021 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnACAD2021 = new System.Windows.Forms.Button();
            this.txtACAD2022 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.btnACAD2022 = new System.Windows.Forms.Button();
            this.txtACAD2023 = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnACAD2023 = new System.Windows.Forms.Button();
            this.txtACAD2024 = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btnACAD2024 = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmdUnReg2025 = new System.Windows.Forms.Button();
            this.cmdReg2025 = new System.Windows.Forms.Button();
            this.txtACAD2025 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnACAD2025 = new System.Windows.Forms.Button();
            this.cmdUnReg2024 = new System.Windows.Forms.Button();
            this.cmdReg2024 = new System.Windows.Forms.Button();
            this.cmdUnReg2023 = new System.Windows.Forms.Button();
            this.cmdReg2023 = new System.Windows.Forms.Button();
            this.cmdUnReg2022 = new System.Windows.Forms.Button();
            this.cmdReg2022 = new System.Windows.Forms.Button();
            this.cmdUnReg2021 = new System.Windows.Forms.Button();
            this.cmdReg2021 = new System.Windows.Forms.Button();
            this.cmdUnReg2020 = new System.Windows.Forms.Button();
            this.cmdReg2020 = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rbAPLevel2 = new System.Windows.Forms.RadioButton();
            this.rbAPLevel1 = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.rbPSLevel2 = new System.Windows.Forms.RadioButton();
            this.rbPSLevel1 = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.txtLayerPrefix = new System.Windows.Forms.TextBox();
            this.rbPostfix = new System.Windows.Forms.RadioButton();
            this.rbPrefix = new System.Windows.Forms.RadioButton();
            this.rbPreserve = new System.Windows.Forms.RadioButton();
            this.groupBox5 = new System.Windows.Forms.GroupBox();
            this.chkDeleteOld = new System.Windows.Forms.CheckBox();
            this.chkBoxIncludeSubFolder = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox5.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnACAD2020
            // 
            this.btnACAD2020.Location = new System.Drawing.Point(372, 35);
            this.btnACAD2020.Margin = new System.Windows.Forms.Padding(2);
            this.btnACAD2020.Name = "btnACAD2020";
            this.btnACAD2020.Size = new System.Drawing.Size(56, 19);
            this.btnACAD2020.TabIndex = 0;
            this.btnACAD2020.Text = "Set...";
            this.btnACAD2020.UseVisualStyleBackColor = true;
            this.btnACAD2020.Click += new System.EventHandler(this.btnACAD2020_Click);
            // 
            // txtACAD2020
            // 
            this.txtACAD2020.Location = new System.Drawing.Point(92, 36);
            this.txtACAD2020.Margin = new System.Windows.Forms.Padding(2);
            this.txtACAD2020.Name = "txtACAD2020";
            this.txtACAD2020.Size = new System.Drawing.Size(275, 20);
            this.txtACAD2020.TabIndex = 2;
            this.txtACAD2020.TextChanged += new System.EventHandler(this.txtACAD2020_TextChanged);
            // 
            // txtACAD2021
            // 
            this.txtACAD2021.Location = new System.Drawing.Point(92, 58);
            this.txtACAD2021.Margin = new System.Windows.Forms.Padding(2);
            this.txtACAD2021.Name = "txtACAD2021";
            this.txtACAD2021.Size = new System.Drawing.Size(275, 20);
            this.txtACAD2021.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 61);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "AutoCAD 2021";
            // 
            // btnACAD2021
            // 
            this.btnACAD2021.Location = new System.Drawing.Point(372, 58);
            this.btnACAD2021.Margin = new System.Windows.Forms.Padding(2);
            this.btnACAD2021.Name = "btnACAD2021";
            this.btnACAD2021.Size = new System.Drawing.Size(56, 19);
            this.btnACAD2021.TabIndex = 3;
            this.btnACAD2021.Text = "Set...";
            this.btnACAD2021.UseVisualStyleBackColor = true;
            this.btnACAD2021.Click += new System.EventHandler(this.btnACAD2021_Click);
            // 
            // txtACAD2022
            // 
            this.txtACAD2022.Location = new System.Drawing.Point(92, 81);
            this.txtACAD2022.Margin = new System.Windows.Forms.Padding(2);
            this.txtACAD2022.Name = "txtACAD2022";
            this.txtACAD2022.Size = new System.Drawing.Size(275, 20);
            this.txtACAD2022.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 84);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(78, 13);
            this.label3.TabIndex = 7;
            this.label3.Text = "AutoCAD 2022";
            // 
            // btnACAD2022
            // 
            this.btnACAD2022.Location = new System.Drawing.Point(372, 82);
            this.btnACAD2022.Margin = new System.Windows.Forms.Padding(2);
            this.btnACAD2022.Name = "btnACAD2022";
            this.btnACAD2022.Size = new System.Drawing.Size(56, 19);
            this.btnACAD2022.TabIndex = 6;
            this.btnACAD2022.Text = "Set...";
            this.btnACAD2022.UseVisualStyleBackColor = true;
            this.btnACAD2022.Click += new System.EventHandler(this.btnACAD2022_Click);
            // 
            // txtACAD2023
            // 
            this.txtACAD2023.Location = new System.Drawing.Point(92, 104);
            this.txtACAD2023.Margin = new System.Windows.Forms.Padding(2);
            this.txtACAD2023.Name = "txtACAD2023";
            this.txtACAD2023.Size = new System.Drawing.Size(275, 20);
            this.txtACAD2023.TabIndex = 11;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 106);
            this.label4.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(78, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "AutoCAD 2023";
            // 
            // btnACAD2023
            // 
            this.btnACAD2023.Location = new System.Drawing.Point(372, 106);
            this.btnACAD2023.Margin = new System.Windows.Forms.Padding(2);
            this.btnACAD2023.Name = "btnACAD2023";
            this.btnACAD2023.Size = new System.Drawing.Size(56, 19);
            this.btnACAD2023.TabIndex = 9;
            this.btnACAD2023.Text = "Set...";
            this.btnACAD2023.UseVisualStyleBackColor = true;
            this.btnACAD2023.Click += new System.EventHandler(this.btnACAD2023_Click);
            // 
            // txtACAD2024
            // 
            this.txtACAD2024.Location = new System.Drawing.Point(92, 127);
            this.txtACAD2024.Margin = new System.Windows.Forms.Padding(2);
            this.txtACAD2024.Name = "txtACAD2024";
            this.txtACAD2024.Size = new System.Drawing.Size(275, 20);
            this.txtACAD2024.TabIndex = 14;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(12, 129);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(78, 13);
            this.label5.TabIndex = 13;
            this.label5.Text = "AutoCAD 2024";
            // 
            // btnACAD2024
            // 
            this.btnACAD2024.Location = new System.Drawing.Point(372, 128);
            this.btnACAD2024.Margin = new System.Windows.Forms.Padding(2);
            this.btnACAD2024.Name = "btnACAD2024";
            this.btnACAD2024.Size = new System.Drawing.Size(56, 19);
            this.btnACAD2024.TabIndex = 12;
            this.btnACAD2024.Text = "Set...";
            this.btnACAD2024.UseVisualStyleBackColor = true;
            this.btnACAD2024.Click += new System.EventHandler(this.btnACAD2024_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(449, 375);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(56, 19);
            this.btnCancel.TabIndex = 15;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(388, 375);
            this.btnOK.Margin = new System.Windows.Forms.Padding(2);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(56, 19);
            this.btnOK.TabIndex = 16;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(12, 38);
            this.label6.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(78, 13);
            this.label6.TabIndex = 18;
            this.label6.Text = "AutoCAD 2020";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmdUnReg2025);
            this.groupBox1.Controls.Add(this.cmdReg2025);
            this.groupBox1.Controls.Add(this.txtACAD2025);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.btnACAD2025);
            this.groupBox1.Controls.Add(this.cmdUnReg2024);
            this.groupBox1.Controls.Add(this.cmdReg2024);
            this.groupBox1.Controls.Add(this.cmdUnReg2023);
            this.groupBox1.Controls.Add(this.cmdReg2023);
            this.groupBox1.Controls.Add(this.cmdUnReg2022);
            this.groupBox1.Controls.Add(this.cmdReg2022);
            this.groupBox1.Controls.Add(this.cmdUnReg2021);
            this.groupBox1.Controls.Add(this.cmdReg2021);
            this.groupBox1.Controls.Add(this.cmdUnReg2020);
            this.groupBox1.Controls.Add(this.cmdReg2020);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.txtACAD2024);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.btnACAD2024);
            this.groupBox1.Controls.Add(this.txtACAD2023);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.btnACAD2023);
            this.groupBox1.Controls.Add(this.txtACAD2022);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.btnACAD2022);
            this.groupBox1.Controls.Add(this.txtACAD2021);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.btnACAD2021);
            this.groupBox1.Controls.Add(this.txtACAD2020);
            this.groupBox1.Controls.Add(this.btnACAD2020);
            this.groupBox1.Location = new System.Drawing.Point(3, 13);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox1.Size = new System.Drawing.Size(505, 185);
            this.groupBox1.TabIndex = 19;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "AutoCAD Paths";
            // 
            // cmdUnReg2025
            // 
            this.cmdUnReg2025.Location = new System.Drawing.Point(465, 151);
            this.cmdUnReg2025.Margin = new System.Windows.Forms.Padding(2);
            this.cmdUnReg2025.Name = "cmdUnReg2025";
            this.cmdUnReg2025.Size = new System.Drawing.Size(28, 19);
            this.cmdUnReg2025.TabIndex = 33;
            this.cmdUnReg2025.Text = "U";
            this.cmdUnReg2025.UseVisualStyleBackColor = true;
            this.cmdUnReg2025.Click += new System.EventHandler(this.cmdUnReg2025_Click);
            // 
            // cmdReg2025
            // 
            this.cmdReg2025.Location = new System.Drawing.Point(432, 152);
            this.cmdReg2025.Margin = new System.Windows.Forms.Padding(2);
            this.cmdReg2025.Name = "cmdReg2025";
            this.cmdReg2025.Size = new System.Drawing.Size(29, 19);
            this.cmdReg2025.TabIndex = 32;
            this.cmdReg2025.Text = "R";
            this.cmdReg2025.UseVisualStyleBackColor = true;
            this.cmdReg2025.Click += new System.EventHandler(this.cmdReg2025_Click);
            // 
            // txtACAD2025
            // 
            this.txtACAD2025.Location = new System.Drawing.Point(92, 151);
            this.txtACAD2025.Margin = new System.Windows.Forms.Padding(2);
            this.txtACAD2025.Name = "txtACAD2025";
            this.txtACAD2025.Size = new System.Drawing.Size(275, 20);
            this.txtACAD2025.TabIndex = 31;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 153);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 30;
            this.label1.Text = "AutoCAD 2025";
            // 
            // btnACAD2025
            // 
            this.btnACAD2025.Location = new System.Drawing.Point(372, 152);
            this.btnACAD2025.Margin = new System.Windows.Forms.Padding(2);
            this.btnACAD2025.Name = "btnACAD2025";
            this.btnACAD2025.Size = new System.Drawing.Size(56, 19);
            this.btnACAD2025.TabIndex = 29;
            this.btnACAD2025.Text = "Set...";
            this.btnACAD2025.UseVisualStyleBackColor = true;
            this.btnACAD2025.Click += new System.EventHandler(this.btnACAD2025_Click);
            // 
            // cmdUnReg2024
            // 
            this.cmdUnReg2024.Location = new System.Drawing.Point(465, 127);
            this.cmdUnReg2024.Margin = new System.Windows.Forms.Padding(2);
            this.cmdUnReg2024.Name = "cmdUnReg2024";
            this.cmdUnReg2024.Size = new System.Drawing.Size(28, 19);
            this.cmdUnReg2024.TabIndex = 28;
            this.cmdUnReg2024.Text = "U";
            this.cmdUnReg2024.UseVisualStyleBackColor = true;
            this.cmdUnReg2024.Click += new System.EventHandler(this.cmdUnReg2024_Click);
            // 
            // cmdReg2024
            // 
            this.cmdReg2024.Location = new System.Drawing.Point(432, 128);
            this.cmdReg2024.Margin = new System.Windows.Forms.Padding(2);
            this.cmdReg2024.Name = "cmdReg2024";
            this.cmdReg2024.Size = new System.Drawing.Size(29, 19);
            this.cmdReg2024.TabIndex = 27;
            this.cmdReg2024.Text = "R";
            this.cmdReg2024.UseVisualStyleBackColor = true;
            this.cmdReg2024.Click += new System.EventHandler(this.cmdReg2024_Click);
            // 
            // cmdUnReg2023
            // 
            this.cmdUnReg2023.Location = new System.Drawing.Point(465, 105);
            this.cmdUnReg2023.Margin = new System.Windows.Forms.Padding(2);
            this.cmdUnReg2023.Name = "cmdUnReg2023";
            this.cmdUnReg2023.Size = new System.Drawing.Size(28, 19);
            this.cmdUnReg2023.TabIndex = 26;
            this.cmdUnReg2023.Text = "U";
            this.cmdUnReg2023.UseVisualStyleBackColor = true;
            this.cmdUnReg2023.Click += new System.EventHandler(this.cmdUnReg2023_Click);
            // 
            // cmdReg2023
            // 
            this.cmdReg2023.Location = new System.Drawing.Point(432, 106);
            this.cmdReg2023.Margin = new System.Windows.Forms.Padding(2);
            this.cmdReg2023.Name = "cmdReg2023";
            this.cmdReg2023.Size = new System.Drawing.Size(29, 19);
            this.cmdReg2023.TabIndex = 25;
            this.cmdReg2023.Text = "R";
            this.cmdReg2023.UseVisualStyleBackColor = true;
            this.cmdReg2023.Click += new System.EventHandler(this.cmdReg2023_Click);
            // 
            // cmdUnReg2022
            // 
            this.cmdUnReg2022.Location = new System.Drawing.Point(465, 83);
            this.cmdUnReg2022.Margin = new System.Windows.Forms.Padding(2);
            this.cmdUnReg2022.Name = "cmdUnReg2022";
            this.cmdUnReg2022.Size = new System.Drawing.Size(28, 19);
            this.cmdUnReg2022.TabIndex = 24;
            this.cmdUnReg2022.Text = "U";
            this.cmdUnReg2022.UseVisualStyleBackColor = true;
            this.cmdUnReg2022.Click += new System.EventHandler(this.cmdUnReg2022_Click);
            // 
            // cmdReg2022
            // 
            this.cmdReg2022.Location = new System.Drawing.Point(432, 84);
            this.cmdReg2022.Margin = new System.Windows.Forms.Padding(2);
            this.cmdReg2022.Name = "cmdReg2022";
            this.cmdReg2022.Size = new System.Drawing.Size(29, 19);
            this.cmdReg2022.TabIndex = 23;
            this.cmdReg2022.Text = "R";
            this.cmdReg2022.UseVisualStyleBackColor = true;
            this.cmdReg2022.Click += new System.EventHandler(this.cmdReg2022_Click);
            // 
            // cmdUnReg2021
            // 
            this.cmdUnReg2021.Location = new System.Drawing.Point(465, 58);
            this.cmdUnReg2021.Margin = new System.Windows.Forms.Padding(2);
            this.cmdUnReg2021.Name = "cmdUnReg2021";
            this.cmdUnReg2021.Size = new System.Drawing.Size(28, 19);
            this.cmdUnReg2021.TabIndex = 22;
            this.cmdUnReg2021.Text = "U";
            this.cmdUnReg2021.UseVisualStyleBackColor = true;
            this.cmdUnReg2021.Click += new System.EventHandler(this.cmdUnReg2021_Click);
            // 
            // cmdReg2021
            // 
            this.cmdReg2021.Location = new System.Drawing.Point(432, 59);
            this.cmdReg2021.Margin = new System.Windows.Forms.Padding(2);
            this.cmdReg2021.Name = "cmdReg2021";
            this.cmdReg2021.Size = new System.Drawing.Size(29, 19);
            this.cmdReg2021.TabIndex = 21;
            this.cmdReg2021.Text = "R";
            this.cmdReg2021.UseVisualStyleBackColor = true;
            this.cmdReg2021.Click += new System.EventHandler(this.cmdReg2021_Click);
            // 
            // cmdUnReg2020
            // 
            this.cmdUnReg2020.Location = new System.Drawing.Point(465, 35);
            this.cmdUnReg2020.Margin = new System.Windows.Forms.Padding(2);
            this.cmdUnReg2020.Name = "cmdUnReg2020";
            this.cmdUnReg2020.Size = new System.Drawing.Size(28, 19);
            this.cmdUnReg2020.TabIndex = 20;
            this.cmdUnReg2020.Text = "U";
            this.cmdUnReg2020.UseVisualStyleBackColor = true;
            this.cmdUnReg2020.Click += new System.EventHandler(this.cmdUnReg2020_Click);
            // 
            // cmdReg2020
            // 
            this.cmdReg2020.Location = new System.Drawing.Point(432, 36);
            this.cmdReg2020.Margin = new System.Windows.Forms.Padding(2);
            this.cmdReg2020.Name = "cmdReg2020";
            this.cmdReg2020.Size = new System.Drawing.Size(29, 19);
            this.cmdReg2020.TabIndex = 19;
            this.cmdReg2020.Text = "R";
            this.cmdReg2020.UseVisualStyleBackColor = true;
            this.cmdReg2020.Click += new System.EventHandler(this.cmdReg2020_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.rbAPLevel2);
            this.groupBox2.Controls.Add(this.rbAPLevel1);
            this.groupBox2.Location = new System.Drawing.Point(3, 219);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox2.Size = new System.Drawing.Size(268, 88);
            this.groupBox2.TabIndex = 20;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "AutoPLANT Conversion";
            // 
            // rbAPLevel2
            // 
            this.rbAPLevel2.AutoSize = true;
            this.rbAPLevel2.Location = new System.Drawing.Point(16, 47);
            this.rbAPLevel2.Margin = new System.Windows.Forms.Padding(2);
            this.rbAPLevel2.Name = "rbAPLevel2";
            this.rbAPLevel2.Size = new System.Drawing.Size(158, 17);
            this.rbAPLevel2.TabIndex = 1;
            this.rbAPLevel2.TabStop = true;
            this.rbAPLevel2.Text = "Level 2 - Graphics and Data";
            this.rbAPLevel2.UseVisualStyleBackColor = true;
            // 
            // rbAPLevel1
            // 
            this.rbAPLevel1.AutoSize = true;
            this.rbAPLevel1.Location = new System.Drawing.Point(16, 26);
            this.rbAPLevel1.Margin = new System.Windows.Forms.Padding(2);
            this.rbAPLevel1.Name = "rbAPLevel1";
            this.rbAPLevel1.Size = new System.Drawing.Size(133, 17);
            this.rbAPLevel1.TabIndex = 0;
            this.rbAPLevel1.TabStop = true;
            this.rbAPLevel1.Text = "Level 1 - Graphics only";
            this.rbAPLevel1.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.rbPSLevel2);
            this.groupBox3.Controls.Add(this.rbPSLevel1);
            this.groupBox3.Location = new System.Drawing.Point(276, 219);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox3.Size = new System.Drawing.Size(232, 88);
            this.groupBox3.TabIndex = 21;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "ProStructures Conversion";
            // 
            // rbPSLevel2
            // 
            this.rbPSLevel2.AutoSize = true;
            this.rbPSLevel2.Location = new System.Drawing.Point(22, 48);
            this.rbPSLevel2.Margin = new System.Windows.Forms.Padding(2);
            this.rbPSLevel2.Name = "rbPSLevel2";
            this.rbPSLevel2.Size = new System.Drawing.Size(158, 17);
            this.rbPSLevel2.TabIndex = 1;
            this.rbPSLevel2.TabStop = true;
            this.rbPSLevel2.Text = "Level 2 - Graphics and Data";
            this.rbPSLevel2.UseVisualStyleBackColor = true;
            // 
            // rbPSLevel1
            // 
            this.rbPSLevel1.AutoSize = true;
            this.rbPSLevel1.Location = new System.Drawing.Point(22, 27);
            this.rbPSLevel1.Margin = new System.Windows.Forms.Padding(2);
            this.rbPSLevel1.Name = "rbPSLevel1";
            this.rbPSLevel1.Size = new System.Drawing.Size(133, 17);
            this.rbPSLevel1.TabIndex = 0;
            this.rbPSLevel1.TabStop = true;
            this.rbPSLevel1.Text = "Level 1 - Graphics only";
            this.rbPSLevel1.UseVisualStyleBackColor = true;
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.txtLayerPrefix);
            this.groupBox4.Controls.Add(this.rbPostfix);
            this.groupBox4.Controls.Add(this.rbPrefix);
            this.groupBox4.Controls.Add(this.rbPreserve);
            this.groupBox4.Location = new System.Drawing.Point(7, 314);
            this.groupBox4.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox4.Size = new System.Drawing.Size(265, 53);
            this.groupBox4.TabIndex = 22;
            this.groupBox4.TabStop = false;
            this.groupBox4.Text = "Layer Creation";
            // 
            // txtLayerPrefix
            // 
            this.txtLayerPrefix.Location = new System.Drawing.Point(188, 24);
            this.txtLayerPrefix.Margin = new System.Windows.Forms.Padding(2);
            this.txtLayerPrefix.Name = "txtLayerPrefix";
            this.txtLayerPrefix.Size = new System.Drawing.Size(53, 20);
            this.txtLayerPrefix.TabIndex = 3;
            // 
            // rbPostfix
            // 
            this.rbPostfix.AutoSize = true;
            this.rbPostfix.Location = new System.Drawing.Point(129, 24);
            this.rbPostfix.Margin = new System.Windows.Forms.Padding(2);
            this.rbPostfix.Name = "rbPostfix";
            this.rbPostfix.Size = new System.Drawing.Size(59, 17);
            this.rbPostfix.TabIndex = 2;
            this.rbPostfix.TabStop = true;
            this.rbPostfix.Text = "PostFix";
            this.rbPostfix.UseVisualStyleBackColor = true;
            // 
            // rbPrefix
            // 
            this.rbPrefix.AutoSize = true;
            this.rbPrefix.Location = new System.Drawing.Point(79, 23);
            this.rbPrefix.Margin = new System.Windows.Forms.Padding(2);
            this.rbPrefix.Name = "rbPrefix";
            this.rbPrefix.Size = new System.Drawing.Size(51, 17);
            this.rbPrefix.TabIndex = 1;
            this.rbPrefix.TabStop = true;
            this.rbPrefix.Text = "Prefix";
            this.rbPrefix.UseVisualStyleBackColor = true;
            // 
            // rbPreserve
            // 
            this.rbPreserve.AutoSize = true;
            this.rbPreserve.Location = new System.Drawing.Point(12, 23);
            this.rbPreserve.Margin = new System.Windows.Forms.Padding(2);
            this.rbPreserve.Name = "rbPreserve";
            this.rbPreserve.Size = new System.Drawing.Size(67, 17);
            this.rbPreserve.TabIndex = 0;
            this.rbPreserve.TabStop = true;
            this.rbPreserve.Text = "Preserve";
            this.rbPreserve.UseVisualStyleBackColor = true;
            // 
            // groupBox5
            // 
            this.groupBox5.Controls.Add(this.chkDeleteOld);
            this.groupBox5.Location = new System.Drawing.Point(276, 314);
            this.groupBox5.Margin = new System.Windows.Forms.Padding(2);
            this.groupBox5.Name = "groupBox5";
            this.groupBox5.Padding = new System.Windows.Forms.Padding(2);
            this.groupBox5.Size = new System.Drawing.Size(232, 53);
            this.groupBox5.TabIndex = 23;
            this.groupBox5.TabStop = false;
            this.groupBox5.Text = "Model Cleanup";
            // 
            // chkDeleteOld
            // 
            this.chkDeleteOld.AutoSize = true;
            this.chkDeleteOld.Location = new System.Drawing.Point(17, 23);
            this.chkDeleteOld.Margin = new System.Windows.Forms.Padding(2);
            this.chkDeleteOld.Name = "chkDeleteOld";
            this.chkDeleteOld.Size = new System.Drawing.Size(171, 17);
            this.chkDeleteOld.TabIndex = 0;
            this.chkDeleteOld.Text = "Delete Converted Components";
            this.chkDeleteOld.UseVisualStyleBackColor = true;
            // 
            // chkBoxIncludeSubFolder
            // 
            this.chkBoxIncludeSubFolder.AutoSize = true;
            this.chkBoxIncludeSubFolder.Location = new System.Drawing.Point(25, 381);
            this.chkBoxIncludeSubFolder.Name = "chkBoxIncludeSubFolder";
            this.chkBoxIncludeSubFolder.Size = new System.Drawing.Size(114, 17);
            this.chkBoxIncludeSubFolder.TabIndex = 24;
            this.chkBoxIncludeSubFolder.Text = "Include Subfolders";
            this.chkBoxIncludeSubFolder.UseVisualStyleBackColor = true;
            // 
            // frmCadPaths
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(524, 451);
            this.Controls.Add(this.chkBoxIncludeSubFolder);
            this.Controls.Add(this.groupBox5);
            this.Controls.Add(this.groupBox4);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCadPaths";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "SolidRevive -Settings";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox5.ResumeLayout(false);
            this.groupBox5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnACAD2020;
        private System.Windows.Forms.TextBox txtACAD2020;
        private System.Windows.Forms.TextBox txtACAD2021;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnACAD2021;
        private System.Windows.Forms.TextBox txtACAD2022;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnACAD2022;
        private System.Windows.Forms.TextBox txtACAD2023;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnACAD2023;
        private System.Windows.Forms.TextBox txtACAD2024;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnACAD2024;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton rbAPLevel2;
        private System.Windows.Forms.RadioButton rbAPLevel1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton rbPSLevel2;
        private System.Windows.Forms.RadioButton rbPSLevel1;
        private System.Windows.Forms.GroupBox groupBox4;
        private System.Windows.Forms.RadioButton rbPostfix;
        private System.Windows.Forms.RadioButton rbPrefix;
        private System.Windows.Forms.RadioButton rbPreserve;
        private System.Windows.Forms.TextBox txtLayerPrefix;
        private System.Windows.Forms.GroupBox groupBox5;
        private System.Windows.Forms.CheckBox chkDeleteOld;
        private System.Windows.Forms.Button cmdReg2020;
        private System.Windows.Forms.Button cmdUnReg2020;
        private System.Windows.Forms.Button cmdUnReg2024;
        private System.Windows.Forms.Button cmdReg2024;
        private System.Windows.Forms.Button cmdUnReg2023;
        private System.Windows.Forms.Button cmdReg2023;
        private System.Windows.Forms.Button cmdUnReg2022;
        private System.Windows.Forms.Button cmdReg2022;
        private System.Windows.Forms.Button cmdUnReg2021;
        private System.Windows.Forms.Button cmdReg2021;
        private System.Windows.Forms.Button cmdUnReg2025;
        private System.Windows.Forms.Button cmdReg2025;
        private System.Windows.Forms.TextBox txtACAD2025;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnACAD2025;
        private System.Windows.Forms.CheckBox chkBoxIncludeSubFolder;
    }
}
