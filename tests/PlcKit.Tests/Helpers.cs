using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PlcKit;
using Xunit;

// Windows Forms under Mono wants one UI thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlcKit.Tests
{
    static class Helpers
    {
        /*
         * Pumps the UI thread's messages (a started PLC whose Owner is a row calls Control.Invoke)
         * until the condition holds or the time is out.
         */
        public static bool Until(Func<bool> condition, double seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /*
         * Stops a PLC once its thread waits for a terminal: Mono's Thread.Abort can crash the
         * process when it meets a thread that waits for a lock.
         */
        public static void Stop(Plc plc)
        {
            Until(() => plc.PlcStatus == Plc.Status.Listing);
            plc.Stop();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }
    }

    /*
     * A terminal on a PLC's listen port: each command ends with CR, each answer with CR LF.
     */
    class Terminal : IDisposable
    {
        TcpClient client;
        StreamReader reader;
        StreamWriter writer;

        public Terminal(int port)
        {
            Assert.True(Helpers.Until(() =>
            {
                try
                {
                    client = new TcpClient("127.0.0.1", port);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }), "nothing listens on " + port);
            client.ReceiveTimeout = 15000;
            reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            writer = new StreamWriter(client.GetStream(), Encoding.ASCII);
        }

        public string Send(string command)
        {
            writer.Write(command + "\r");
            writer.Flush();
            return reader.ReadLine();
        }

        public string Read()
        {
            return reader.ReadLine();
        }

        /*
         * Sends a command, then drops the connection with a reset before its answer comes.
         */
        public void Leave(string command)
        {
            writer.Write(command + "\r");
            writer.Flush();
            Thread.Sleep(200);
            client.LingerState = new LingerOption(true, 0);
            client.Close();
        }

        public void Dispose()
        {
            client.Close();
        }
    }

    /*
     * A pseudo-terminal at Path joined by socat to a TCP port of 127.0.0.1, where a device stand-in
     * answers. The test process is run with stubs/serialshim.so in LD_PRELOAD.
     */
    class SerialLine : IDisposable
    {
        Process socat;

        public SerialLine(int port)
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "plc-tty-" + port);
            File.Delete(Path);  // a link left by a killed socat
            socat = Process.Start("socat", "pty,link=" + Path + ",raw,echo=0,ignoreeof tcp:127.0.0.1:" + port);
            Assert.True(Helpers.Until(() => File.Exists(Path)));
        }

        public string Path { get; private set; }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
