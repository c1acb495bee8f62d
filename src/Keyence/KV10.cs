/*
 * Drives a PLC over a serial line, turning commands handed in as split elements (the Cmd*
 * overrides) into the PLC's text protocol. Every exchange goes through GetResponseOf, which writes
 * a command ending in \r and reads the reply with ReadLine. The GetResponseWithExpected helpers
 * turn any reply other than the expected one into a PlcResponseException. Device reads and writes
 * are built as RD, WR/WS and ST/RS commands. Monitor lists set by CmdMBS and CmdMWS are kept in
 * fields and read back one device at a time by CmdMBR and CmdMWR, so the set call has to come
 * first.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Runtime.Serialization;
using log4net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PlcKit.Keyence
{
	/// <summary>
	/// Serializable so the PLC and its settings can be stored; the SerializationInfo constructor
	/// below is the one that restores it.
	/// </summary>
	[Serializable()]
	public class KV10 : PlcSerial
	{
		/// <summary>
		/// Device names stored by CmdMBS and read back by CmdMBR; null until CmdMBS has run.
		/// </summary>
		protected string[] monitoringBitDevices = null;
		/// <summary>
		/// Word device names, set by CmdMWS and read by CmdMWR.
		/// </summary>
		protected string[] monitoringWordDevices = null;
		
		public KV10():base()
		{
		}
		
        public KV10(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

		/// <summary>
		/// Applies the base defaults first, then overrides them with 9600 bps, 8 data bits, even
		/// parity and one stop bit on COM1.
		/// </summary>
		protected override void InitializePort(SerialPort port)
		{
			base.InitializePort(port);
			
			port.BaudRate = 9600;
			port.DataBits = 8;
			port.Parity = Parity.Even;
			port.StopBits = StopBits.One;
			port.PortName = "COM1";
		}

		public override string PlcName
		{
			get
			{
				return "KV-10";
			}
		}
		
		/// <summary>
		/// WRESETなどのオプション無しでは115200bpsに対応していないが、
		/// 暗黙で9600adにするなどすれば対応できるかもしれない。
		/// 対応PLC：2万円以上？
		/// </summary>
		public override int[] BaudrateArray
		{
			// Only 9600 is offered, matching InitializePort, as this class never sends a
			// speed-change command.
			get
			{
				int[] baudrates = {9600};
				return baudrates;
			}
		}
		
		
		/// <summary>
		/// After the base connects, a break pulse followed by CR must be answered with CC; any
		/// other reply throws PlcResponseException and the connection fails.
		/// </summary>
		protected override void ConnectToPlc()
		{
			base.ConnectToPlc();
			
			try
			{
				// BREAK
				serialPort.BreakState = true;
				Wait(0.1);
				serialPort.BreakState = false;
				Wait(0.1);

                GetResponseWithExpected("CR\r", "CC\r");
			}
			finally
			{
				// Clears the break even when the handshake throws, so the line is not left held in
				// break.
				serialPort.BreakState = false;
			}
		}
		
		
		/// <summary>
		/// True when the reply starts with E0; GetIntValueForDevice and CmdST treat that as a
		/// normal answer for T and C devices.
		/// </summary>
		private bool IsE0(string response)
		{
			Regex e0 = new Regex(@"\AE0");
			return e0.IsMatch(response);
		}
		
		/// <summary>
        /// Expects equals with response from PLC.
        /// </summary>
        /// <param name="command">Command for PLC</param>
        /// <param name="expected">Expected</param>
        private void GetResponseWithExpected(string command, string expected)
		{
		   	var realResponse = GetResponseOf(command);

		   	// The comparison is exact and includes the trailing \r that ReadLine keeps, so an
		   	// empty reply after a timeout also fails.
		   	if (realResponse != expected)
		   	{
		   		throw new PlcResponseException(command, realResponse);
		   	}
		}
		
		/// <summary>
		/// Serialで接続すると末尾の\rが\nになる
		/// </summary>
		/// <returns></returns>
        protected virtual string ReadLine()
		{
            // Collects chunks from ReadExisting until one holds \n, then drops every \n; a reply
            // of OK\r\n thus yields OK\r, the form callers compare against.
            string line = "";
            var begin = DateTime.Now;
            
            while (true)
            {
                var temp = serialPort.ReadExisting();

                line += temp;
                
                if (temp.Contains("\n") == true)
                {
                    line = line.Replace("\n", "");
                    break;
                }
                
                // Gives up 1000 ms after starting and returns whatever arrived, possibly an empty
                // string, without throwing.
                var duration = DateTime.Now.Subtract(begin);
                
                if (duration.TotalMilliseconds >= 1000)
                {
                    break;
                }
            }
            
            return line;
        }

        /// <summary>
        /// Return response from PLC.
        /// ex.)
        /// RD -> 0\r
        /// WR -> OK\r
        /// ?M -> 127\r
        /// </summary>
        /// <param name="command">Command for PLC</param>
        /// <returns>Response from PLC.</returns>
        protected virtual string GetResponseOf(string command)
		{
			logger.Info("PLC>> " + command.Replace("\r", ""));
			
			serialPort.Write(command);
            // The returned text keeps its \r and may be partial or empty when the PLC stays silent
            // for a second.
            string response = ReadLine();

			logger.Info("PLC<< " + response.Replace("\r", ""));
            
            return response;
		}
		
        /// <summary>
        /// Write commands are confirmed only by an exact OK\r reply.
        /// </summary>
        private void GetResponseWithExpectedOk(string command)
		{
            GetResponseWithExpected(command, "OK\r");
        }
        
        protected int GetIntValueForDevice(string deviceName)
        {

        	// A leading R is dropped, so R0 is read as RD 0; an empty name throws
        	// IndexOutOfRangeException here.
        	if (deviceName[0] == 'R')
        	{
        		deviceName = deviceName.Substring(1);
        	}
        	
			var command = new StringBuilder("RD ");
			command.Append(deviceName);
			command.Append("\r");

        	var commandString = command.ToString();
        	var response = this.GetResponseOf(commandString);
        	
        	// Only the leading digits count: a reply of 00123\r gives 123, while one starting with
        	// letters fails the match.
        	Regex valueRegex = new Regex(@"\A\d+");
        	
       		var match = valueRegex.Match(response);
        	if (match.Success == true)
        	{
				return int.Parse(match.Value);
        	}
			else
        	{
        		// An E0 reply counts as value 0 only for names starting with T or C; any other
        		// non-numeric reply throws PlcResponseException carrying the command and reply.
        		if (IsE0(response) == true)
        		{
	        		// special case ...
	        		
	        		// E0 - time up saying for aware timer is initialized.(Sorry, I don't know how to say.)
	        		if (deviceName[0] == 'T' || deviceName[0] == 'C')
	        		{
	        			return 0;
	        		}
	        	}
        		
        		throw new PlcResponseException(commandString, response);
        	}
        }
        
        /// <summary>
        /// Maps the read value to a bit: 0 is false, 1 is true, and anything else throws.
        /// </summary>
        private bool BoolValueForDevice(string deviceName)
        {
        	var intValue = this.GetIntValueForDevice(deviceName);
        	
        	switch (intValue)
        	{
        		case 0:
        			return false;
        		case 1:
        			return true;
        		default:
        			throw new PlcResponseException();
        	}
        }
        
        private void SetBoolValueForDevice(bool value, string deviceName)
        {

			// ST sets and RS resets the bit; for example, true on M1 sends ST M1\r.
			var command = new StringBuilder(value ? "ST " : "RS ");
			command.Append(deviceName);
			command.Append("\r");
  			
        	this.GetResponseWithExpectedOk(command.ToString());
        }
        
        private int IntValueForDevice(string deviceName)
        {
        	return this.GetIntValueForDevice(deviceName);
        }
        
        private void SetIntValueForDevice(int value, string deviceName)
        {
			var command = new StringBuilder();
			
			// Timer and counter names (T or C in either case) take WS and others take WR; value 5
			// on T3 becomes WS T3 5\r.
			var subStr = deviceName.Substring(0, 1).ToUpper();
			command.Append((subStr == "T" || subStr == "C") ? "WS " : "WR ");
			command.Append(deviceName);
			command.Append(" ");
			command.Append(value);
			command.Append("\r");
			
			this.GetResponseWithExpectedOk(command.ToString());
        }
        
       
        
        /// <summary>
        /// elements[0] is the command word; the rest, such as R0 and M1 from MBS R0 M1, replace the
        /// monitored bit list.
        /// </summary>
        protected override string CmdMBS(string[] elements)
        {
        	var len = elements.Length - 1;
       		this.monitoringBitDevices = new string[len];
        	Array.Copy(elements, 1, this.monitoringBitDevices, 0, len);
        	
       		return "OK";
        }
        
        /// <summary>
        /// Reads each monitored bit in stored order and joins the values with spaces, giving 1 0
        /// for R0 on and M1 off; CmdMBS must have run first.
        /// </summary>
        protected override string  CmdMBR(string[] elements)
    	{
       		var resultArray = new string[this.monitoringBitDevices.Length];
     		
       		int i = 0;
       		foreach (var device in this.monitoringBitDevices)
       		{
       			resultArray[i++] = this.IntValueForDevice(device).ToString();
       		}

       		return string.Join(" ", resultArray);
    	}
    	
    	/// <summary>
    	/// Works like CmdMBS, but fills the word list used by CmdMWR.
    	/// </summary>
    	protected override string CmdMWS(string[] elements)
        {
        	var len = elements.Length - 1;
       		this.monitoringWordDevices = new string[len];
        	Array.Copy(elements, 1, this.monitoringWordDevices, 0, len);
        	
       		return "OK";
        }
        
        /// <summary>
        /// Reads each monitored word as CmdMBR does, giving decimal values separated by spaces.
        /// </summary>
        protected override string  CmdMWR(string[] elements)
    	{
       		var resultArray = new string[this.monitoringWordDevices.Length];
     		
       		int i = 0;
       		foreach (var device in this.monitoringWordDevices)
       		{
       			resultArray[i++] = this.IntValueForDevice(device).ToString();
       		}

       		return string.Join(" ", resultArray);
    	}
    	
        /// <summary>
        /// elements[1] is a start device with an optional .H suffix and elements[2] a count; .H
        /// gives four-digit uppercase hex, otherwise decimal.
        /// </summary>
        protected override string CmdRDS(string[] elements)
		{
        	var tempElements = elements[1].Split(new char[]{'.'});
        	
        	string format = "";
        	
        	if (tempElements.Length == 2)
        	{
        		if (tempElements[1] == "H")
        		{
        			format = "X4";
        		}
        	}
       		
       		var device = new KVDevice(tempElements[0]);
       		int len = Int32.Parse(elements[2]);
     		
       		var resultArray = new string[len];
       		// Walks consecutive devices through KVDevice.NextDevice; RDS DM10.H 2 with values 10
       		// and 255 gives 000A 00FF.
       		for (int i = 0; i < len; i++)
       		{
       			resultArray[i] = this.IntValueForDevice(device.Name).ToString(format);
       			device = device.NextDevice;
       		}

       		return String.Join(" ", resultArray);
		}
		
		/// <summary>
		/// Writes elements[2] values taken from elements[3] on, parsed as hex when the device has
		/// .H; WRS DM0.H 2 A FF writes 10 to DM0 and 255 to the next device.
		/// </summary>
		protected override string CmdWRS(string[] elements)
		{
        	var tempElements = elements[1].Split(new char[]{'.'});
        	
        	int fromBase = 10;
        	
        	if (tempElements.Length == 2)
        	{
        		if (tempElements[1] == "H")
        		{
        			fromBase = 16;
        		}
        	}
       		
       		var device = new KVDevice(tempElements[0]);
       		int len = Int32.Parse(elements[2]);
     		
       		for (int i = 0; i < len; i++)
       		{
       			// A value that cannot be parsed in the chosen base throws before its device is
       			// written, and the earlier devices stay written.
       			var value = System.Convert.ToInt32(elements[i + 3], fromBase);
       			this.SetIntValueForDevice(value, device.Name);
       			device = device.NextDevice;
       		}
       		
       		return "OK";
		}
        
        /// <summary>
        /// Passes ?M through and returns the reply without its \r.
        /// </summary>
        protected override string CmdQueryM(string[] elements)
		{
			return this.GetResponseOf("?M\r").Replace("\r", "");
		}
		
		/// <summary>
		/// Sends the command word alone, unchanged, and returns the reply without \r.
		/// </summary>
		protected override string CmdM(string[] elements)
		{
			return this.GetResponseOf(elements[0] + "\r").Replace("\r", "");
		}

		/// <summary>
		/// (by PLC) switch device value to ON or OFF
		/// 
		/// ex.) ST R0 or ST M1
		/// </summary>
		/// <param name="elements"></param>
		/// <returns></returns>
		protected override string CmdST(string[] elements)
		{
			// Drops a leading R from the device as GetIntValueForDevice does; this also changes
			// the caller's elements array.
			if (elements[1][0] == 'R')
			{
				elements[1] = elements[1].Substring(1);
			}
			
			string theString = this.GetResponseOf(elements[0] + " " + elements[1] + "\r").Replace("\r", "");
			
			// For T and C devices an E0 reply is turned into OK; any other reply is returned
			// unchecked.
			if (elements[1][0] == 'T' || elements[1][0] == 'C')
        	{
        		if (IsE0(theString) == true)
        		{
					return "OK";
        		}
        	}
			
			return theString;
		}
		
		/// <summary>
		/// Sends all elements joined by spaces, as in WR DM0 5, and returns the reply without \r.
		/// </summary>
		protected override string CmdWR(string[] elements)
		{
			return this.GetResponseOf(string.Join(" ", elements) + "\r").Replace("\r", "");
		}
		
		/// <summary>
		/// Reuses CmdST, which sends elements[0] verbatim, so the RS word reaches the PLC and gets
		/// the same R and E0 handling.
		/// </summary>
		protected override string CmdRS(string[] elements)
		{
			return this.CmdST(elements);
		}

		/// <summary>
		/// One logger per class type, used by GetResponseOf to log each command and reply.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
