/*
 * Drives a PLC over a serial port, with frames built by FXFrame and device names resolved by
 * FXDeviceManager, and answers the text commands routed to the Cmd methods. Each Cmd method breaks
 * its work into low-level exchanges: SendPacket logs and writes a frame, ReceivePacket collects
 * the reply, and the frame object extracts the body. Monitoring runs in two steps. CmdMBS or
 * CmdMWS stores the devices and their groups, and later CmdMBR or CmdMWR reads each group once and
 * reports the stored devices. Subclasses swap the frame and device manager objects to speak
 * another protocol.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using log4net;

namespace PlcKit.MELSEC
{
    [Serializable]
    public class FX3U : PlcSerial
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		/// <summary>
		/// Both fields are protected so subclasses can replace them after this constructor runs;
		/// packets are built and device names are looked up through them.
		/// </summary>
		protected FXFrame frame;
		protected FXDeviceManager deviceManager;
		
        public FX3U()
        {
			frame = new FXFrame();
			deviceManager = new FXDeviceManager();
        }
        
        public FX3U(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			
            // This constructor reads neither object from info; both are created here as in the
            // parameterless constructor.
            frame = new FXFrame();
            deviceManager = new FXDeviceManager();
		}
        
        public override string PlcName
        {
            get { return "FX3U"; }
        }
        
		private string StartDevice {
			get;
			set;
		}
		private int DeviceCount {
			get;
			set;
		}
		/// <summary>
		/// Devices keep the order in which names were added, which is the order of values in the
		/// CmdMBR reply. Groups hold the ranges actually requested from the PLC, one request each.
		/// </summary>
		IList<FXDevice> monitoringBitDevices = new List<FXDevice>();
		IList<FXDeviceGroup> monitoringBitDeviceGroup = new List<FXDeviceGroup>();
		private void ClearMonitoringBitDevices()
		{
			monitoringBitDevices.Clear();
			monitoringBitDeviceGroup.Clear();
		}
		private void AddDeviceToMonitoringBitDevices(string deviceName)
		{
			FXDevice device = deviceManager.DeviceForName(deviceName);
			FXDeviceGroup group = deviceManager.DeviceGroupForName(deviceName);
			// Contains keeps each device and each group once, as judged by the types' equality, so
			// several names in one group need only one read of that group.
			if(!monitoringBitDevices.Contains(device)) {
				monitoringBitDevices.Add(device);
			}
			if(!monitoringBitDeviceGroup.Contains(group)) {
				monitoringBitDeviceGroup.Add(group);
			}
		}
		private void SetMonitoringBitDevices(string[] deviceNames)
		{
			// Clearing first makes each call replace the previous selection instead of adding to
			// it.
			ClearMonitoringBitDevices();
			foreach(string name in deviceNames) {
				AddDeviceToMonitoringBitDevices(name);
			}
		}

        /// <summary>
        /// Word counterpart of the bit lists above, filled by CmdMWS and read by CmdMWR.
        /// </summary>
        IList<FXDevice> monitoringWordDevices = new List<FXDevice>();
        IList<FXDeviceGroup> monitoringWordDeviceGroup = new List<FXDeviceGroup>();
        private void ClearMonitoringWordDevices()
        {
            monitoringWordDevices.Clear();
            monitoringWordDeviceGroup.Clear();
        }
        private void AddDeviceToMonitoringWordDevices(string deviceName)
        {
            FXDevice device = deviceManager.DeviceForName(deviceName);
            FXDeviceGroup group = deviceManager.DeviceGroupForName(deviceName);
            if (!monitoringWordDevices.Contains(device))
            {
                monitoringWordDevices.Add(device);
            }
            if (!monitoringWordDeviceGroup.Contains(group))
            {
                monitoringWordDeviceGroup.Add(group);
            }
        }
        private void SetMonitoringWordDevices(string[] deviceNames)
        {
            ClearMonitoringWordDevices();
            foreach (string name in deviceNames)
            {
                AddDeviceToMonitoringWordDevices(name);
            }
        }

        public override int[] BaudrateArray
        {
            get
            {
                return new int[]{
                    9600
                    ,19200
                };
            }
        }
        
        protected override void InitializePort(SerialPort port)
        {
            // The base method runs first so that the fixed values below override whatever it set.
            base.InitializePort(port);

            port.BaudRate = 19200;
            port.Parity = Parity.Odd;
            port.DataBits = 7;
            port.StopBits = StopBits.One;
            port.PortName = "COM1";
        }
        
        protected override void ConnectToPlc()
        {
            base.ConnectToPlc();

            // Boolean型変数を適当に引いて、動作OKかどうか調べる
            BoolValueForDevice("M0");
        }
        
        private string DumpPacketString(string packet){
        	// Each character becomes two uppercase hex digits and a space, for example "A\r" gives
        	// "41 0D ".
        	StringBuilder sb = new StringBuilder();
        	foreach(char c in packet){
        		sb.Append(((int)c).ToString("X2"));
        		sb.Append(" ");
        	}
        	return sb.ToString();
        }
        
		protected void SendPacket(string packet)
		{
			StringBuilder sb = new StringBuilder("PLC>>");
			sb.Append(DumpPacketString(packet));
			// The packet is logged before it is written, so a failed write still leaves the
			// attempt in the log.
			logger.Info(sb.ToString());
			
			serialPort.Write(packet);
		}
		
		/// <summary>
		/// Collects text until it holds CRLF or 2000 ms pass. On timeout the partial text is
		/// returned, possibly empty, and no exception is raised. The loop polls without sleeping.
		/// </summary>
		protected string ReceivePacket()
		{
			string ret = "";
			
			DateTime dt1 = DateTime.Now;
			while(true) {
				string bufStr = serialPort.ReadExisting();
				ret += bufStr;
				if(ret.Contains("\r\n")) {
					break;
				}
				
				DateTime dt2 = DateTime.Now;
				TimeSpan span = dt2.Subtract(dt1);
				if(span.TotalMilliseconds >= 2000) {
					break;
				}
			}
			StringBuilder sb = new StringBuilder("PLC<< ");
			sb.Append(DumpPacketString(ret));
			logger.Info(sb.ToString());
			
			return ret;
		}
		
		/// <summary>
		/// Reads one bit starting at the named device and acknowledges the reply with AckPacket
		/// before returning. Any body other than "0", null included, counts as true. The device
		/// here is built with new FXDevice rather than looked up through deviceManager.
		/// </summary>
		protected virtual bool BoolValueForDevice(string deviceName)
		{
			string sendPacket = frame.BitsReadPacket(new FXDevice(deviceName), 1);
			SendPacket (sendPacket);
			string body = frame.BodyForResponse(ReceivePacket());
			SendPacket (frame.AckPacket());

			return body == "0" ? false : true;
		}

		/// <summary>
		/// Requests group.Count bits starting at the group's name and gives each reply character to
		/// the next device in group.Devices, "0" as false and anything else as true. Unlike
		/// BoolValueForDevice, this method sends no acknowledgement afterwards.
		/// </summary>
		private void GetBitValuesForGroup(FXDeviceGroup group)
		{
			string sendPacket = frame.BitsReadPacket(new FXDevice(group.Name), group.Count);
			SendPacket(sendPacket);
			string body = frame.BodyForResponse(ReceivePacket());
			
			int i = 0;
			foreach(char c in body) {
				group.Devices[i++].BoolValue = (c == '0' ? false : true);
			}
		}
		
        private void GetWordValuesForGroup(FXDeviceGroup group)
        {
            // Reuses IntValuesForDevice for the whole group, so the acknowledgement is sent there;
            // the values go to group.Devices in order.
            int[] values = IntValuesForDevice(group.Name, group.Count);

            int i = 0;
            foreach (int item in values)
            {
                group.Devices[i++].IntValue = item;
            }
        }

        private void SetBoolValueForDevice(string deviceName, bool value)
        {
            string sendpacket = frame.BitsWritePacket(deviceManager.DeviceForName(deviceName), new bool[] { value });
            SendPacket(sendpacket);
            string response = ReceivePacket();
            // An empty reply after the receive timeout also fails this test and throws, with both
            // the sent packet and the reply in the exception.
            if (!response.StartsWith(FXFrame.ACK.ToString()))
            {
                throw new PlcResponseException(sendpacket, response);
            }
        }

        protected virtual int[] IntValuesForDevice(string deviceName, int count)
        {
            string sendPacket = frame.WordsReadPacket(new FXDevice(deviceName), count);
            SendPacket(sendPacket);
            string body = frame.BodyForResponse(ReceivePacket());
            SendPacket(frame.AckPacket());
            
            // The body is read as fixed 4-digit hex words, and a trailing partial group is
            // dropped: "000A0100" gives [10, 256]. Each value lies in 0..65535.
            int countValues = body.Length / 4;
            int i;
			int[] retArray = new int[countValues];
			for(i = 0; i < countValues; ++i) {
				retArray[i] = Convert.ToInt32(body.Substring(i * 4, 4), 16);
			}
            
            return retArray;
        }

        private int IntValueForDevice(string deviceName)
        {
            int[] values = IntValuesForDevice(deviceName, 1);
            return values[0];
        }

        private void SetIntValuesForDevice(string deviceName, int[] values)
        {
            string sendpacket = frame.WordsWritePacket(deviceManager.DeviceForName(deviceName), values);
            SendPacket(sendpacket);
            string response = ReceivePacket();
            if (!response.StartsWith(FXFrame.ACK.ToString()))
            {
                throw new PlcResponseException(sendpacket, response);
            }
        }

        private void SetIntValueForDevice(string deviceName, int value)
        {
            SetIntValuesForDevice(deviceName, new int[] { value });
        }

        /// <summary>
        /// The reply body is discarded, so any outcome other than an exception from BodyForResponse
        /// counts as done. RemoteStop works the same way.
        /// </summary>
        private void RemoteRun()
        {
            string sendPacket = frame.RemoteRunPacket();
            SendPacket(sendPacket);
            frame.BodyForResponse(ReceivePacket());
        }

        private void RemoteStop()
        {
            string sendPacket = frame.RemoteStopPacket();
            SendPacket(sendPacket);
            frame.BodyForResponse(ReceivePacket());
        }
        
		protected override string CmdMBS(string[] elements)
		{
			// elements[0] is the command word, so the device names are the rest; a command with no
			// names clears the monitoring list.
			int count = elements.Length - 1;
			string[] deviceNames = new string[count];
			Array.Copy(elements, 1, deviceNames, 0, count);
			
			SetMonitoringBitDevices(deviceNames);
			
			return "OK";
		}
		
		/// <summary>
		/// Every monitored group is read first. The result lists every monitored device in the
		/// order it was added, as "1" and "0" joined by spaces.
		/// </summary>
		protected override string CmdMBR(string[] elements)
		{
			foreach(FXDeviceGroup group in monitoringBitDeviceGroup) {
				GetBitValuesForGroup(group);
			}
			// With no monitored groups, the method returns null instead of an empty string.
			if(monitoringBitDeviceGroup.Count > 0) {
				string[] values = new string[monitoringBitDevices.Count];
				int i=0;
				foreach(FXDevice device in monitoringBitDevices) {
					values[i++] = device.BoolValue ? "1" : "0";
				}
				return String.Join(" ", values);
			}
			return null;
		}

        protected override string CmdMWS(string[] elements)
        {
            int count = elements.Length - 1;
            string[] deviceNames = new string[count];
            Array.Copy(elements, 1, deviceNames, 0, count);

            SetMonitoringWordDevices(deviceNames);

            return "OK";
        }

        /// <summary>
        /// Same shape as CmdMBR: every monitored group is read, and every monitored word value is
        /// returned in decimal.
        /// </summary>
        protected override string CmdMWR(string[] elements)
        {
            foreach (FXDeviceGroup group in monitoringWordDeviceGroup)
            {
                GetWordValuesForGroup(group);
            }
            // Returns null when nothing is monitored, matching CmdMBR.
            if (monitoringWordDeviceGroup.Count > 0)
            {
                string[] values = new string[monitoringWordDevices.Count];
                int i = 0;
                foreach (FXDevice device in monitoringWordDevices)
                {
                    values[i++] = device.IntValue.ToString();
                }
                return String.Join(" ", values);
            }
            return null;
        }

        protected override string CmdRDS(string[] elements)
        {
            // elements[1] is a device name with an optional ".H" suffix that switches output to
            // 4-digit hex; elements[2] is the word count. For example "D100.H" with count 2 and
            // words 10 and 256 gives "000A 0100", while "D100" gives "10 256".
            string[] strs = elements[1].Split(new char[]{'.'});
            string fmt = "";
            if (strs.Length == 2) {
                if (strs[1] == "H") {
                    fmt = "X4";
                }
            }
            
            string deviceName = strs[0];
            int count = int.Parse(elements[2]);
            
            int[] values = IntValuesForDevice(deviceName, count);
            String[] str = new string[values.Length];
            int i = 0;
            foreach(int item in values) {
            	str[i++] = item.ToString(fmt);
            }
            
            return String.Join(" ", str);
        }

        protected override string CmdWRS(string[] elements)
        {
            // The same ".H" rule as CmdRDS, here choosing the base for parsing: with "D10.H",
            // count 2 and values "1A" and "FF", the words 26 and 255 are written. Values start at
            // elements[3], so elements must hold count of them.
            string[] strs = elements[1].Split(new char[]{'.'});
            int numberStyle = 10;
            if (strs.Length == 2) {
                if (strs[1] == "H") {
                    numberStyle = 16;
                }
            }
            
            string deviceName = strs[0];
            int count = int.Parse(elements[2]);
            
            int[] values = new int[count];

			for (int i = 0; i < count; ++i) {
				values[i] = Convert.ToInt32(elements[i + 3], numberStyle);
			}
            
            SetIntValuesForDevice(deviceName, values);
            
            return "OK";
        }
        
        protected override string CmdST(string[] elements)
        {
        	// Sets the named bit device; CmdRS below resets it the same way.
        	SetBoolValueForDevice(elements[1], true);
        	return "OK";
        }

        protected override string CmdRS(string[] elements)
        {
        	SetBoolValueForDevice(elements[1], false);
        	return "OK";
        }

        protected override string CmdQueryM(string[] elements)
        {  // 何を問い合わせても、ステータスを返す。
          	// Any body other than "0" from M8000 gives "1".
          	return (BoolValueForDevice("M8000") ? "1" : "0");
        }

        protected override string CmdM(string[] elements)
        {
			// Only an exact "M0" command word stops the PLC; any other word reaches RemoteRun.
			if(elements[0] == "M0") {
				RemoteStop();
			} else {
				RemoteRun();
			}
			return "OK";
        }
        
        protected override string CmdWR(string[] elements)
        {
            // The value is parsed as decimal. A single word is written through
            // SetIntValuesForDevice, so a rejected reply throws.
            SetIntValueForDevice(elements[1], Convert.ToInt32(elements[2]));
            return "OK";
        }
    }
}
