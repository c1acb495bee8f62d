/*
 * xUnit tests drive the PLC dialogs and panels through real WinForms controls, found by name with
 * Helpers.Find, and call Application.DoEvents so that shown forms process their events. Each test
 * first writes a known Document with Document.SaveChanges, so the saved PLC list and the auto-run
 * flag the windows read start from a set state. The tests then check both the controls and what
 * Document.Load returns. Each demo PLC gets its own listen port, and most tests stop the ones they
 * start in finally blocks, so a failed assertion doesn't leave a listener open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PlcKit.Keyence;
using Xunit;

namespace PlcKit.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Hosts a new panel in a shown form and pumps messages, so anything the panel does when
        /// shown has run before the caller reads it. The caller owns and disposes the returned
        /// form.
        /// </summary>
        static Form ShowPanel(out PlcContentPanel panel)
        {
            Form form = new Form();
            panel = new PlcContentPanel();
            form.Controls.Add(panel);
            form.Show();
            Application.DoEvents();
            return form;
        }

        [Fact]
        public void AddPlcDialogRefusesBadInputAndGivesTheSettingsEntered()
        {
            // This saved PLC gives the dialog's duplicate checks a listen port and a com port to
            // collide with.
            KV3000 saved = new KV3000 { ListenPortNo = 9000, ComPort = "/tmp/plc-used" };
            Document.SaveChanges(new Document(new List<Plc> { saved }));

            using (PlcPreferenceWindow window = new PlcPreferenceWindow())
            {
                window.Show();
                Application.DoEvents();
                PlcPreference ether = Helpers.Find<PlcPreference>(window, "plcEtherPreference");
                TextBox port = Helpers.Find<TextBox>(ether, "portTextBox");
                port.Text = "abc";
                // A non-numeric port fails with FormatException, before any duplicate check is
                // reached.
                Assert.Throws<FormatException>(() => ether.OKAction());
                port.Text = "9000";
                // A clashing listen port is reported against the ioTouch group. A clashing com
                // port, checked below, is reported against the PLC group.
                Assert.Equal("A port '9000' in ioTouch group is already used!",
                    Assert.Throws<Exception>(() => ether.OKAction()).Message);

                // Index 1 selects the serial kind, and the test expects its preference control to
                // become visible.
                Helpers.Find<ComboBox>(window, "plcComboBox").SelectedIndex = 1;
                PlcPreference serial = Helpers.Find<PlcPreference>(window, "plcSerialPreference");
                Assert.True(serial.Visible);
                Helpers.Find<TextBox>(serial, "portTextBox").Text = "9001";
                ComboBox comPort = Helpers.Find<ComboBox>(serial, "plcComPortComboBox");
                comPort.Text = "/tmp/plc-used";
                Assert.Equal("A port '/tmp/plc-used' in PLC group is already used!",
                    Assert.Throws<Exception>(() => serial.OKAction()).Message);

                comPort.Text = "/tmp/plc-free";
                Helpers.Find<ComboBox>(serial, "plcBaudrateComboBox").Text = "9600";
                // With free values, Add closes the dialog with OK and exposes the new settings as
                // SelectedPlc.
                Helpers.Find<Button>(window, "addButton").PerformClick();

                Assert.Equal(DialogResult.OK, window.DialogResult);
                KV3000 plc = Assert.IsType<KV3000>(window.SelectedPlc);
                Assert.Equal(9001, plc.ListenPortNo);
                Assert.Equal("/tmp/plc-free", plc.ComPort);
                Assert.Equal(9600, plc.Baudrate);
            }
            // The dialog only hands back the PLC. The saved document still holds just the one PLC
            // written at the start.
            Assert.Single(Document.Load().Plcs);
        }

        [Fact]
        public void ListSavesAnAddedPlcAndForgetsADeletedOne()
        {
            Document.SaveChanges(new Document());
            PlcContentPanel panel, reloaded;
            using (Form form = ShowPanel(out panel))
            {
                panel.AddPlc(new KV5000Demo { ListenPortNo = 18601 });
                try
                {
                    // A second panel, shown while the first is open, reads the document. It finds
                    // the added PLC, which shows that AddPlc saved it, and the PLC is loaded not
                    // running.
                    using (ShowPanel(out reloaded))
                    {
                        Assert.Equal(18601, reloaded.Plcs.Single().ListenPortNo);
                        Assert.False(reloaded.Plcs.Single().IsRunning);
                    }
                    PlcTableViewCell cell = panel.Cells.Single();
                    // Helpers.Until polls until the condition holds, because the added demo PLC
                    // starts listening on its own.
                    Assert.True(Helpers.Until(() => cell.Plc.PlcStatus == Plc.Status.Listing));
                    cell.StopAction();
                    panel.RemoveCell(cell);
                    // Removing the row rewrites the saved document without that PLC.
                    Assert.Empty(Document.Load().Plcs);
                }
                finally
                {
                    // Runs even when an assertion fails, so the demo's port is released for later
                    // tests.
                    panel.StopAndQuitAll();
                }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MainWindowStartsTheSavedPlcsOnlyWithAutoRun(bool autoRun)
        {
            Document.SaveChanges(new Document(new List<Plc> { new KV5000Demo { ListenPortNo = 18611 } }) { AutoRun = autoRun });
            using (MainWindow window = new MainWindow())
            {
                window.Show();
                PlcContentPanel panel = Helpers.Find<PlcContentPanel>(window, "plcContentPanel");
                try
                {
                    Assert.True(Helpers.Until(() => panel.Plcs.Count == 1));
                    // The second argument shortens the wait. With autoRun false, the PLC is
                    // expected never to reach Listing, so Until returns false.
                    Assert.Equal(autoRun, Helpers.Until(() => panel.Plcs[0].PlcStatus == Plc.Status.Listing, 2));
                    CheckBox autoRunCheckBox = Helpers.Find<CheckBox>(window, "autoRunCheckBox");
                    Assert.Equal(autoRun, autoRunCheckBox.Checked);

                    // Toggling the box saves IsAutoRun at once and keeps the saved PLC list
                    // unchanged.
                    autoRunCheckBox.Checked = !autoRun;
                    Assert.Equal(!autoRun, Document.Load().IsAutoRun);
                    Assert.Single(Document.Load().Plcs);
                }
                finally
                {
                    window.Close();
                }
            }
        }

        [Fact]
        public void StopOnARowLeavesTheProgramRunningAndTheRowStopping()
        {
            Document.SaveChanges(new Document());
            PlcContentPanel panel;
            using (Form form = ShowPanel(out panel))
            {
                panel.AddPlc(new KV5000Demo { ListenPortNo = 18621 });
                PlcTableViewCell cell = panel.Cells.Single();
                Assert.True(Helpers.Until(() => cell.Plc.PlcStatus == Plc.Status.Listing));

                Button startStopButton = Helpers.Find<Button>(cell, "startStopButton");
                // While the PLC is listening, this click stops it.
                startStopButton.PerformClick();

                // The row's button comes back, as Start, once the PLC's thread has ended.
                Assert.True(Helpers.Until(() => startStopButton.Enabled));
                Assert.Equal("Start", startStopButton.Text);
                Assert.Equal("STOPPING", Helpers.Find<Label>(cell, "statusLabel").Text);
            }
        }

        [Fact]
        public void DemoPlcAnswersATerminal()
        {
            KV5000Demo demo = new KV5000Demo { ListenPortNo = 18631 };
            demo.Start();
            try
            {
                using (Terminal terminal = new Terminal(18631))
                {
                    // WR DM10 255 stores 255, so RDS of two words from DM10 is expected to give
                    // "255 0", and the .H form to give "00FF".
                    Assert.Equal("OK", terminal.Send("WR DM10 255"));
                    Assert.Equal("255 0", terminal.Send("RDS DM10 2"));
                    Assert.Equal("00FF", terminal.Send("RDS DM10.H 1"));
                    Assert.Equal("OK", terminal.Send("ST R100"));
                    // After ST R100, the registered pair R100 R101 is expected to read back as "1
                    // 0".
                    Assert.Equal("OK", terminal.Send("MBS R100 R101"));
                    Assert.Equal("1 0", terminal.Send("MBR"));
                    Assert.Equal("OK", terminal.Send("M0"));
                    Assert.Equal("0", terminal.Send("?M"));
                    // An unknown command is expected to get the error reply E1.
                    Assert.Equal("E1", terminal.Send("XX"));
                }
            }
            finally
            {
                Helpers.Stop(demo);
            }
        }
    }
}
