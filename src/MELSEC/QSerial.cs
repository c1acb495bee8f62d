/*
 * Reuses FX3U's command handling for the PLC named "Q(Serial)" by replacing its frame and device
 * manager with MCQ4Frame and QDeviceManager. MCQ4Frame builds each request as a header, a command
 * and subcommand, a device field, a count and optional data, then a checksum, with ENQ in front
 * and CRLF at the end. Its BodyForResponse cuts the payload out of the reply. The two read
 * overrides differ from FX3U only in looking devices up through deviceManager and in sending no
 * acknowledgement after the reply.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.IO.Ports;
using System.Reflection;
using log4net;

namespace PlcKit.MELSEC {
    [Serializable]
    public class QSerial : FX3U
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
        public QSerial() : base()
        {
			// The base constructor has already created FX objects; they are replaced here so every
			// packet uses MCQ4Frame.
			frame = new MCQ4Frame();
            deviceManager = new QDeviceManager();
        }
        
        public QSerial(SerializationInfo info, StreamingContext context) : base(info, context)
		{
            frame = new MCQ4Frame();
            deviceManager = new QDeviceManager();
		}

        public override string PlcName
        {
            get { return "Q(Serial)"; }
        }
        
        /// <summary>
        /// Unlike the FX3U version, the device comes from deviceManager and no acknowledgement
        /// follows the reply.
        /// </summary>
        protected override bool BoolValueForDevice(string deviceName)
        {
            string sendPacket = frame.BitsReadPacket(deviceManager.DeviceForName(deviceName), 1);
            SendPacket (sendPacket);
            string body = frame.BodyForResponse(ReceivePacket());

            return body == "0" ? false : true;
        }

        /// <summary>
        /// Same as FX3U's version without the acknowledgement; the body is parsed as 4-digit hex
        /// words.
        /// </summary>
        protected override int[] IntValuesForDevice(string deviceName, int count)
        {
            string sendPacket = frame.WordsReadPacket(deviceManager.DeviceForName(deviceName), count);
            SendPacket(sendPacket);
            string body = frame.BodyForResponse(ReceivePacket());
            
            int countValues = body.Length / 4;
            int i;
			int[] retArray = new int[countValues];
			for(i = 0; i < countValues; ++i) {
				retArray[i] = Convert.ToInt32(body.Substring(i * 4, 4), 16);
			}
            
            return retArray;
        }
    }
    
    public class MCQ4Frame : FXFrame
    {
		/// <summary>
		/// Strips 11 leading and 5 trailing characters of the reply. A NAK (the PLC's error reply)
		/// throws PlcResponseException, any other reply not starting with STX gives null. An empty
		/// packet throws.
		/// </summary>
		public override string BodyForResponse(string packet)
        {
            if (packet[0] == STX) {
				return packet.Substring(11, packet.Length - 11 - 5);
			} else if (packet[0] == NAK) {
				throw new PlcResponseException(null, packet);
			} else {
				return null;
			}
		}
		
		/// <summary>
		/// Builds the 8-character device field: the suffix cut or padded with '*' to two
		/// characters, then the number as six digits, hex or decimal depending on IsHexNumber. For
		/// example suffix "D" and number 100 give "D*000100". A hex number 255 gives "0000FF", and
		/// a number longer than six digits keeps its last six.
		/// </summary>
		private string DeviceNameStr(FXDevice device){
			// パケット用デバイスコードを取得
			string devCode = device.Suffix + "*";
			devCode = devCode.Substring(0, 2);
			
			string devNumber;
			if(device.IsHexNumber) {
				devNumber = "000000" + device.Number.ToString("X");
			} else {
				devNumber = "000000" + device.Number.ToString();
			}
			devNumber = devNumber.Substring(devNumber.Length - 6, 6);
			
			return devCode + devNumber;
		}
		
        /// <summary>
        /// The station number is written as two uppercase hex digits, for example 1 as "01",
        /// between fixed fields.
        /// </summary>
        public override string HeaderFrame()
        {
            StringBuilder sb = new StringBuilder();
            
            sb.Append("F9");
            sb.Append(StationNo.ToString("X2"));
            sb.Append("00");
            sb.Append("FF");
            sb.Append("00");
            
            return sb.ToString();
        }

        public override string BitsReadPacket(FXDevice device, int count)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame ());
			sb.Append("0401");
			sb.Append("0001");
			// デバイスコード
			sb.Append(DeviceNameStr(device));
            // The count is padded to 4 hex digits. For example 5 becomes "0005" and 16 "0010".
            // Counts of 0x10000 or more keep only the last 4 digits.
            string strCount = "000" + count.ToString("X");
            strCount = strCount.Substring(strCount.Length - 4, 4);
            sb.Append(strCount);
            // The checksum covers everything appended so far. ENQ is inserted in front only
            // afterwards, so it lies outside the checksum.
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[]{ENQ}));
            sb.Append("\r\n");
            
            return sb.ToString();
        }

        public override string WordsReadPacket(FXDevice device, int count)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame ());
			sb.Append("0401");
			// Differs from BitsReadPacket only in this subcommand field.
			sb.Append("0000");
			// デバイスコード
			sb.Append(DeviceNameStr(device));
            string strCount = "000" + count.ToString("X");
            strCount = strCount.Substring(strCount.Length - 4, 4);
            sb.Append(strCount);
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[]{ENQ}));
            sb.Append("\r\n");
            
            return sb.ToString();
        }
        
        public override string BitsWritePacket(FXDevice device, bool[] bits)
        {
            int count = bits.Length;

            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame ());
            // Write command. Each bit follows the count as one character, so the bits true, false,
            // true add "0003" and then "101".
            sb.Append("1401");
            sb.Append("0001");
            // デバイスコード
			sb.Append(DeviceNameStr(device));
            string strCount = "000" + count.ToString("X");
            strCount = strCount.Substring(strCount.Length - 4, 4);
            sb.Append(strCount);
            foreach(bool bit in bits) {
                sb.Append(bit ? "1" : "0");
            }
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[]{ENQ}));
            sb.Append("\r\n");
            
            return sb.ToString();
        }

        public override string WordsWritePacket(FXDevice device, int[] words)
        {
            int count = words.Length;

            StringBuilder sb = new StringBuilder();
            sb.Append(HeaderFrame ());
			sb.Append("1401");
			sb.Append("0000");
			// デバイスコード
			sb.Append(DeviceNameStr(device));
            string strCount = "000" + count.ToString("X");
            strCount = strCount.Substring(strCount.Length - 4, 4);
            sb.Append(strCount);
            foreach(int word in words) {
            	// Each word is masked to 16 bits and written as four hex digits: -1 gives "FFFF",
            	// 70000 gives "1170".
            	sb.Append((word & 0xFFFF).ToString("X4"));
            }
            sb.Append(CheckSum(sb.ToString()));
            sb.Insert(0, new string(new char[]{ENQ}));
            sb.Append("\r\n");
            
            return sb.ToString();
        }
    }
}
