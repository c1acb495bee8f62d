/*
 * Relays terminal traffic to the PLC verbatim instead of parsing commands like the base class. The
 * base worker calls ConnectToPlc once, then for each accepted terminal calls Communication.
 * Communication forwards terminal chunks until one holds a carriage return, flushes, then forwards
 * the PLC's answer back the same way. Stop closes the PLC link before the base class closes the
 * listener and terminal and aborts the thread.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Runtime.Serialization;
using log4net;
using System.Reflection;

namespace PlcKit.Keyence
{
    [Serializable]
    public class KV5000 : PlcEther
    {
        private static readonly ILog logger =
          LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        /// <summary>
        /// Null until ConnectToPlc and again after DisconnectPlc; plcReader and plcWriter both wrap
        /// this client's one network stream.
        /// </summary>
        TcpClient plcClient;
        StreamReader plcReader;
        StreamWriter plcWriter;

        #region constructor
        public KV5000()
        {
            // Defaults for a new instance only; the deserializing constructor skips this and
            // restores host and port from the stored values.
            PlcHost = "192.168.0.10";
            PlcPortNo = 8501;
        }

        /*
         * Deserializing Constructor Forcing
         */
        public KV5000(SerializationInfo info, StreamingContext context) : base(info, context) { }
        #endregion

        #region PlcEther's
        #region Properties
        public override string PlcName { get { return "KV-5000"; } }
        #endregion

        #region methods
        #region Basic Methods
        public override void Stop()
        {
            this.DisconnectPlc();
            base.Stop();
        }

        protected override void ConnectToPlc()
        {
            SetPlcStatus(Status.ConnectingToPlc);
            plcClient = new TcpClient();
            // With this one-second timeout a silent PLC makes plcReader.Read throw IOException,
            // which MainLoop logs and rethrows, ending the worker.
            plcClient.ReceiveTimeout = 1000;
            plcClient.Connect(this.PlcHost, this.PlcPortNo);
            plcReader = new StreamReader(plcClient.GetStream(), Encoding.GetEncoding(932));
            plcWriter = new StreamWriter(plcClient.GetStream(), Encoding.GetEncoding(932));
        }

        //KV5000では基本そのままリレーのためCommunicationをオーバーライド
        protected override void Communication()
        {
            char[] buffer = new char[1024 * 8];
            int numberOfReceiveChars = 0;
            while (terminalClient.Connected)
            {
                // Receiving process from terminal, and write receiving data to plc
                while (true)
                {
                    try
                    {
                        numberOfReceiveChars = terminalReader.Read(buffer, 0, buffer.Length);
                    }
                    catch (IOException)
                    {
                        // the receive timeout, or the terminal is gone
                        numberOfReceiveChars = 0;
                    }
                    // Zero covers both a closed terminal and the 30-second timeout from Listen;
                    // returning lets MainLoop drop this terminal and accept the next.
                    if (numberOfReceiveChars == 0)
                    {
                        return;
                    }

                    // Written before the check below, so the PLC gets the command unchanged, line
                    // endings included; the writer buffers until Flush.
                    plcWriter.Write(buffer, 0, numberOfReceiveChars);
                    string commandLine = new String(buffer, 0, numberOfReceiveChars);
                    logger.Info(">> " + commandLine);

                    // Tested per chunk: "RD " and "DM0\r" are both written, and only the second
                    // flushes and switches to reading the reply.
                    if (commandLine.Contains("\r"))
                    {
                        plcWriter.Flush();
                        break;
                    }
                }

                // Receiving process from plc, and write receiving data to terminal
                while (true)
                {
                    numberOfReceiveChars = plcReader.Read(buffer, 0, buffer.Length);
                    if (numberOfReceiveChars == 0)
                    {
                        return;
                    }
                    try
                    {
                        // A reply chunk holding a carriage return ends the answer, and control
                        // goes back to waiting for the next command.
                        terminalWriter.Write(buffer, 0, numberOfReceiveChars);
                        string terminalLine = new String(buffer, 0, numberOfReceiveChars);
                        logger.Info("<< " + terminalLine);

                        if (terminalLine.Contains("\r"))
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

        protected override void DisconnectPlc()
        {
            // Same lock as the base disconnect methods; nulling each field lets repeated calls
            // from Stop, failed connects and DisconnectAll skip what is already closed.
            lock (this)
            {
                if (plcReader != null)
                {
                    plcReader.Close();
                    plcReader = null;
                }

                if (plcWriter != null)
                {
                    plcWriter.Close();
                    plcWriter = null;
                }

                if (plcClient != null)
                {
                    plcClient.Close();
                    plcClient = null;
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
