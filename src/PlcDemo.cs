/*
 * Simulates a PLC in memory. Connect and disconnect do nothing, and commands split into elements
 * read and write two dictionaries keyed by device name. MBS and MWS store the device lists that
 * MBR and MWR later report, so a set command must come before its read. Unknown bits read false
 * and unknown words read 0.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace PlcKit {
    [Serializable]
    public abstract class PlcDemo : Plc {
        protected string[] monitoringBitDevices = null;
        protected string[] monitoringWordDevices = null;
        IDictionary<string, bool> boolDict = new Dictionary<string, bool>();
        Random rnd = new Random();

        public PlcDemo() : base() { }

        protected override void ConnectToPlc() {
        }

        protected override void DisconnectPlc() {
        }

        protected bool BoolValueForKey(string key) {
            return boolDict.ContainsKey(key) ? boolDict[key] : false;
        }

        protected void TakeBoolValueForKey(bool value, string key) {
            boolDict[key] = value;
        }

        IDictionary<string, int> intDict = new Dictionary<string, int>();

        protected int IntValueForKey(string key) {
            // The pattern is not anchored, so any key containing DM, optional zeros and 19989,
            // such as "DM019989", reads 1 whatever is stored.
            Regex re = new Regex("DM0*19989");
            if (re.IsMatch(key)) {
                return 1;
            }
            return intDict.ContainsKey(key) ? intDict[key] : 0;
        }

        protected void TakeIntValueForKey(int value, string key) {
            intDict[key] = value;
        }

        protected override string CmdMBS(string[] elements) {
            // Element 0 is the command itself, so only the rest is kept: "MBS X0 X1" stores X0 and
            // X1.
            Int32 length = elements.Length - 1;
            monitoringBitDevices = new string[length];
            Array.Copy(elements, 1, monitoringBitDevices, 0, length);
            return "OK";
        }

        protected override string CmdMWS(string[] elements) {
            int length = elements.Length - 1;
            monitoringWordDevices = new string[length];
            Array.Copy(elements, 1, monitoringWordDevices, 0, length);
            return "OK";
        }

        protected virtual bool IsInputDevice(string deviceName) {
            return false;
        }

        protected override string CmdMBR(string[] elements) {
            string[] responses = new string[monitoringBitDevices.Length];
            int j = 0;
            foreach (string k in monitoringBitDevices) {
                bool value;
                if (IsInputDevice(k)) {
                    // Input devices get a fresh random 0 or 1 on each poll, and other devices get
                    // their stored value. The reply is space-separated, for example "1 0 0".
                    value = rnd.Next(2) == 1 ? true : false;
                }
                else {
                    value = BoolValueForKey(k);
                }
                responses[j++] = value ? "1" : "0";
            }
            return String.Join(" ", responses);
        }

        protected override string CmdMWR(string[] elements) {
            string[] responses = new string[monitoringWordDevices.Length];
            int j = 0;
            foreach (string k in monitoringWordDevices) {
                int value = IntValueForKey(k);
                responses[j++] = value.ToString();
            }
            return String.Join(" ", responses);
        }

        protected override string CmdQueryM(string[] elements) {
            return RunMode ? "1" : "0";
        }

        protected override string CmdM(string[] elements) {
            // Any first element other than M1 sets stop mode.
            RunMode = elements[0] == "M1";
            return "OK";
        }

        protected override string CmdST(string[] elements) {
            // elements[1] names the device; ST sets it true and RS sets it false.
            TakeBoolValueForKey(true, elements[1]);
            return "OK";
        }

        protected override string CmdRS(string[] elements) {
            TakeBoolValueForKey(false, elements[1]);
            return "OK";
        }

        protected override string CmdWR(string[] elements) {
            // Parses elements[2] into the word named by elements[1]; text that is not a number
            // throws FormatException.
            TakeIntValueForKey(Int32.Parse(elements[2]), elements[1]);
            return "OK";
        }

        bool RunMode = true;

        /// <summary>
        /// Nothing here is read from info, so a deserialized demo starts with empty dictionaries
        /// and null monitor lists.
        /// </summary>
        public PlcDemo(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
