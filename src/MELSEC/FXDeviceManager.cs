/*
 * Hands out one shared device object per name and one group object per group name, caching both.
 * Names are normalized by building a device through the virtual CreateDevice and using its Name as
 * the key, so spellings that normalize alike share an instance.
 */
using System.Collections.Generic;
using log4net;

namespace PlcKit.MELSEC
{
	public class FXDeviceManager
	{
		public FXDeviceManager()
			:base()
		{
			
		}

		private IDictionary<string, FXDevice> deviceDict = new Dictionary<string, FXDevice>();
		private IDictionary<string, FXDeviceGroup> groupDict = new Dictionary<string, FXDeviceGroup>();

		protected virtual FXDevice CreateDevice(string name)
		{
			return new FXDevice(name);
		}
		
		public FXDevice DeviceForName(string name)
		{
			FXDevice tempDevice = CreateDevice(name);
			FXDevice theDevice = null;
			
			if (deviceDict.ContainsKey(tempDevice.Name) == true)
			{
				theDevice = deviceDict[tempDevice.Name];
			}
			else
			{
				tempDevice.Manager = this;
				deviceDict[tempDevice.Name] = tempDevice;
				theDevice = tempDevice;
			}
			
			return theDevice;
		}
		
		public FXDeviceGroup DeviceGroupForName(string name)
		{
			string deviceName = this.CreateDevice(name).Name;
			
			// The group key is the normalized name with its last character replaced by 0, so X13
			// becomes X10.
			deviceName = deviceName.Substring(0, deviceName.Length - 1) + "0";
			FXDeviceGroup theGroup = null;
			
			if (groupDict.ContainsKey(deviceName) == true)
			{
				theGroup = groupDict[deviceName];
			}
			else
			{
				theGroup = new FXDeviceGroup(deviceName);
				theGroup.Manager = this;
				
				groupDict[deviceName] = theGroup;
			}
			
			return theGroup;
		}
	}
}
