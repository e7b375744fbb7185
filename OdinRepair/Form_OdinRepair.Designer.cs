namespace OdinRepair
{
    partial class Form_OdinRepair
    {
        /// <summary>
        /// Diese Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OdinRepair.Form_OdinRepair));
            this.pictureBox_Logo = new System.Windows.Forms.PictureBox();
            this.label_RepairText = new System.Windows.Forms.Label();
            this.label_repairVersion = new System.Windows.Forms.Label();
            this.comboBoxVersions = new System.Windows.Forms.ComboBox();
            this.checkBoxSelectVersionEnable = new global::OdinRepair.Common.Controls.CSTCheckBox(this.components);
            this.colorProgressBar_Repair = new global::ColorProgressBar.ColorProgressBar();
            this.cstButton_Repair = new global::OdinManualPatch.Controls.CSTButton();
            this.cstButtonCancel = new global::OdinManualPatch.Controls.CSTButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox_Logo
            // 
            this.pictureBox_Logo.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox_Logo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox_Logo.Image")));
            this.pictureBox_Logo.Location = new System.Drawing.Point(147, 66);
            this.pictureBox_Logo.Name = "pictureBox_Logo";
            this.pictureBox_Logo.Size = new System.Drawing.Size(104, 41);
            this.pictureBox_Logo.TabIndex = 3;
            this.pictureBox_Logo.TabStop = false;
            // 
            // label_RepairText
            // 
            this.label_RepairText.AutoSize = true;
            this.label_RepairText.BackColor = System.Drawing.Color.Transparent;
            this.label_RepairText.ForeColor = System.Drawing.Color.DarkKhaki;
            this.label_RepairText.Location = new System.Drawing.Point(31, 201);
            this.label_RepairText.Name = "label_RepairText";
            this.label_RepairText.Size = new System.Drawing.Size(0, 12);
            this.label_RepairText.TabIndex = 4;
            // 
            // label_repairVersion
            // 
            this.label_repairVersion.AutoSize = true;
            this.label_repairVersion.BackColor = System.Drawing.Color.Transparent;
            this.label_repairVersion.ForeColor = System.Drawing.Color.DarkKhaki;
            this.label_repairVersion.Location = new System.Drawing.Point(31, 131);
            this.label_repairVersion.Name = "label_repairVersion";
            this.label_repairVersion.Size = new System.Drawing.Size(59, 12);
            this.label_repairVersion.TabIndex = 8;
            this.label_repairVersion.Text = "修复版本:";
            // 
            // comboBoxVersions
            // 
            this.comboBoxVersions.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.comboBoxVersions.Enabled = false;
            this.comboBoxVersions.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.comboBoxVersions.ForeColor = System.Drawing.Color.SandyBrown;
            this.comboBoxVersions.FormattingEnabled = true;
            this.comboBoxVersions.Location = new System.Drawing.Point(147, 128);
            this.comboBoxVersions.Name = "comboBoxVersions";
            this.comboBoxVersions.Size = new System.Drawing.Size(104, 20);
            this.comboBoxVersions.TabIndex = 9;
            this.comboBoxVersions.SelectedIndexChanged += new System.EventHandler(this.comboBoxVersions_SelectedIndexChanged);
            // 
            // checkBoxSelectVersionEnable
            // 
            this.checkBoxSelectVersionEnable.AutoSize = true;
            this.checkBoxSelectVersionEnable.BackColor = System.Drawing.Color.FromArgb(26, 26, 22);
            this.checkBoxSelectVersionEnable.ForeColor = System.Drawing.Color.DarkKhaki;
            this.checkBoxSelectVersionEnable.ImageClickChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageClickChecked")));
            this.checkBoxSelectVersionEnable.ImageClickNoChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageClickNoChecked")));
            this.checkBoxSelectVersionEnable.ImageDisableChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageDisableChecked")));
            this.checkBoxSelectVersionEnable.ImageDisableNoChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageDisableNoChecked")));
            this.checkBoxSelectVersionEnable.ImageHoverChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageHoverChecked")));
            this.checkBoxSelectVersionEnable.ImageHoverNoChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageHoverNoChecked")));
            this.checkBoxSelectVersionEnable.ImageNormalChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageNormalChecked")));
            this.checkBoxSelectVersionEnable.ImageNormalNoChecked = ((System.Drawing.Bitmap)(resources.GetObject("checkBoxSelectVersionEnable.ImageNormalNoChecked")));
            this.checkBoxSelectVersionEnable.Location = new System.Drawing.Point(270, 130);
            this.checkBoxSelectVersionEnable.Name = "checkBoxSelectVersionEnable";
            this.checkBoxSelectVersionEnable.Size = new System.Drawing.Size(78, 16);
            this.checkBoxSelectVersionEnable.TabIndex = 11;
            this.checkBoxSelectVersionEnable.Text = " 手动选择";
            this.checkBoxSelectVersionEnable.UseVisualStyleBackColor = false;
            this.checkBoxSelectVersionEnable.CheckedChanged += new System.EventHandler(this.checkBoxSelectVersionEnable_CheckedChanged);
            // 
            // colorProgressBar_Repair
            // 
            this.colorProgressBar_Repair.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.colorProgressBar_Repair.BarColor = System.Drawing.Color.Gold;
            this.colorProgressBar_Repair.BorderColor = System.Drawing.Color.Black;
            this.colorProgressBar_Repair.FillStyle = ColorProgressBar.ColorProgressBar.FillStyles.Solid;
            this.colorProgressBar_Repair.LinearBrushColorHight = System.Drawing.Color.FromArgb(((int)(((byte)(250)))), ((int)(((byte)(156)))), ((int)(((byte)(0)))));
            this.colorProgressBar_Repair.LinearBrushColorLower = System.Drawing.Color.FromArgb(((int)(((byte)(168)))), ((int)(((byte)(107)))), ((int)(((byte)(0)))));
            this.colorProgressBar_Repair.Location = new System.Drawing.Point(27, 167);
            this.colorProgressBar_Repair.Maximum = 100;
            this.colorProgressBar_Repair.Minimum = 0;
            this.colorProgressBar_Repair.Name = "colorProgressBar_Repair";
            this.colorProgressBar_Repair.Size = new System.Drawing.Size(345, 17);
            this.colorProgressBar_Repair.Step = 10;
            this.colorProgressBar_Repair.TabIndex = 7;
            this.colorProgressBar_Repair.Value = 0;
            // 
            // cstButton_Repair
            // 
            this.cstButton_Repair.ButtonImageClick = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Repair.ButtonImageClick")));
            this.cstButton_Repair.ButtonImageDisable = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Repair.ButtonImageDisable")));
            this.cstButton_Repair.ButtonImageHover = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Repair.ButtonImageHover")));
            this.cstButton_Repair.ButtonImageNormal = ((System.Drawing.Bitmap)(resources.GetObject("cstButton_Repair.ButtonImageNormal")));
            this.cstButton_Repair.ForeColor = System.Drawing.Color.PeachPuff;
            this.cstButton_Repair.Frame = 0;
            this.cstButton_Repair.Location = new System.Drawing.Point(261, 243);
            this.cstButton_Repair.Name = "cstButton_Repair";
            this.cstButton_Repair.Size = new System.Drawing.Size(67, 20);
            this.cstButton_Repair.TabIndex = 6;
            this.cstButton_Repair.Text = "修复";
            this.cstButton_Repair.UseVisualStyleBackColor = true;
            this.cstButton_Repair.Click += new System.EventHandler(this.cstButton_Repair_Click);
            // 
            // cstButtonCancel
            // 
            this.cstButtonCancel.ButtonImageClick = ((System.Drawing.Bitmap)(resources.GetObject("cstButtonCancel.ButtonImageClick")));
            this.cstButtonCancel.ButtonImageDisable = ((System.Drawing.Bitmap)(resources.GetObject("cstButtonCancel.ButtonImageDisable")));
            this.cstButtonCancel.ButtonImageHover = ((System.Drawing.Bitmap)(resources.GetObject("cstButtonCancel.ButtonImageHover")));
            this.cstButtonCancel.ButtonImageNormal = ((System.Drawing.Bitmap)(resources.GetObject("cstButtonCancel.ButtonImageNormal")));
            this.cstButtonCancel.ForeColor = System.Drawing.Color.PeachPuff;
            this.cstButtonCancel.Frame = 0;
            this.cstButtonCancel.Location = new System.Drawing.Point(326, 243);
            this.cstButtonCancel.Name = "cstButtonCancel";
            this.cstButtonCancel.Size = new System.Drawing.Size(64, 20);
            this.cstButtonCancel.TabIndex = 5;
            this.cstButtonCancel.Text = "取消";
            this.cstButtonCancel.UseVisualStyleBackColor = true;
            this.cstButtonCancel.Click += new System.EventHandler(this.cstButtonCancel_Click);
            // 
            // Form_OdinRepair
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(398, 281);
            this.Controls.Add(this.checkBoxSelectVersionEnable);
            this.Controls.Add(this.comboBoxVersions);
            this.Controls.Add(this.label_repairVersion);
            this.Controls.Add(this.colorProgressBar_Repair);
            this.Controls.Add(this.cstButton_Repair);
            this.Controls.Add(this.cstButtonCancel);
            this.Controls.Add(this.label_RepairText);
            this.Controls.Add(this.pictureBox_Logo);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(-10000, 0);
            this.MaximizeBox = false;
            this.Name = "Form_OdinRepair";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Repair";
            this.Load += new System.EventHandler(this.Form_OdinRepair_Load);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Form_OdinRepair_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Form_OdinRepair_MouseMove);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox_Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.PictureBox pictureBox_Logo;
        private System.Windows.Forms.Label label_RepairText;
        private global::OdinManualPatch.Controls.CSTButton cstButtonCancel;
        private global::OdinManualPatch.Controls.CSTButton cstButton_Repair;
        private global::ColorProgressBar.ColorProgressBar colorProgressBar_Repair;
        private System.Windows.Forms.Label label_repairVersion;
        private System.Windows.Forms.ComboBox comboBoxVersions;
        private global::OdinRepair.Common.Controls.CSTCheckBox checkBoxSelectVersionEnable;
    }
}
