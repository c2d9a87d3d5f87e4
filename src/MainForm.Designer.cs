namespace SwUpdateApp
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.buttonScanForInstrument = new System.Windows.Forms.Button();
            this.groupBoxDetectedInstrument = new System.Windows.Forms.GroupBox();
            this.textBoxSwVer = new System.Windows.Forms.TextBox();
            this.textBoxSerialNumber = new System.Windows.Forms.TextBox();
            this.textBoxModel = new System.Windows.Forms.TextBox();
            this.labelSwVer = new System.Windows.Forms.Label();
            this.labelSerialNumber = new System.Windows.Forms.Label();
            this.labelModel = new System.Windows.Forms.Label();
            this.buttonUpdateInstrument = new System.Windows.Forms.Button();
            this.groupBoxStatus = new System.Windows.Forms.GroupBox();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.textBoxStatus = new System.Windows.Forms.TextBox();
            this.groupBoxDetectedInstrument.SuspendLayout();
            this.groupBoxStatus.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonScanForInstrument
            // 
            this.buttonScanForInstrument.Location = new System.Drawing.Point(12, 12);
            this.buttonScanForInstrument.Name = "buttonScanForInstrument";
            this.buttonScanForInstrument.Size = new System.Drawing.Size(127, 23);
            this.buttonScanForInstrument.TabIndex = 0;
            this.buttonScanForInstrument.Text = "Scan For Instrument";
            this.buttonScanForInstrument.UseVisualStyleBackColor = true;
            this.buttonScanForInstrument.Click += new System.EventHandler(this.buttonScanForInstruments_Click);
            // 
            // groupBoxDetectedInstrument
            // 
            this.groupBoxDetectedInstrument.Controls.Add(this.textBoxSwVer);
            this.groupBoxDetectedInstrument.Controls.Add(this.textBoxSerialNumber);
            this.groupBoxDetectedInstrument.Controls.Add(this.textBoxModel);
            this.groupBoxDetectedInstrument.Controls.Add(this.labelSwVer);
            this.groupBoxDetectedInstrument.Controls.Add(this.labelSerialNumber);
            this.groupBoxDetectedInstrument.Controls.Add(this.labelModel);
            this.groupBoxDetectedInstrument.Location = new System.Drawing.Point(12, 41);
            this.groupBoxDetectedInstrument.Name = "groupBoxDetectedInstrument";
            this.groupBoxDetectedInstrument.Size = new System.Drawing.Size(239, 106);
            this.groupBoxDetectedInstrument.TabIndex = 1;
            this.groupBoxDetectedInstrument.TabStop = false;
            this.groupBoxDetectedInstrument.Text = "Detected Instrument:";
            // 
            // textBoxSwVer
            // 
            this.textBoxSwVer.Location = new System.Drawing.Point(88, 75);
            this.textBoxSwVer.Name = "textBoxSwVer";
            this.textBoxSwVer.ReadOnly = true;
            this.textBoxSwVer.Size = new System.Drawing.Size(103, 20);
            this.textBoxSwVer.TabIndex = 5;
            // 
            // textBoxSerialNumber
            // 
            this.textBoxSerialNumber.Location = new System.Drawing.Point(88, 49);
            this.textBoxSerialNumber.Name = "textBoxSerialNumber";
            this.textBoxSerialNumber.ReadOnly = true;
            this.textBoxSerialNumber.Size = new System.Drawing.Size(103, 20);
            this.textBoxSerialNumber.TabIndex = 4;
            // 
            // textBoxModel
            // 
            this.textBoxModel.Location = new System.Drawing.Point(88, 23);
            this.textBoxModel.Name = "textBoxModel";
            this.textBoxModel.ReadOnly = true;
            this.textBoxModel.Size = new System.Drawing.Size(103, 20);
            this.textBoxModel.TabIndex = 3;
            // 
            // labelSwVer
            // 
            this.labelSwVer.AutoSize = true;
            this.labelSwVer.Location = new System.Drawing.Point(22, 78);
            this.labelSwVer.Name = "labelSwVer";
            this.labelSwVer.Size = new System.Drawing.Size(41, 13);
            this.labelSwVer.TabIndex = 2;
            this.labelSwVer.Text = "SwVer:";
            // 
            // labelSerialNumber
            // 
            this.labelSerialNumber.AutoSize = true;
            this.labelSerialNumber.Location = new System.Drawing.Point(22, 52);
            this.labelSerialNumber.Name = "labelSerialNumber";
            this.labelSerialNumber.Size = new System.Drawing.Size(43, 13);
            this.labelSerialNumber.TabIndex = 1;
            this.labelSerialNumber.Text = "Serial#:";
            // 
            // labelModel
            // 
            this.labelModel.AutoSize = true;
            this.labelModel.Location = new System.Drawing.Point(22, 26);
            this.labelModel.Name = "labelModel";
            this.labelModel.Size = new System.Drawing.Size(39, 13);
            this.labelModel.TabIndex = 0;
            this.labelModel.Text = "Model:";
            // 
            // buttonUpdateInstrument
            // 
            this.buttonUpdateInstrument.Enabled = false;
            this.buttonUpdateInstrument.Location = new System.Drawing.Point(12, 153);
            this.buttonUpdateInstrument.Name = "buttonUpdateInstrument";
            this.buttonUpdateInstrument.Size = new System.Drawing.Size(127, 23);
            this.buttonUpdateInstrument.TabIndex = 2;
            this.buttonUpdateInstrument.Text = "Update Instrument";
            this.buttonUpdateInstrument.UseVisualStyleBackColor = true;
            this.buttonUpdateInstrument.Click += new System.EventHandler(this.buttonUpdateInstrument_Click);
            // 
            // groupBoxStatus
            // 
            this.groupBoxStatus.Controls.Add(this.progressBarDownload);
            this.groupBoxStatus.Controls.Add(this.textBoxStatus);
            this.groupBoxStatus.Location = new System.Drawing.Point(12, 182);
            this.groupBoxStatus.Name = "groupBoxStatus";
            this.groupBoxStatus.Size = new System.Drawing.Size(239, 132);
            this.groupBoxStatus.TabIndex = 3;
            this.groupBoxStatus.TabStop = false;
            this.groupBoxStatus.Text = "Status:";
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Location = new System.Drawing.Point(6, 112);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(227, 14);
            this.progressBarDownload.TabIndex = 1;
            // 
            // textBoxStatus
            // 
            this.textBoxStatus.Location = new System.Drawing.Point(6, 19);
            this.textBoxStatus.Multiline = true;
            this.textBoxStatus.Name = "textBoxStatus";
            this.textBoxStatus.ReadOnly = true;
            this.textBoxStatus.Size = new System.Drawing.Size(227, 87);
            this.textBoxStatus.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(259, 328);
            this.Controls.Add(this.groupBoxStatus);
            this.Controls.Add(this.buttonUpdateInstrument);
            this.Controls.Add(this.groupBoxDetectedInstrument);
            this.Controls.Add(this.buttonScanForInstrument);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainForm";
            this.Text = "DCC-1448 Update v1.17";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBoxDetectedInstrument.ResumeLayout(false);
            this.groupBoxDetectedInstrument.PerformLayout();
            this.groupBoxStatus.ResumeLayout(false);
            this.groupBoxStatus.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button buttonScanForInstrument;
        private System.Windows.Forms.GroupBox groupBoxDetectedInstrument;
        private System.Windows.Forms.TextBox textBoxSwVer;
        private System.Windows.Forms.TextBox textBoxSerialNumber;
        private System.Windows.Forms.TextBox textBoxModel;
        private System.Windows.Forms.Label labelSwVer;
        private System.Windows.Forms.Label labelSerialNumber;
        private System.Windows.Forms.Label labelModel;
        private System.Windows.Forms.Button buttonUpdateInstrument;
        private System.Windows.Forms.GroupBox groupBoxStatus;
        private System.Windows.Forms.TextBox textBoxStatus;
        private System.Windows.Forms.ProgressBar progressBarDownload;
    }
}
