/*
 * Runs the main window, which owns a PlcContentPanel of PLCs. On Load it sets the check box from
 * the saved Document's IsAutoRun, and on Shown it starts every PLC if IsAutoRun is set. On closing
 * it stops and quits them all. The buttons add a PLC chosen in a preference dialog, or start or
 * stop them all, and each check box change writes AutoRun back to the Document.
 */
using System;
using System.Windows.Forms;

namespace PlcKit
{
    public partial class MainWindow : Form
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void MainWindow_Load(object sender, EventArgs e)
        {
            // Setting Checked to a different value raises CheckedChanged, so this line also loads
            // and saves the Document once more.
            autoRunCheckBox.Checked = Document.Load().IsAutoRun;
        }

        /*
         * A Form's Load comes before its panel's Load, so Auto Run waits for Shown,
         * when the panel has loaded the saved PLCs.
         */
        private void MainWindow_Shown(object sender, EventArgs e)
        {
            if (Document.Load().IsAutoRun)
            {
                plcContentPanel.StartAll();
            }
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is never cancelled here; the panel is told to stop and quit before the form
            // goes away.
            plcContentPanel.StopAndQuitAll();
        }

        #region イベント関係
        private void addButton_Click(object sender, EventArgs e)
        {
            // The dialog is disposed when the using block ends, after SelectedPlc has been read;
            // any result other than OK leaves the panel unchanged.
            using (PlcPreferenceWindow window = new PlcPreferenceWindow())
            {
                if (window.ShowDialog(this) == DialogResult.OK)
                {
                    plcContentPanel.AddPlc(window.SelectedPlc);
                }
            }
        }

        private void startAllButton_Click(object sender, EventArgs e)
        {
            plcContentPanel.StartAll();
        }

        private void stopAllButton_Click(object sender, EventArgs e)
        {
            plcContentPanel.StopAll();
        }

        private void autoRunCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            Document document = Document.Load();
            document.AutoRun = autoRunCheckBox.Checked;
            Document.SaveChanges(document);
        }
        #endregion
    }
}
