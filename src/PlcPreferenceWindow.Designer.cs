namespace PlcKit
{
    partial class PlcPreferenceWindow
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlcPreferenceWindow));
            this.plcComboBox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.addButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.plcDemoPreference = new PlcKit.PlcDemoPreference();
            this.plcSerialPreference = new PlcKit.PlcSerialPreference();
            this.plcEtherPreference = new PlcKit.PlcEtherPreference();
            this.plcPreference = new PlcKit.PlcPreference();
            this.SuspendLayout();
            // 
            // plcComboBox
            // 
            this.plcComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.plcComboBox.FormattingEnabled = true;
            this.plcComboBox.Location = new System.Drawing.Point(44, 6);
            this.plcComboBox.Name = "plcComboBox";
            this.plcComboBox.Size = new System.Drawing.Size(227, 20);
            this.plcComboBox.TabIndex = 0;
            this.plcComboBox.SelectedIndexChanged += new System.EventHandler(this.plcComboBox_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(26, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "PLC";
            // 
            // addButton
            // 
            this.addButton.Location = new System.Drawing.Point(196, 232);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 23);
            this.addButton.TabIndex = 3;
            this.addButton.Text = "Add";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(115, 232);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 4;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // plcDemoPreference
            // 
            this.plcDemoPreference.Location = new System.Drawing.Point(-70, 194);
            this.plcDemoPreference.Name = "plcDemoPreference";
            this.plcDemoPreference.Plc = null;
            this.plcDemoPreference.Size = new System.Drawing.Size(193, 164);
            this.plcDemoPreference.TabIndex = 8;
            // 
            // plcSerialPreference
            // 
            this.plcSerialPreference.Location = new System.Drawing.Point(-50, 158);
            this.plcSerialPreference.Name = "plcSerialPreference";
            this.plcSerialPreference.Plc = null;
            this.plcSerialPreference.Size = new System.Drawing.Size(193, 164);
            this.plcSerialPreference.TabIndex = 7;
            this.plcSerialPreference.Visible = false;
            // 
            // plcEtherPreference
            // 
            this.plcEtherPreference.Location = new System.Drawing.Point(-22, 135);
            this.plcEtherPreference.Name = "plcEtherPreference";
            this.plcEtherPreference.Plc = null;
            this.plcEtherPreference.Size = new System.Drawing.Size(192, 164);
            this.plcEtherPreference.TabIndex = 6;
            this.plcEtherPreference.Visible = false;
            // 
            // plcPreference
            // 
            this.plcPreference.Location = new System.Drawing.Point(78, 45);
            this.plcPreference.Name = "plcPreference";
            this.plcPreference.Plc = null;
            this.plcPreference.Size = new System.Drawing.Size(193, 164);
            this.plcPreference.TabIndex = 5;
            this.plcPreference.Visible = false;
            // 
            // PlcPreferenceWindow
            // 
            this.AcceptButton = this.addButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 272);
            this.Controls.Add(this.plcDemoPreference);
            this.Controls.Add(this.plcSerialPreference);
            this.Controls.Add(this.plcEtherPreference);
            this.Controls.Add(this.plcPreference);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.plcComboBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PlcPreferenceWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add PLC";
            this.Load += new System.EventHandler(this.PlcPreferenceWindow_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ComboBox plcComboBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.Button cancelButton;
        private PlcPreference plcPreference;
        private PlcEtherPreference plcEtherPreference;
        private PlcSerialPreference plcSerialPreference;
        private PlcDemoPreference plcDemoPreference;
    }
}
