/*
 * Serializable serial-link settings: the selected COM port and baud rate, plus arrays of the
 * choices offered.
 */
using System.Runtime.Serialization;

namespace PlcKit
{
	public interface IPlcSerialSettings : IPlcSettings, ISerializable
	{
		string ComPort
		{
			get;
			set;
		}
		
		int Baudrate
		{
			get;
			set;
		}
		
		string[] ComPortArray { get; }
		
		int[] BaudrateArray { get; }
	}
}
