/*
 * Base serializable settings contract holding the port number to listen on.
 */
using System.Runtime.Serialization;

namespace PlcKit
{
	public interface IPlcSettings : ISerializable
	{
		ushort ListenPortNo
		{
			get;
			set;
		}
	}
}
