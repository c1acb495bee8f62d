/*
 * Settings panel for one PLC's listen port. Assigning Plc, or loading the control while Plc is
 * set, runs SetUpControls and then LoadPlcSettings to fill the text box. OKAction checks the entry
 * against the known PLCs and only then writes it back, so a failed check leaves the PLC unchanged.
 * Subclasses extend the virtual steps.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace PlcKit {
    public partial class PlcPreference : UserControl {
        public PlcPreference() {
            InitializeComponent();
        }

        Plc plc;
        public Plc Plc {
            get { return plc; }
            set {
                plc = value;
                if (plc != null) {
                    SetUpControls();
                    LoadPlcSettings();
                }
            }
        }

        protected virtual void SetUpControls() {
        }

        public IList<Plc> AvailablePlcs {
            get {
                return Document.Load().Plcs;
            }
        }

        private void PlcPreference_Load(object sender, EventArgs e) {
            if (Plc != null) {
                SetUpControls();
                LoadPlcSettings();
            }
        }

        protected virtual void LoadPlcSettings() {
            portTextBox.Text = Plc.ListenPortNo.ToString();
        }

        protected virtual void ValidateSettings() {
            // Throws for non-numeric text or values outside 0 to 65535, and throws if any PLC in
            // the loaded document already uses this port.
            UInt16 port = UInt16.Parse(portTextBox.Text);
            foreach (Plc p in AvailablePlcs) {
                if (p.ListenPortNo == port) {
                    throw new Exception("A port '" + portTextBox.Text + "' in ioTouch group is already used!");
                }
            }
        }

        protected virtual void StoreSettingsToPlc() {
            Plc.ListenPortNo = UInt16.Parse(portTextBox.Text);
        }

        #region PIFTabViewDelegate
        public void OKAction() {
            if (Plc != null) {
                ValidateSettings();
                StoreSettingsToPlc();
            }
        }

        public void CancelAction() {
        }

        #endregion
    }
}
