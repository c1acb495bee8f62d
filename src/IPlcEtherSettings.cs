/*
 * Serializable settings that add a PLC host name and port number to the listen port.
 */
using System.Runtime.Serialization;

namespace PlcKit
{
	public interface IPlcEtherSettings : IPlcSettings, ISerializable
	{
		string PlcHost
		{
			get;
			set;
		}
		
		ushort PlcPortNo
		{
			get;
			set;
		}
	}
}
