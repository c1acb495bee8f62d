/*
 * List cell that shows one PLC's name, descriptions and status and lets the user start, stop or
 * delete it. Setting Plc makes this cell the PLC's Owner, and the delegate callbacks then refresh
 * the labels through ValidateControls. Start/Stop disables its button until WillBegin or DidEnd
 * enables it again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;

namespace PlcKit {
	public partial class PlcTableViewCell : UserControl, IPlcDelegate {
		private Plc plc;
		/// <summary>
		/// Indexed by (int)PlcStatus in parallel with statusColors, so both arrays need an entry
		/// for each status value from 0 through 6.
		/// </summary>
		private string[] statusStrings = {
		"STOPPING", "CONNECTING", "CONNECTING",
		"WAITTING", "CONNECTED", "DISCONNECTING"
		, "ERROR"};
        private Color[] statusColors = {
			Color.Red, Color.Yellow, Color.Yellow,
			Color.Yellow, Color.GreenYellow, Color.Yellow,
			Color.Red};
		public PlcTableViewCell(PlcContentPanel owner) {
			InitializeComponent();
			Owner = owner;
		}

		private void PlcTableViewCell_Load(object sender, EventArgs e) {
			ValidateControls();
		}

		private PlcContentPanel owner;
		private PlcContentPanel Owner {
			get { return owner; }
			set { owner = value; }
		}

		public Plc Plc {
			get {
				return plc;
			}
			set {
				plc = value;
				if (plc != null) {
					plc.Owner = this;
					ValidateControls();
				}
			}
		}

		public void StartAction() {
			Plc.Start();
		}

		public void StopAction() {
			Plc.Stop();
		}

		public void StartStopAction() {
			if (Plc.IsRunning) {
				StopAction();
			}
			else {
				StartAction();
			}
			// Stays disabled until the PLC reports WillBegin or DidEnd, which blocks a second
			// click while the change is under way.
			startStopButton.Enabled = false;
		}

		void ValidateControls() {
			if (Plc != null) {
				bool run = Plc.IsRunning;
				if (run) {
					startStopButton.Text = "Stop";
				}
				else {
					startStopButton.Text = "Start";
				}
				statusLabel.BackColor = statusColors[(int)Plc.PlcStatus];
				statusLabel.Text = statusStrings[(int)Plc.PlcStatus];
				nameLabel.Text = Plc.PlcName;
				ioTouchDescriptionLabel.Text = Plc.ServerDescription;
				plcDescriptionLabel.Text = Plc.PlcDescription;
			}
		}

		#region IPlcDelegate メンバ

		public void WillBegin() {
			// The IsDisposed check skips updates on a cell that has already been disposed.
			if (!IsDisposed) {
				startStopButton.Enabled = true;
				ValidateControls();
			}
		}

		public void DidChangeStatus() {
			if (!IsDisposed) {
				ValidateControls();
			}
		}

		public void DidEnd() {
			if (!IsDisposed) {
				startStopButton.Enabled = true;
				ValidateControls();
			}
		}

		public Control target {
			get { return this; }
		}
		#endregion

		private void startStopButton_Click(object sender, EventArgs e) {
			StartStopAction();
		}

		private void deleteButton_Click(object sender, EventArgs e) {
			DialogResult dr = MessageBox.Show("Are you sure ?",
				Plc.PlcName + " will remove!",
				MessageBoxButtons.OKCancel);
			if(dr == DialogResult.OK) {
				// Only an OK answer stops the PLC and removes the cell; Cancel leaves both as they
				// are.
				StopAction();
				Owner.RemoveCell(this);
			}
		}
	}
}
