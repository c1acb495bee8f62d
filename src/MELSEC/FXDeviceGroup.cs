/*
 * Treats a block of consecutive devices that starts at a number ending in zero as one group, eight
 * long for "X" and "Y" and ten otherwise.
 */
using System.Collections.Generic;

namespace PlcKit.MELSEC
{
    /*
     * FX3Uのbitデバイスを連続８個(入力、出力)、１０個(その他)の
     * 区画としてまとめたデバイスグループ
     */
    public class FXDeviceGroup : FXDevice
    {
        public FXDeviceGroup(string name) : base(name)
	    {
            // Replaces the last digit of the formatted name with 0 and parses again: "M0013"
            // becomes "M0010", number 10.
            string _name = DeviceForName(name).Name;
            InitializeFromName(_name.Substring(0, _name.Length - 1) + "0");
	    }

        public int Count
        {
            get {
                if (Suffix == "X" || Suffix == "Y")
                {
                    return 8;
                }
                else
                {
                    return 10;
                }
            }
        }

        public IList<FXDevice> Devices
        {
            get
            {
                IList<FXDevice> array = new List<FXDevice>();
                // Follows NextDevice until it returns null at the block end.
                for (FXDevice d = FirstDevice; d != null; d = d.NextDevice)
                {
                    array.Add(d);
                }
                return array;
            }
        }

        public FXDevice FirstDevice
        {
            get
            {
                return DeviceForName(Name);
            }
        }

    }
}
