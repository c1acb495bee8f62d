/*
 * Extends the parsed address with a zero-padded number format, bit and word value slots, and an
 * optional manager that turns names into device and group instances. Names with suffix "T" or "C"
 * become "TS" or "CS" with three digits, and all other suffixes get four. NextDevice asks the
 * device's group for its bounds and returns null past the last member, which is what ends
 * FXDeviceGroup.Devices.
 */
using System;
using System.Linq;
using PlcKit.Keyence;

namespace PlcKit.MELSEC
{
    /*
     * FX3U特有の型番を扱うために拡張したデバイス
     * 
     * どのデバイスグループに属するか、非常に難しい判定であるため、Managerに投げる
     */
    public class FXDevice : KVDevice
    {
        /*
         * Numberの書式指定子
         * NumberはString化する時に書式指定で桁を指定できるので、文字列で持っている
         */
        string format;

        //ビット単位デバイスの値
        protected bool boolValue;
        //ワード単位デバイスの値
        protected int intValue;

        //デバイス名定義を保持するデバイスグループマネージャ
        FXDeviceManager manager;

        /// <summary>
        /// The base constructor has already parsed the name: "T5" ends as suffix "TS" and Name
        /// "TS005", while "D5" keeps "D" and gives "D0005".
        /// </summary>
        public FXDevice(string name)
            : base(name)
        {
            /*
             * なにげにT、CのSuffixはTS、CSの２つに分かれている
             * 初期化してくれないので、先にここでSuffix化しておくことが必要
             */
            if (suffix == "T" || suffix == "C")
            {
                suffix = suffix + "S";
                Format = "D3";
            }
            else
            {
                Format = (Suffix == "TS" || suffix == "CS") ? "D3" : "D4";
            }
        }

        protected string Format
        {
            get { return format; }
            set { format = value; }
        }

        /*
         * 親の仕様を上書き
         */
        public override string Name
        {
            get
            {
                return Suffix + Number.ToString(Format);
            }
        }

        public bool BoolValue
        {
            get { return boolValue; }
            set { boolValue = value; }
        }

        public int IntValue
        {
            get { return intValue; }
            set { intValue = value; }
        }

        public FXDeviceManager Manager
        {
            get { return manager; }
            set { manager = value; }
        }

        protected FXDevice DeviceForName(string name)
        {
            // Without a manager every lookup builds a new, unshared device.
            if (Manager != null)
            {
                return Manager.DeviceForName(name);
            }
            return new FXDevice(name);
        }


        protected FXDeviceGroup DeviceGroupForName(string name)
        {
            if (Manager != null)
            {
                return Manager.DeviceGroupForName(name);
            }
            return new FXDeviceGroup(name);
        }

        /*
         * 次のデバイスを返す。
         * デバイスグループから外れる場合はnull
         */
        public new FXDevice NextDevice
        {
            get
            {
                // Without a manager, "M0013" yields group "M0010" with Count 10, so numbers up to
                // 19 give a device and 20 gives null.
                int num = Number + 1;

                FXDeviceGroup group = DeviceGroupForName(Name);
                if (num < group.FirstDevice.Number + group.Count)
                {
                    string name = Suffix + num.ToString(Format);
                    return DeviceForName(name);
                }
                return null;
            }
        }

        /// <summary>
        /// This class always answers false; the property is virtual so a derived device can answer
        /// otherwise.
        /// </summary>
        public virtual bool IsHexNumber
        {
            get
            {
                return false;
            }
        }
    }
}
