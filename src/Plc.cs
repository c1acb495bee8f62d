/*
 * Runs a TCP server on a worker thread that serves one terminal at a time, reading
 * carriage-return-terminated text commands and answering each with one reply line, while
 * subclasses supply the PLC link. Start spawns the thread, which runs WillBegin, SetUp and
 * MainLoop and always finishes with TearDown, an Idle status and DidEnd. MainLoop opens a
 * listener, retries ConnectToPlc until it succeeds, then repeats Listen, Communication and
 * DisconnectTerminal. Status and lifecycle events go to the owner's UI control unless Quit was
 * called. Stop shares the connection fields with the worker under a lock on this object.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using PlcKit.Keyence;
using log4net;

namespace PlcKit
{
    [Serializable]
    public abstract class Plc : IPlcSettings, ISerializable
    {
        private static readonly ILog logger =
          LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created in Listen and closed in DisconnectTerminal; Communication and subclass overrides
        /// read commands and write replies through these.
        /// </summary>
        protected TcpListener listener;
        protected TcpClient terminalClient;
        protected StreamReader terminalReader;
        protected StreamWriter terminalWriter;

        /// <summary>
        /// Non-null while a worker exists, which makes a second Start a no-op until the thread ends
        /// or Stop clears it.
        /// </summary>
        private Thread thread;

        #region delegate
        public IPlcDelegate Owner { get; set; }
        #endregion

        #region status
        public enum Status
        {
            Idle = 0,
            Preparing,
            ConnectingToPlc,
            Listing,
            Connected,
            Disconnecting,
            Error
        }

        /// <summary>
        /// Writable directly, but only SetPlcStatus also enforces the sticky Error rule and raises
        /// DidChangeStatus.
        /// </summary>
        public Status plcStatus = Status.Idle;
        private ushort listenPortNo;
        #endregion

        #region properties
        public abstract string PlcName              { get; }
        public string ServerDescription             { get { return "SERVER PORT:" + ListenPortNo.ToString(); } }
        public abstract string PlcDescription       { get; }
        public Status PlcStatus                     { get { return plcStatus; } }
        #endregion

        #region methods
        #region Constructor
        /// <summary>
        /// Default listen port for a new instance; the deserializing constructor below does not run
        /// this.
        /// </summary>
        public Plc() {
            ListenPortNo  = 8501;
        }
        protected void SetPlcStatus(Status status)
        {
            // Error is sticky: only Preparing, set by Start, replaces it, so Error followed by
            // ConnectingToPlc or Idle stays Error. DidChangeStatus fires even when the value is
            // kept.
            if (plcStatus != Status.Error ||
                (plcStatus == Status.Error && status == Status.Preparing)) {
                plcStatus = status;
            }
            DidChangeStatus();
        }
        #endregion


        #region IPlcSettings

        /*
         * Socket listening port no
         */
        public ushort ListenPortNo
        {
            get { return listenPortNo; }
            set { listenPortNo = value; }
        }


        /*
         * THIS INT MIGHT BE A PROBLEM.
         * Because The Windows API's Sleep() need for DWORD.
         * BUT MONO's Thread.Sleep() need to INT.
         * SO DON'T TRY TO ASIGN ANY INT VALUE HIGHER THAN MAX OF INT!
         */
        private double retryTime = 3;
        /// <summary>
        /// Seconds between PLC connection attempts; Wait converts them to whole milliseconds.
        /// </summary>
        public double RetryTime
        {
            get { return retryTime; }
            set { retryTime = value; }
        }

        /*
         * Common method for PLC class
         */
        public virtual void Start()
        {
            // Going to Preparing first also clears a sticky Error before the new worker starts.
            if (thread == null)
            {
                SetPlcStatus(Status.Preparing);
                thread = new Thread(new ThreadStart(ThreadRoutine));
                thread.Start();
            }
        }

        public virtual void Stop()
        {
            // Closing the listener and terminal first releases the worker's blocking network
            // calls. The abort then unwinds through MainLoop's finally, which calls DisconnectAll,
            // and through ThreadRoutine's finally.
            DisconnectListener();
            DisconnectTerminal();

            if (thread != null)
            {
                thread.Abort();
                thread = null;
            }
        }

        /*
         * あらゆる通信を切断して終了するためのメソッド、タスク終了時に動作中であれば、
         * 一旦通信を切ってから終了する場合に呼ぶ
         */
        private Boolean quitting = false;
        public void Quit()
        {
            // Setting the flag before Stop suppresses all later owner notifications, including
            // those from the ending worker, so nothing is invoked on the owner's control.
            quitting = true;
            Stop();
        }
        #endregion

    
        public Boolean IsRunning
        {
            get
            {
                // Both Idle and Error count as stopped, so after a fatal error this is false even
                // though no Idle status was stored.
                return plcStatus != Status.Idle && plcStatus != Status.Error;
            }
        }

        private void ThreadRoutine()
        {
            // Exceptions are logged and not rethrown, so the thread ends quietly; the finally runs
            // on every exit, including an abort.
            try
            {
                WillBegin();
                SetUp();
                MainLoop();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                TearDown();
                SetPlcStatus(Status.Idle);
                // The identity check keeps the field if a newer worker was already started after
                // Stop cleared it.
                if (thread == Thread.CurrentThread)
                {
                    thread = null;
                }
                DidEnd();
            }
        }

        protected virtual void SetUp()
        {
            //To Be Override
        }

        protected virtual void MainLoop()
        {
            // A general failure is logged, everything is closed in finally, and setup starts
            // again; only an IOException or a thread abort leaves this loop and ends the worker.
            while (true)
            {
                try
                {
                    IPAddress[] ips = Dns.GetHostAddresses(Dns.GetHostName());
                    IPAddress targetIP = null;
                    // Uses the first IPv4 address in the host name's list. With none, targetIP
                    // stays null and the TcpListener constructor throws, which the general catch
                    // below logs before the next round.
                    foreach (IPAddress ip in ips)
                    {
                        if (ip.AddressFamily == AddressFamily.InterNetwork)
                        {
                            targetIP = ip;
                            break;
                        }
                    }
                    listener = new TcpListener(targetIP, this.ListenPortNo);
                    listener.Start();

                    Boolean connected = false;
                    // Ordinary connect failures close the half-open link and retry after RetryTime
                    // seconds; an IOException sets Error and propagates to end the worker.
                    while (!connected)
                    {
                        try
                        {
                            this.ConnectToPlc();
                            connected = true;
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (IOException)
                        {
                            SetPlcStatus(Status.Error);
                            throw;
                        }
                        catch (Exception)
                        {
                            DisconnectPlc();
                            SetPlcStatus(Status.ConnectingToPlc);
                            Wait(RetryTime);
                        }
                    }

                    // Serves terminals one after another; only an exception leaves this loop.
                    while (true)
                    {
                        Listen();
                        Communication();
                        DisconnectTerminal();
                    }
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (IOException ex)
                {
                    logger.Error(ex);
                    throw;
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
                finally
                {
                    try
                    {
                        DisconnectAll();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
        }

        protected virtual void Communication()
        {
            String st = null;
            Char[] buffer = new Char[1024 * 8];
            int numberOfReceiveChars = 0;
            // Each pass reads one command, dispatches it and writes one reply, until the terminal
            // disconnects or a read returns nothing.
            while (terminalClient.Connected)
            {
                StringBuilder str = new StringBuilder();

                while (true)
                {
                    try
                    {
                        // Blocks up to the 30-second timeout set in Listen; a timeout surfaces as
                        // IOException and is handled like a closed connection.
                        numberOfReceiveChars = terminalReader.Read(buffer, 0, buffer.Length);
                    }
                    catch (IOException)
                    {
                        // the receive timeout, or the terminal is gone
                        numberOfReceiveChars = 0;
                    }
                    if (numberOfReceiveChars == 0)
                    {
                        return;
                    }

                    string command = new String(buffer, 0, numberOfReceiveChars);
                    // Chunks accumulate until one contains a carriage return, and then CR and LF
                    // are stripped from the whole text: "RDS DM" plus "0 2\r\n" becomes "RDS DM0
                    // 2".
                    str.Append(command);
                    if (command.Contains("\r"))
                    {
                        st = str.ToString();
                        st = st.Replace("\r", "");
                        st = st.Replace("\n", "");
                        logger.Info(">> " + st);
                        break;
                    }
                }

                // With line endings gone the split is on spaces, so "RDS DM0 2" gives "RDS", "DM0"
                // and "2"; doubled spaces leave empty elements.
                String[] elements = st.Split(new Char[] { ' ', '\n', '\r' });

                String retStr = null;
                // Handlers are tried in turn and the first non-null reply wins; an unknown
                // command, or a handler returning null, ends as "E1". A base handler's
                // NotSupportedException leaves Communication and reaches MainLoop's general catch.
                if (retStr == null)
                    if (elements[0] == "MBS")
                        retStr = CmdMBS(elements);
                if (retStr == null)
                    if (elements[0] == "MBR")
                        retStr = CmdMBR(elements);
                if (retStr == null)
                    if (elements[0] == "RDS")
                        retStr = CmdRDS(elements);
                if (retStr == null)
                    if (elements[0] == "WRS")
                        retStr = CmdWRS(elements);
                if (retStr == null)
                    if (elements[0] == "MWS")
                        retStr = CmdMWS(elements);
                if (retStr == null)
                    if (elements[0] == "MWR")
                        retStr = CmdMWR(elements);
                if (retStr == null)
                    if (elements[0] == "?M")
                        retStr = CmdQueryM(elements);
                if (retStr == null)
                    if (elements[0] == "M0" || elements[0] == "M1")
                        retStr = CmdM(elements);
                if (retStr == null)
                    if (elements[0] == "ST")
                        retStr = CmdST(elements);
                if (retStr == null)
                    if (elements[0] == "RS")
                        retStr = CmdRS(elements);
                if (retStr == null)
                    if (elements[0] == "WR")
                        retStr = CmdWR(elements);


                if (retStr == null)
                    retStr = "E1";


                logger.Info("<< " + retStr);

                try
                {
                    // Each reply ends with CR LF and is flushed at once, so the terminal can read
                    // it before sending its next command.
                    terminalWriter.Write(retStr + "\r\n");
                    terminalWriter.Flush();
                }
                catch (IOException)
                {
                    // the terminal left before its answer
                    return;
                }
            }
        }

        /// <summary>
        /// The base handlers all throw; subclasses override the commands their PLC supports and
        /// return reply text without the line ending, which Communication appends.
        /// </summary>
        protected virtual String CmdRS(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdST(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdM(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdQueryM(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdWRS(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdRDS(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdMBR(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdMBS(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdMWR(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdMWS(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected virtual String CmdWR(String[] elements)
        {
            throw new NotSupportedException();
        }

        protected void Listen()
        {
            // Status reads Listing while AcceptTcpClient blocks and Connected once a terminal is
            // accepted; both directions use code page 932.
            SetPlcStatus(Status.Listing);
            terminalClient = listener.AcceptTcpClient();
            terminalClient.ReceiveTimeout = 1000 * 30;
            terminalReader = new StreamReader(terminalClient.GetStream(), Encoding.GetEncoding(932));
            terminalWriter = new StreamWriter(terminalClient.GetStream(), Encoding.GetEncoding(932));
            SetPlcStatus(Status.Connected);
        }

        protected void DisconnectTerminal()
        {
            // Shares the lock with the other disconnect methods, so Stop on the caller's thread
            // and the worker's cleanup do not close the same objects together; the null checks
            // make repeated calls harmless.
            lock (this)
            {
                if (terminalReader != null)
                {
                    terminalReader.Close();
                    terminalReader = null;
                }

                if (terminalWriter != null)
                {
                    terminalWriter.Close();
                    terminalWriter = null;
                }

                if (terminalClient != null)
                {
                    terminalClient.Close();
                    terminalClient = null;

                }
                logger.Info("Closed");
            }
        }

        protected void DisconnectListener()
        {
            lock (this)
            {
                if (listener != null)
                {
                    listener.Stop();
                    listener = null;
                }
            }
        }

        protected void DisconnectAll()
        {
            // Monitor locks are reentrant, so the nested calls take the same lock again; terminal,
            // PLC and listener close in that order.
            lock (this)
            {
                DisconnectTerminal();

                DisconnectPlc();

                DisconnectListener();
            }
        }

        protected void Wait(Double time)
        {
            // Sleeps in slices of at most one second: 2.5 seconds becomes 2500 ms, slept as 1000,
            // 1000 and 500.
            int millsec = (int)(time * 1000);
            while (millsec > 0)
            {
                Thread.Sleep(millsec >= 1000 ? 1000 : millsec);
                millsec -= 1000;
            }
        }


        protected virtual void TearDown()
        {
            //To Be Override
        }

        protected virtual void WillBegin()
        {
            // Control.Invoke runs the owner's callback on the control's UI thread and blocks the
            // worker until it returns; the call is skipped after Quit, with no owner, or once the
            // control is disposed.
            if (!quitting && Owner != null && !Owner.target.IsDisposed)
            {
                Owner.target.Invoke(new NotificationDelegate(Owner.WillBegin));
            }
        }
        protected virtual void DidChangeStatus()
        {
            if (!quitting && Owner != null && !Owner.target.IsDisposed)
            {
                Owner.target.Invoke(new NotificationDelegate(Owner.DidChangeStatus));
            }
        }
        protected virtual void DidEnd()
        {
            if (!quitting && Owner != null && !Owner.target.IsDisposed)
            {
                Owner.target.Invoke(new NotificationDelegate(Owner.DidEnd));
            }
        }

        #endregion

        #region PLC機器間相対通信系
        /*
         * 以下はPLCとの相対通信
         */
        protected abstract void ConnectToPlc();
        /// <summary>
        /// Must cope with nothing being connected, since MainLoop calls it after a failed connect
        /// attempt and again through DisconnectAll.
        /// </summary>
        protected abstract void DisconnectPlc();
        #endregion

        #region Serialize
        /*
         * Deserializing Constructor Forcing
         */
        public Plc(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // A missing value is ignored, leaving the port at 0 because the default
                // constructor does not run.
                this.ListenPortNo = info.GetUInt16("ListenPortNo");
            }
            catch(Exception)
            {

            }
        }

        /*
         * Serializing Method Forcing
         */
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the listen port is stored at this level; derived classes add their own values
            // after calling this.
            info.AddValue("ListenPortNo", this.ListenPortNo);
        }
        #endregion

    }
}
