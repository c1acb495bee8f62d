/*
 * Lets the user pick a PLC model from a combo box, builds a fresh instance of the matching class
 * on each selection, and shows the one settings panel that edits it while hiding the others. The
 * panels overlap at one spot, set on Load. Add runs the visible panel's OKAction and closes with
 * DialogResult.OK only if that call does not throw, leaving SelectedPlc for the caller.
 */
using System;
using System.Windows.Forms;

namespace PlcKit
{
    public partial class PlcPreferenceWindow : Form
    {
        /// <summary>
        /// Replaced by a new, unconfigured instance on every selection change, so settings typed
        /// for an earlier choice are dropped.
        /// </summary>
        public Plc SelectedPlc
        {
            get;
            set;
        }

        /**
         * viewとPlcの情報を保持するコントローラー、
         * View-Plcのどちらかを変更する時は必ずこのオブジェクトの中身を変更しないといけない
         */
        PlcPreference SelectedPreference
        {
            get;
            set;
        }

        public PlcPreferenceWindow()
        {
            InitializeComponent();
        }

        private void PlcPreferenceWindow_Load(object sender, EventArgs e)
        {
            // Positions are set before the list is built, since setting SelectedIndex there
            // already creates a PLC and shows its panel.
            AdjustLocations();
            BuildPlcComboBox();
        }


        /**
         * Viewを重ねて配置している為、同じ位置にしておく
         */
        private void AdjustLocations()
        {
            // Every panel takes the generic panel's position, so whichever one is visible appears
            // in the same place.
            plcEtherPreference.Location = plcPreference.Location;
            plcSerialPreference.Location = plcPreference.Location;
            plcDemoPreference.Location = plcPreference.Location;
        }

        /*
         * PCLのリストからcomboboxの項目作成
         */
        private void BuildPlcComboBox()
        {
            plcComboBox.Items.Clear();
            plcComboBox.Items.Add("KEYENCE:KV-5000/3000/1000/700");
            plcComboBox.Items.Add("KEYENCE:KV-5000/3000/1000/700(Serial)");
            plcComboBox.Items.Add("KEYENCE:KV-10/16/24/40");
            plcComboBox.Items.Add("MELSEC:FX3U(C)");
            plcComboBox.Items.Add("KEYENCE:KV-5000(Demo)");
            // The list starts with no selection, so setting index 0 raises SelectedIndexChanged;
            // the entry order must match the cases in plcComboBox_SelectedIndexChanged.
            plcComboBox.SelectedIndex = 0;
        }

        void SelectPreferenceViewForPlc(Plc plc)
        {
            // Compares exact runtime types, so a subclass matches no branch; then every panel
            // stays hidden and SelectedPreference keeps its earlier value.
            Type plcType = plc.GetType();

            //すべて非表示
            plcEtherPreference.Visible = false;
            plcSerialPreference.Visible = false;
            plcDemoPreference.Visible = false;

            if (plcType == typeof(Keyence.KV5000))
            {
                plcEtherPreference.Visible = true;
                plcEtherPreference.Plc = plc;
                SelectedPreference = plcEtherPreference;
            }
            else if (plcType == typeof(Keyence.KV3000))
            {
                // Several serial models share this panel; setting Plc hands it the instance to
                // edit.
                plcSerialPreference.Visible = true;
                plcSerialPreference.Plc = plc;
                SelectedPreference = plcSerialPreference;
            }
            else if (plcType == typeof(Keyence.KV10))
            {
                plcSerialPreference.Visible = true;
                plcSerialPreference.Plc = plc;
                SelectedPreference = plcSerialPreference;
            }
            else if (plcType == typeof(MELSEC.FX3U))
            {
                plcSerialPreference.Visible = true;
                plcSerialPreference.Plc = plc;
                SelectedPreference = plcSerialPreference;
            }
            else if (plcType == typeof(MELSEC.QSerial))
            {
                plcSerialPreference.Visible = true;
                plcSerialPreference.Plc = plc;
                SelectedPreference = plcSerialPreference;
            }
            else if (plcType == typeof(Keyence.KV5000Demo))
            {
                plcDemoPreference.Visible = true;
                plcDemoPreference.Plc = plc;
                SelectedPreference = plcDemoPreference;
            }
        }


        #region イベント関係
        private void plcComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 and any index without its own case, such as -1, fall to the same branch.
            switch (plcComboBox.SelectedIndex)
            {
                case 0:
                default:
                    {
                        //Keyence KV-5000
                        SelectedPlc = new Keyence.KV5000();
                        break;
                    }
                case 1:
                    {
                        //Keyence KV-3000
                        SelectedPlc = new Keyence.KV3000();
                        break;
                    }
                case 2:
                    {
                        //Keyence KV-10
                        SelectedPlc = new Keyence.KV10();
                        break;
                    }
                case 3:
                    {
                        //FX3U(C)
                        SelectedPlc = new MELSEC.FX3U();
                        break;
                    }
                case 4:
                    {
                        //KV5000 Demo
                        SelectedPlc = new Keyence.KV5000Demo();
                        break;
                    }
            }

            SelectPreferenceViewForPlc(SelectedPlc);
        }


        //OK
        private void addButton_Click(object sender, EventArgs e)
        {
            try
            {
                // If OKAction throws, its message is shown and the dialog stays open with the
                // entered values, so the user can correct them.
                SelectedPreference.OKAction();
                DialogResult = System.Windows.Forms.DialogResult.OK;
                Close();
            }
            catch (Exception error)
            {
                MessageBox.Show(error.Message);
            }
        }
        #endregion

    }
}
