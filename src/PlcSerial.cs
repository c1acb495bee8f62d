/*
 * Base for PLCs reached over a serial port. It owns one SerialPort, exposes the port name and baud
 * rate as settings, opens and closes the port for the Plc lifecycle and saves both settings during
 * serialization. Both constructors run InitializePort, because the deserialization constructor
 * does not go through the default one.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Runtime.Serialization;
using log4net;
using System.Reflection;

namespace PlcKit {
	[Serializable]
	public abstract class PlcSerial : Plc, IPlcSerialSettings {
		private static readonly ILog logger =
		LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		protected SerialPort serialPort = new SerialPort();

		public PlcSerial()
			: base() {
			InitializePort(serialPort);
		}

		#region IPlcSettings メンバ
		public string ComPort {
			get {
				return serialPort.PortName;
			}
			set {
				serialPort.PortName = value;
			}
		}

		public Int32 Baudrate{
			get {
				return serialPort.BaudRate;
			}
			set {
				serialPort.BaudRate = value;
			}
		}

		public virtual string[] ComPortArray {
			get {
				return SerialPort.GetPortNames();
			}
		}

		public virtual Int32[] BaudrateArray {
			get {
				return new Int32[] { 9600, 19200, 38400, 57600, 115200 };
			}
		}

		protected virtual void InitializePort(SerialPort port) {
			port.Encoding = Encoding.GetEncoding(932);
		}
		#endregion

		#region Plc メソッド
		public override string PlcDescription {
			get {
				return "PLC " + ComPort + ":" + Baudrate.ToString();
			}
		}

		protected override void ConnectToPlc() {
			serialPort.Open();
			// The timeouts are set after Open, so each read or write on this port fails after
			// waiting one second.
			serialPort.ReadTimeout = 1000;
			serialPort.WriteTimeout = 1000;
		}

		protected override void DisconnectPlc() {
			// Locks on this instance and closes the port only if it is open, so a repeated call
			// does nothing.
			lock (this) {
				if (serialPort.IsOpen) {
					serialPort.Close();
				}
			}
		}
		#endregion

		#region ISerializable メンバ

		public PlcSerial(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			InitializePort(serialPort);
			// Each field has its own try, so a missing entry keeps the port default and does not
			// block the other field.
			try {
				ComPort = info.GetString("ComPort");
			}
			catch (Exception) { }
			try {
				Baudrate = info.GetInt32("Baudrate");
			}
			catch (Exception) { }
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("ComPort", ComPort);
			info.AddValue("Baudrate", Baudrate);
		}

		#endregion
	}
}
