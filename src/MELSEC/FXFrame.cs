/*
 * Builds ASCII request strings for a serial PLC link and reads the body out of replies. Each
 * request is the station header, a two-letter command and a wait-time digit, then a device name
 * and a hex count or data where needed. CheckSum is taken over that text, and only then is ENQ put
 * in front and CR LF after, so the checksum never covers those control characters. Subclasses can
 * override HeaderFrame, the four device packets and BodyForResponse to change the layout.
 */
using System;
using System.Text;

namespace PlcKit.MELSEC {
    public class FXFrame {
        public static char STX = (char)0x02;
        public static char ETX = (char)0x03;
        public static char EOT = (char)0x04;
        public static char ENQ = (char)0x05;
        public static char ACK = (char)0x06;
        public static char LF = (char)0x0A;
        public static char CL = (char)0x0C;
        public static char CR = (char)0x0D;
        public static char NAK = (char)0x15;
        private Int32 stationNo = 0;
        private Double waitTime = 0.0;
        public FXFrame(int stationNo) {
            StationNo = stationNo;
        }

        public FXFrame() : this(0) { }

        public Int32 StationNo {
            get { return stationNo; }
            set { stationNo = value; }
        }

        public Double WaitTime {
            get { return waitTime; }
            set { waitTime = value; }
        }

        public string NullPacket() {
            return ResetPacket();
        }

        public string ResetPacket() {
            char[] packetChars = { ENQ, CR, LF };
            return new string(packetChars);
        }

        public virtual string HeaderFrame() {
            StringBuilder sb = new StringBuilder();
            // Station number as at least two uppercase hex digits, so station 10 gives "0AFF" with
            // the fixed "FF" after it.
            sb.Append(StationNo.ToString("X2"));
            sb.Append("FF");
            return sb.ToString();
        }

        public string WaitTimeFrame() {
            // Seconds times 100, truncated and capped at 15 to fit one hex digit: 0.05 gives "5",
            // and 0.2 gives 20, which is capped to "F".
            Int32 time = (Int32)(WaitTime * 100);
            if (time > 15) time = 15;
            return time.ToString("X1");
        }

        public string AckPacket() {
            StringBuilder sb = new StringBuilder();
            sb.Append(new string(new char[] { ACK }));
            sb.Append(HeaderFrame());
            sb.Append("\r\n");
            return sb.ToString();
        }

        public string NakPacket() {
            StringBuilder sb = new StringBuilder();
            sb.Append(new string(new char[] { NAK }));
            sb.Append(HeaderFrame());
            sb.Append("\r\n");
            return sb.ToString();
        }

        public virtual string BitsReadPacket(FXDevice device, Int32 count) {
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame());
            sb.Append("BR");
            sb.Append(WaitTimeFrame());
            sb.Append(device.Name);
            // Count as at least two hex digits: 5 gives "05".
            sb.Append(count.ToString("X2"));
            // The checksum is computed before ENQ is inserted at index 0 and before CR LF is
            // appended, so it covers only the text from the header through the count.
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[] { ENQ }));
            sb.Append("\r\n");
            return sb.ToString();
        }

        public virtual string WordsReadPacket(FXDevice device, Int32 count) {
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame());
            sb.Append("WR");
            sb.Append(WaitTimeFrame());
            sb.Append(device.Name);
            sb.Append(count.ToString("X2"));
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[] { ENQ }));
            sb.Append("\r\n");
            return sb.ToString();
        }

        public virtual string BitsWritePacket(FXDevice device, bool[] bits) {
            int count = bits.Length;
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame());
            sb.Append("BW");
            sb.Append(WaitTimeFrame());
            sb.Append(device.Name);
            sb.Append(count.ToString("X2"));
            foreach (bool bit in bits) {
                // One character per bit, in array order; true becomes "1".
                sb.Append(bit ? "1" : "0");
            }
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[] { ENQ }));
            sb.Append("\r\n");
            return sb.ToString();
        }

        public virtual string WordsWritePacket(FXDevice device, Int32[] words) {
            int count = words.Length;
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame());
            sb.Append("WW");
            sb.Append(WaitTimeFrame());
            sb.Append(device.Name);
            sb.Append(count.ToString("X2"));
            foreach (Int32 word in words) {
                // Only the low 16 bits are sent, as four hex digits: -1 gives "FFFF" and 300 gives
                // "012C".
                sb.Append((word & 0xFFFF).ToString("X4"));
            }
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[] { ENQ }));
            sb.Append("\r\n");
            return sb.ToString();
        }

        public string RemoteRunPacket() {
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame());
            sb.Append("RR");
            sb.Append(WaitTimeFrame());
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[] { ENQ }));
            sb.Append("\r\n");
            return sb.ToString();
        }

        public string RemoteStopPacket() {
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame());
            sb.Append("RS");
            sb.Append(WaitTimeFrame());
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[] { ENQ }));
            sb.Append("\r\n");
            return sb.ToString();
        }

        public virtual string BodyForResponse(string packet) {
            if (packet[0] == STX) {
                // Drops five characters from each end of an STX reply, so a 12-character reply
                // yields its middle 2 characters; the reply must be at least 10 characters long.
                return packet.Substring(5, packet.Length - 5 - 5);
            }
            if (packet[0] == NAK) {
                // A NAK reply becomes an exception carrying the reply text with no send string;
                // any other first character returns null.
                throw new PlcResponseException(null, packet);
            }
            return null;
        }

        public string CheckSum(string body) {
            // Sums the character codes and keeps the low byte as two hex digits: "AB" is
            // 65+66=131, which is 0x83, giving "83".
            int sum = 0;
            foreach (char c in body) {
                sum += c;
            }
            sum &= 0xFF;
            return sum.ToString("X2");
        }

        public string TestPacket() {
            // A fixed bit read of five points starting at device X0040.
            return BitsReadPacket(new FXDevice("X0040"), 5);
        }
    }
}
