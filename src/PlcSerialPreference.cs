/*
 * Settings page for serial PLCs that adds port and baud rate selectors to the PlcPreference base
 * page. The combo boxes are filled from the PLC's ComPortArray and BaudrateArray and show its
 * current values. The chosen port is checked against ports already used by other PLCs, and both
 * values are written back to the PLC.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;

namespace PlcKit
{
	public class PlcSerialPreference : PlcPreference
	{
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox plcComPortComboBox;
		private System.Windows.Forms.ComboBox plcBaudrateComboBox;
		private System.ComponentModel.IContainer components = null;

		public PlcSerialPreference()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// Casts the base page's Plc each time it is read, so the page works only for PLCs
		/// implementing IPlcSerialSettings.
		/// </summary>
		private IPlcSerialSettings PlcSerial {
			get {
				return (IPlcSerialSettings)this.Plc;
			}
		}

		private void PlcSerialPreference_Load(object sender, EventArgs e)
		{
			
		}
		
        protected override void SetUpControls()
        {
        	SetUpComPortComboBox();
			SetUpBaudrateComboBox();
        }
        
        private void SetUpComPortComboBox()
        {
           	// Items are cleared before BeginUpdate, and the list is rebuilt from scratch on each
           	// call.
           	plcComPortComboBox.Items.Clear();
			plcComPortComboBox.BeginUpdate();
			
			foreach(string name in PlcSerial.ComPortArray) {
				plcComPortComboBox.Items.Add(name);
			}

			plcComPortComboBox.EndUpdate();
        }
		
		private void SetUpBaudrateComboBox()
        {
           	plcBaudrateComboBox.Items.Clear();
			plcBaudrateComboBox.BeginUpdate();
			
			foreach(int baudrate in PlcSerial.BaudrateArray) {
				plcBaudrateComboBox.Items.Add(baudrate.ToString());
			}

			plcBaudrateComboBox.EndUpdate();
        }

		
		protected override void LoadPlcSettings()
		{
			base.LoadPlcSettings();
			plcComPortComboBox.Text = PlcSerial.ComPort;
			plcBaudrateComboBox.Text = PlcSerial.Baudrate.ToString();
		}

		protected override void ValidateSettings()
		{
			base.ValidateSettings();

			// 他のPLCグループで同ポートが使われていないことをチェック
			Type plcSerialType = typeof(PlcSerial);
			// IsSubclassOf is false for PlcSerial itself, so only derived types such as FX3U and
			// QSerial are checked. A match on the port text throws with a message naming the port.
			foreach(Plc plc in AvailablePlcs) {
				if(plc.GetType().IsSubclassOf(plcSerialType)) {
					PlcSerial plcSerial = (PlcSerial)plc;
					if(plcSerial.ComPort == plcComPortComboBox.Text) {
						throw new Exception("A port '" + plcComPortComboBox.Text + "' in PLC group is already used!");
					}
				}
			}
		}
		
		protected override void StoreSettingsToPlc()
		{
			base.StoreSettingsToPlc();
			PlcSerial.ComPort = plcComPortComboBox.Text;
			// int.Parse throws on text that is not a whole number, such as a value typed into the
			// editable combo box.
			PlcSerial.Baudrate = int.Parse(plcBaudrateComboBox.Text);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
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
            this.plcBaudrateComboBox = new System.Windows.Forms.ComboBox();
            this.plcComPortComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.plcBaudrateComboBox);
            this.groupBox2.Controls.Add(this.plcComPortComboBox);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Location = new System.Drawing.Point(3, 76);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(185, 83);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "PLC";
            // 
            // plcBaudrateComboBox
            // 
            this.plcBaudrateComboBox.FormattingEnabled = true;
            this.plcBaudrateComboBox.Location = new System.Drawing.Point(70, 44);
            this.plcBaudrateComboBox.Name = "plcBaudrateComboBox";
            this.plcBaudrateComboBox.Size = new System.Drawing.Size(101, 20);
            this.plcBaudrateComboBox.TabIndex = 9;
            // 
            // plcComPortComboBox
            // 
            this.plcComPortComboBox.FormattingEnabled = true;
            this.plcComPortComboBox.Location = new System.Drawing.Point(70, 19);
            this.plcComPortComboBox.Name = "plcComPortComboBox";
            this.plcComPortComboBox.Size = new System.Drawing.Size(101, 20);
            this.plcComPortComboBox.TabIndex = 8;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(13, 47);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(51, 12);
            this.label3.TabIndex = 6;
            this.label3.Text = "Baudrate";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(38, 22);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(26, 12);
            this.label2.TabIndex = 4;
            this.label2.Text = "Port";
            // 
            // PlcSerialPreference
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox2);
            this.Name = "PlcSerialPreference";
            this.Load += new System.EventHandler(this.PlcSerialPreference_Load);
            this.Controls.SetChildIndex(this.groupBox2, 0);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
