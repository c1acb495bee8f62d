/*
 * Talks to a PLC over a serial line and can relay a terminal session to it. ConnectToPlc opens the
 * link at 9600 bps, asks the PLC to switch to the configured speed and then follows it.
 * DisconnectPlc sends CQ before the base disconnect runs. Communication forwards one request from
 * terminalReader to the port, then copies the PLC's reply lines back through terminalWriter, and
 * repeats while the terminal stays connected. All PLC exchanges share GetResponseOf and ReadLine,
 * and GetResponseWithExpected throws PlcResponseException on any unexpected reply.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace PlcKit.Keyence
{
	[Serializable()]
	public class KV3000 : PlcSerial
	{
		protected string[] monitoringBitDevices = null;
		protected string[] monitoringWordDevices = null;
		
		public KV3000():base()
		{
		}
		
        public KV3000(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

		/// <summary>
		/// Defaults to 115200 bps, 8 data bits, even parity and one stop bit on COM1, applied after
		/// the base defaults.
		/// </summary>
		protected override void InitializePort(SerialPort port)
		{
			base.InitializePort(port);
			
			port.BaudRate = 115200;
			port.DataBits = 8;
			port.Parity = Parity.Even;
			port.StopBits = StopBits.One;
			port.PortName = "COM1";
		}

		public override string PlcName
		{
			get
			{
				return "KV-3000/1000/700(Serial)";
			}
		}
		

		
		
		protected override void ConnectToPlc()
		{
			base.ConnectToPlc();
			
			// This is the configured speed; the handshake itself always runs at 9600.
			var originalBaudRate = serialPort.BaudRate;
			
			try
			{
				// BREAK
				serialPort.BaudRate = 9600;
				serialPort.BreakState = true;
				Wait(0.1);
				serialPort.BreakState = false;
				Wait(0.1);

                // CR must be answered with CC before the speed can be changed.
                GetResponseWithExpected("CR\r", "CC\r");

				// Set BaudRate
				var enumNumber = 0;
				// Maps the speed to the SP code: 19200 is 1, 38400 is 2, 57600 is 3 and 115200 is
				// 4; anything else is sent as 0 and the port stays at 9600.
				switch(originalBaudRate)
				{
					case 19200:
						enumNumber = 1;
						break;
					case 38400:
						enumNumber = 2;
						break;
					case 57600:
						enumNumber = 3;
						break;
					case 115200:
						enumNumber = 4;
						break;
					default:
						enumNumber = 0;		// 9600 bps, otherwise.
						originalBaudRate = 9600;
						break;
				}

				// For example, 57600 sends SP 3\r and needs OK\r, after which the port switches to
				// 57600 for later traffic.
				GetResponseWithExpected("SP " + enumNumber + "\r", "OK\r");
				
				// Change to new BaudRate
				serialPort.BaudRate = originalBaudRate;
			}
			finally
			{
				serialPort.BreakState = false;
				// Leaves the port at the chosen speed; if the handshake throws before the switch,
				// this restores the configured speed.
				serialPort.BaudRate = originalBaudRate;
			}
		}
		
		
		/// <summary>
		/// Alternates two phases while terminalClient is connected: forward a request, then relay
		/// the reply.
		/// </summary>
		protected override void Communication()
		{
			var buffer = new StringWriter();
            
            var bufSize = 1024 * 8;
            var line = new Char[bufSize];
            
            int charsRead = 0;
            
        	while (terminalClient.Connected)
        	{
	            while (true)
	            {                
	                try
	                {
	                    // Reads up to 8 KiB; a timeout or closed stream gives 0 chars and ends the
	                    // session.
	                    charsRead = terminalReader.Read(line, 0, bufSize);
	                }
	                catch (IOException)
	                {
	                    // the receive timeout, or the terminal is gone
	                    charsRead = 0;
	                }
	                
	                if (charsRead == 0)
	                {
	                    // closed;
	                    return;
	                }
	                else
	                {
	                    // Each chunk goes to the PLC as soon as it is read, and a chunk holding \r
	                    // ends the request.
	                    serialPort.Write(line, 0, charsRead);
	                    
	                    var temp = new string(line, 0, charsRead);

	                    logger.Info(">> " + temp);

	                    if (temp.Contains("\r") == true)
	                    {
	                    	break;
	                    }
	                }
	            }

	            while (true)
	            {
	            	// ReadLine strips \n, so an empty result means the PLC sent nothing within a
	            	// second and the session ends.
	            	var temp = this.ReadLine();
	            	
	            	if (temp.Length == 0)
	            	{
	            		return;
	            	}

	                try
	                {
	                    // The \n removed by ReadLine is put back, so OK\r goes to the terminal as
	                    // OK\r\n.
	                    terminalWriter.Write(temp + "\n");

	                    logger.Info("<< " + temp);

	                    // A line with \r completes the reply; the writer is flushed and the next
	                    // request is awaited.
	                    if (temp.Contains("\r") == true)
	                    {
	                        terminalWriter.Flush();

	                        break;
	                    }
	                }
	                catch (IOException)
	                {
	                    // the terminal left before its answer
	                    return;
	                }
	            }
			}
		}
		
		/// <summary>
		/// CQ must be answered with CF; any failure is only logged so that base.DisconnectPlc still
		/// runs.
		/// </summary>
		protected override void DisconnectPlc()
		{
			try
			{
				this.GetResponseWithExpected("CQ\r", "CF\r");
			}
			catch (Exception e)
			{
				// a closed port or a silent device: the port is closed all the same
				logger.Error(e);
			}
			finally
			{
				base.DisconnectPlc();
			}
		}
		
		/// <summary>
		/// True when a reply starts with E0; GetIntValueForDevice uses this for T and C devices.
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

		   	// The comparison is exact, \r included, so an empty or partial reply fails.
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
            // Gathers ReadExisting chunks until one contains \n, then drops every \n and keeps the
            // \r, so CC\r\n becomes CC\r.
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
                
                var duration = DateTime.Now.Subtract(begin);
                
                // After 1000 ms the text gathered so far is returned, possibly empty, without an
                // exception.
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
			
			// Writes the command as given, so callers must append \r themselves.
			serialPort.Write(command);
            string response = ReadLine();

			logger.Info("PLC<< " + response.Replace("\r", ""));
            
            return response;
		}
		
        /// <summary>
        /// Write commands succeed only on an exact OK\r.
        /// </summary>
        private void GetResponseWithExpectedOk(string command)
		{
            GetResponseWithExpected(command, "OK\r");
        }
        
        protected int GetIntValueForDevice(string deviceName)
        {

        	// A leading R is dropped, so R5 is read with RD 5.
        	if (deviceName[0] == 'R')
        	{
        		deviceName = deviceName.Substring(1);
        	}
        	
			var command = new StringBuilder("RD ");
			command.Append(deviceName);
			command.Append("\r");

        	var commandString = command.ToString();
        	var response = this.GetResponseOf(commandString);
        	
        	// Only leading digits are parsed: 00042\r gives 42.
        	Regex valueRegex = new Regex(@"\A\d+");
        	
       		var match = valueRegex.Match(response);
        	if (match.Success == true)
        	{
				return int.Parse(match.Value);
        	}
			else
        	{
        		// E0 gives 0 for T and C names only; other non-numeric replies throw
        		// PlcResponseException with the command and reply.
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
        /// 0 maps to false and 1 to true; other values throw.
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

			// false on R0 sends RS R0\r, and the reply must be OK\r.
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
			
			// T and C names, in either case, use WS and all others use WR; 12 on DM3 becomes WR
			// DM3 12\r.
			var subStr = deviceName.Substring(0, 1).ToUpper();
			command.Append((subStr == "T" || subStr == "C") ? "WS " : "WR ");
			command.Append(deviceName);
			command.Append(" ");
			command.Append(value);
			command.Append("\r");
			
			this.GetResponseWithExpectedOk(command.ToString());
        }
	
		/// <summary>
		/// Per-type logger for the command and reply lines of GetResponseOf and Communication.
		/// </summary>
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
