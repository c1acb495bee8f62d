/*
 * Lets the user edit the host name and TCP port of a PLC whose settings implement
 * IPlcEtherSettings, on top of the base preference page. LoadPlcSettings copies the values into
 * the text boxes, ValidateSettings checks the port text, and StoreSettingsToPlc writes both back.
 * Each override calls the base version first.
 */
using System;

namespace PlcKit
{
	/// <summary>
	/// Settings page for host name and TCP port of a network PLC.
	/// </summary>
	public class PlcEtherPreference : PlcPreference
	{
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox plcPortTextBox;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox plcIpHostTextBox;
		private System.Windows.Forms.Label label2;
		private System.ComponentModel.IContainer components = null;

		public PlcEtherPreference()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// The explicit cast throws InvalidCastException if Plc does not implement
		/// IPlcEtherSettings.
		/// </summary>
		private IPlcEtherSettings PlcEther {
			get {
				return (IPlcEtherSettings)this.Plc;
			}
		}
		
		private void PlcEtherPreference_Load(object sender, EventArgs e)
		{
			
		}
		
        protected override void LoadPlcSettings()
		{
			base.LoadPlcSettings();
			plcIpHostTextBox.Text = PlcEther.PlcHost;
			plcPortTextBox.Text = PlcEther.PlcPortNo.ToString();
		}
		
		/// <summary>
		/// Parsing only, so text outside 0..65535 or non-numeric text throws before the values are
		/// stored.
		/// </summary>
		protected override void ValidateSettings()
		{
			base.ValidateSettings();

			// Empty or non-numeric text throws FormatException, and "70000" throws
			// OverflowException.
			UInt16.Parse(plcPortTextBox.Text);
		}
		
		protected override void StoreSettingsToPlc()
		{
			base.StoreSettingsToPlc();
			// The host is assigned before the port is parsed, so bad port text that skipped
			// validation leaves the new host stored and the old port kept.
			PlcEther.PlcHost = plcIpHostTextBox.Text;
			PlcEther.PlcPortNo = UInt16.Parse(plcPortTextBox.Text);
		}

        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.plcPortTextBox = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.plcIpHostTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.plcPortTextBox);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.plcIpHostTextBox);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(3, 76);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(185, 83);
            this.groupBox2.TabIndex = 2;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "PLC";
            // 
            // plcPortTextBox
            // 
            this.plcPortTextBox.Location = new System.Drawing.Point(70, 44);
            this.plcPortTextBox.Name = "plcPortTextBox";
            this.plcPortTextBox.Size = new System.Drawing.Size(101, 19);
            this.plcPortTextBox.TabIndex = 7;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(26, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = "Port";
            // 
            // plcIpHostTextBox
            // 
            this.plcIpHostTextBox.Location = new System.Drawing.Point(70, 19);
            this.plcIpHostTextBox.Name = "plcIpHosttextBox";
            this.plcIpHostTextBox.Size = new System.Drawing.Size(101, 19);
            this.plcIpHostTextBox.TabIndex = 5;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(50, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "IP/Name";
            // 
            // PlcEtherPreference
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Name = "PlcEtherPreference";
            this.Size = new System.Drawing.Size(192, 164);
            this.Load += new System.EventHandler(this.PlcEtherPreference_Load);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
	}
}
