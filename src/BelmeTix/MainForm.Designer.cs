namespace BelmeTix
{
    partial class MainForm
    {
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lbl_Status = new System.Windows.Forms.Label();
            this.grp_Device = new System.Windows.Forms.GroupBox();
            this.lbl_SerialCaption = new System.Windows.Forms.Label();
            this.lbl_Serial = new System.Windows.Forms.Label();
            this.lbl_SoftwareCaption = new System.Windows.Forms.Label();
            this.lbl_Software = new System.Windows.Forms.Label();
            this.lbl_HardwareCaption = new System.Windows.Forms.Label();
            this.lbl_Hardware = new System.Windows.Forms.Label();
            this.lbl_TestversionCaption = new System.Windows.Forms.Label();
            this.lbl_Testversion = new System.Windows.Forms.Label();
            this.lbl_APNsCaption = new System.Windows.Forms.Label();
            this.lbl_APNs = new System.Windows.Forms.Label();
            this.lv_Firmware = new System.Windows.Forms.ListView();
            this.col_File = new System.Windows.Forms.ColumnHeader();
            this.col_Language = new System.Windows.Forms.ColumnHeader();
            this.col_Comment = new System.Windows.Forms.ColumnHeader();
            this.col_WithCost = new System.Windows.Forms.ColumnHeader();
            this.btn_Update = new System.Windows.Forms.Button();
            this.pb_Progress = new System.Windows.Forms.ProgressBar();
            this.tmr_StateMachine = new System.Windows.Forms.Timer(this.components);
            this.grp_Device.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbl_Status
            // 
            this.lbl_Status.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lbl_Status.Location = new System.Drawing.Point(12, 9);
            this.lbl_Status.Name = "lbl_Status";
            this.lbl_Status.Size = new System.Drawing.Size(536, 23);
            this.lbl_Status.TabIndex = 0;
            this.lbl_Status.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // grp_Device
            // 
            this.grp_Device.Controls.Add(this.lbl_SerialCaption);
            this.grp_Device.Controls.Add(this.lbl_Serial);
            this.grp_Device.Controls.Add(this.lbl_SoftwareCaption);
            this.grp_Device.Controls.Add(this.lbl_Software);
            this.grp_Device.Controls.Add(this.lbl_HardwareCaption);
            this.grp_Device.Controls.Add(this.lbl_Hardware);
            this.grp_Device.Controls.Add(this.lbl_TestversionCaption);
            this.grp_Device.Controls.Add(this.lbl_Testversion);
            this.grp_Device.Controls.Add(this.lbl_APNsCaption);
            this.grp_Device.Controls.Add(this.lbl_APNs);
            this.grp_Device.Location = new System.Drawing.Point(12, 41);
            this.grp_Device.Name = "grp_Device";
            this.grp_Device.Size = new System.Drawing.Size(536, 100);
            this.grp_Device.TabIndex = 1;
            this.grp_Device.TabStop = false;
            this.grp_Device.Text = "Gerät";
            // 
            // lbl_SerialCaption
            // 
            this.lbl_SerialCaption.Location = new System.Drawing.Point(10, 20);
            this.lbl_SerialCaption.Name = "lbl_SerialCaption";
            this.lbl_SerialCaption.Size = new System.Drawing.Size(110, 20);
            this.lbl_SerialCaption.Text = "Seriennummer:";
            // 
            // lbl_Serial
            // 
            this.lbl_Serial.Location = new System.Drawing.Point(120, 20);
            this.lbl_Serial.Name = "lbl_Serial";
            this.lbl_Serial.Size = new System.Drawing.Size(140, 20);
            // 
            // lbl_SoftwareCaption
            // 
            this.lbl_SoftwareCaption.Location = new System.Drawing.Point(10, 45);
            this.lbl_SoftwareCaption.Name = "lbl_SoftwareCaption";
            this.lbl_SoftwareCaption.Size = new System.Drawing.Size(110, 20);
            this.lbl_SoftwareCaption.Text = "Software:";
            // 
            // lbl_Software
            // 
            this.lbl_Software.Location = new System.Drawing.Point(120, 45);
            this.lbl_Software.Name = "lbl_Software";
            this.lbl_Software.Size = new System.Drawing.Size(140, 20);
            // 
            // lbl_HardwareCaption
            // 
            this.lbl_HardwareCaption.Location = new System.Drawing.Point(10, 70);
            this.lbl_HardwareCaption.Name = "lbl_HardwareCaption";
            this.lbl_HardwareCaption.Size = new System.Drawing.Size(110, 20);
            this.lbl_HardwareCaption.Text = "Hardware:";
            // 
            // lbl_Hardware
            // 
            this.lbl_Hardware.Location = new System.Drawing.Point(120, 70);
            this.lbl_Hardware.Name = "lbl_Hardware";
            this.lbl_Hardware.Size = new System.Drawing.Size(140, 20);
            // 
            // lbl_TestversionCaption
            // 
            this.lbl_TestversionCaption.Location = new System.Drawing.Point(280, 20);
            this.lbl_TestversionCaption.Name = "lbl_TestversionCaption";
            this.lbl_TestversionCaption.Size = new System.Drawing.Size(110, 20);
            this.lbl_TestversionCaption.Text = "Testversion:";
            // 
            // lbl_Testversion
            // 
            this.lbl_Testversion.Location = new System.Drawing.Point(390, 20);
            this.lbl_Testversion.Name = "lbl_Testversion";
            this.lbl_Testversion.Size = new System.Drawing.Size(130, 20);
            // 
            // lbl_APNsCaption
            // 
            this.lbl_APNsCaption.Location = new System.Drawing.Point(280, 45);
            this.lbl_APNsCaption.Name = "lbl_APNsCaption";
            this.lbl_APNsCaption.Size = new System.Drawing.Size(110, 20);
            this.lbl_APNsCaption.Text = "Anzahl APNs:";
            // 
            // lbl_APNs
            // 
            this.lbl_APNs.Location = new System.Drawing.Point(390, 45);
            this.lbl_APNs.Name = "lbl_APNs";
            this.lbl_APNs.Size = new System.Drawing.Size(130, 20);
            // 
            // lv_Firmware
            // 
            this.lv_Firmware.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.col_File,
            this.col_Language,
            this.col_Comment,
            this.col_WithCost});
            this.lv_Firmware.FullRowSelect = true;
            this.lv_Firmware.HideSelection = false;
            this.lv_Firmware.Location = new System.Drawing.Point(12, 150);
            this.lv_Firmware.MultiSelect = false;
            this.lv_Firmware.Name = "lv_Firmware";
            this.lv_Firmware.Size = new System.Drawing.Size(536, 150);
            this.lv_Firmware.TabIndex = 2;
            this.lv_Firmware.UseCompatibleStateImageBehavior = false;
            this.lv_Firmware.View = System.Windows.Forms.View.Details;
            // 
            // col_File
            // 
            this.col_File.Text = "Datei";
            this.col_File.Width = 180;
            // 
            // col_Language
            // 
            this.col_Language.Text = "Sprache";
            this.col_Language.Width = 80;
            // 
            // col_Comment
            // 
            this.col_Comment.Text = "Kommentar";
            this.col_Comment.Width = 180;
            // 
            // col_WithCost
            // 
            this.col_WithCost.Text = "Kostenpflichtig";
            this.col_WithCost.Width = 90;
            // 
            // btn_Update
            // 
            this.btn_Update.Enabled = false;
            this.btn_Update.Location = new System.Drawing.Point(448, 310);
            this.btn_Update.Name = "btn_Update";
            this.btn_Update.Size = new System.Drawing.Size(100, 25);
            this.btn_Update.TabIndex = 3;
            this.btn_Update.Text = "Update";
            this.btn_Update.UseVisualStyleBackColor = true;
            this.btn_Update.Click += new System.EventHandler(this.btn_Update_Click);
            // 
            // pb_Progress
            // 
            this.pb_Progress.Location = new System.Drawing.Point(12, 310);
            this.pb_Progress.Name = "pb_Progress";
            this.pb_Progress.Size = new System.Drawing.Size(426, 25);
            this.pb_Progress.TabIndex = 4;
            // 
            // tmr_StateMachine
            // 
            this.tmr_StateMachine.Interval = 100;
            this.tmr_StateMachine.Tick += new System.EventHandler(this.tmr_StateMachine_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 347);
            this.Controls.Add(this.lbl_Status);
            this.Controls.Add(this.grp_Device);
            this.Controls.Add(this.lv_Firmware);
            this.Controls.Add(this.btn_Update);
            this.Controls.Add(this.pb_Progress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "BelmeTix - BRADEDEX Live";
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.grp_Device.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label lbl_Status;
        private System.Windows.Forms.GroupBox grp_Device;
        private System.Windows.Forms.Label lbl_SerialCaption;
        private System.Windows.Forms.Label lbl_Serial;
        private System.Windows.Forms.Label lbl_SoftwareCaption;
        private System.Windows.Forms.Label lbl_Software;
        private System.Windows.Forms.Label lbl_HardwareCaption;
        private System.Windows.Forms.Label lbl_Hardware;
        private System.Windows.Forms.Label lbl_TestversionCaption;
        private System.Windows.Forms.Label lbl_Testversion;
        private System.Windows.Forms.Label lbl_APNsCaption;
        private System.Windows.Forms.Label lbl_APNs;
        private System.Windows.Forms.ListView lv_Firmware;
        private System.Windows.Forms.ColumnHeader col_File;
        private System.Windows.Forms.ColumnHeader col_Language;
        private System.Windows.Forms.ColumnHeader col_Comment;
        private System.Windows.Forms.ColumnHeader col_WithCost;
        private System.Windows.Forms.Button btn_Update;
        private System.Windows.Forms.ProgressBar pb_Progress;
        private System.Windows.Forms.Timer tmr_StateMachine;
    }
}
