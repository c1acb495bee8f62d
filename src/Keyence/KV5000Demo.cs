/*
 * Demo PLC built on PlcDemo that needs no serial link. It names itself and decides which device
 * names count as inputs. It answers RDS and WRS from the demo's own value store through
 * IntValueForKey and TakeIntValueForKey, walking consecutive devices with KVDevice.
 */
using System;
using System.Linq;
using log4net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace PlcKit.Keyence
{
	[Serializable()]
	public class KV5000Demo : PlcDemo
	{
		public KV5000Demo() : base()
		{
		}
		
		public override string PlcName
		{
			get
			{
				return "KV-5000";
			}
		}
		
		public override string PlcDescription
		{
			get
			{
				return "Demo";
			}
		}
		
		/// <summary>
		/// Inputs are names that start with digits, or with R and digits, whose number is below 16:
		/// 15 and R15 are inputs, while R16 and DM0 are not.
		/// </summary>
		protected override bool IsInputDevice(string deviceName)
		{
			Regex regex1 = new Regex(@"\A\d+|\AR\d+");
			Match m1 = regex1.Match(deviceName);
			if (m1.Success == true)
			{
				Regex regex2 = new Regex(@"\d+");
				// Takes the first run of digits from the matched prefix, so R012 counts as 12.
				return (int.Parse(regex2.Match(m1.Value).Value) < 16);
			}
			else return false;
		}

        // It's very strange, but it needs this code ...
        protected override string CmdRDS(string[] elements)
		{
        	// elements[1] is the start device with an optional .H and elements[2] the count; .H
        	// formats each value as four-digit uppercase hex.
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
       		for (int i = 0; i < len; i++)
       		{
       			// Reads from the demo store by name rather than from a serial link.
       			resultArray[i] = this.IntValueForKey(device.Name).ToString(format);
       			device = device.NextDevice;
       		}

       		return String.Join(" ", resultArray);
		}
		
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
       			// Values from elements[3] on are parsed as hex with .H and as decimal otherwise;
       			// WRS DM0 2 5 6 stores 5 and 6.
       			var value = System.Convert.ToInt32(elements[i + 3], fromBase);
       			this.TakeIntValueForKey(value, device.Name);
       			device = device.NextDevice;
       		}
       		
       		return "OK";
		}
		
		public KV5000Demo(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
	}
}
