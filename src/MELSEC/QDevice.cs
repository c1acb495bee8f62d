/*
 * Parses device names for a second addressing scheme on top of FXDevice. X, Y, B, W, SB and SW
 * numbers are read as hex, and other names go to the base parser; the constructor then chooses the
 * number format used to write the name.
 */
using System;

namespace PlcKit.MELSEC {
    public class QDevice : FXDevice {
        public QDevice(string name)
            : base(name) {
           // T and C become TS and CS, which get three decimal digits; hex devices get four hex
           // digits, and all others get four decimal digits.
           if (suffix == "T" || suffix == "C") {
                suffix = suffix + "S";
                Format = "D3";
            }
            if(Suffix == "TS" || suffix == "CS") {
                Format = "D3";
            } else {
                Format = IsHexNumber ? "X4" : "D4";
            }
        }

        protected override void InitializeFromName(string name) {
            string prefix = name.Substring(0,1);
            string twoPrefix = name.Substring(0,2);
            if (prefix == "X" || prefix == "Y" || prefix == "B"
                || prefix == "W") {
                suffix = name.Substring(0, 1);
                // For example, "X1F" gives suffix X and number 31.
                number = Convert.ToInt32(name.Substring(1), 16);
            } else if(twoPrefix == "SB" || twoPrefix == "SW") {
                suffix = name.Substring(0, 2);
                number = Convert.ToInt32(name.Substring(2), 16);
            } else {
                base.InitializeFromName(name);
            }
        }

        public override bool IsHexNumber {
            get {
                return (suffix == "X" ||
                        suffix == "Y" ||
                        suffix == "B" ||
                        suffix == "W") ||
                        suffix == "SB" ||
                        suffix == "SW";
            }
        }
    }
}
