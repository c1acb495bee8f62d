using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PlcDevice;
using PlcKit.MELSEC;
using Xunit;

namespace PlcKit.Tests
{
    public class FX3UTests
    {
        [Fact]
        public void FX3UTurnsTerminalCommandsIntoComputerLinkFrames()
        {
            TcpListener device = Device.Serve(18742, new Device().ServeComputerLink);
            using (SerialLine line = new SerialLine(18742))
            {
                FX3U plc = new FX3U { ComPort = line.Path, ListenPortNo = 18741 };
                plc.Start();
                try
                {
                    using (Terminal terminal = new Terminal(18741))
                    {
                        // M0 and X10..X17 (octal) are two groups
                        Assert.Equal("OK", terminal.Send("MBS M0 X10 X17"));
                        Assert.Equal("0 0 0", terminal.Send("MBR"));
                        Assert.Equal("OK", terminal.Send("ST M0"));
                        Assert.Equal("OK", terminal.Send("ST X17"));
                        Assert.Equal("1 0 1", terminal.Send("MBR"));
                        Assert.Equal("OK", terminal.Send("RS M0"));
                        Assert.Equal("0 0 1", terminal.Send("MBR"));

                        Assert.Equal("OK", terminal.Send("WRS D0.H 2 00FF 0010"));
                        Assert.Equal("255 16", terminal.Send("RDS D0 2"));
                        Assert.Equal("00FF 0010", terminal.Send("RDS D0.H 2"));
                        Assert.Equal("OK", terminal.Send("WR D100 7"));
                        Assert.Equal("OK", terminal.Send("MWS D100 D1"));
                        Assert.Equal("7 16", terminal.Send("MWR"));

                        Assert.Equal("OK", terminal.Send("M0"));
                        Assert.Equal("0", terminal.Send("?M"));
                        Assert.Equal("OK", terminal.Send("M1"));
                        Assert.Equal("1", terminal.Send("?M"));
                    }
                }
                finally
                {
                    Helpers.Stop(plc);
                    device.Stop();
                }
            }
        }

        /*
         * A serial line hands a reply on in pieces: here its CR and its LF come in separate writes.
         */
        static void AnswerInPieces(NetworkStream stream)
        {
            Device device = new Device();
            StringBuilder frame = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b != '\n')
                {
                    frame.Append((char)b);
                    continue;
                }
                if (frame[0] == 0x05)
                {
                    byte[] reply = Encoding.ASCII.GetBytes(device.ComputerLink(frame.ToString(1, frame.Length - 2)) + "\r");
                    stream.Write(reply, 0, reply.Length);
                    Thread.Sleep(50);
                    stream.WriteByte((byte)'\n');
                }
                frame.Clear();
            }
        }

        [Fact]
        public void FX3UTakesAReplyWhoseCRAndLFComeApart()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 18752);
            listener.Start();
            using (SerialLine line = new SerialLine(18752))
            using (TcpClient deviceEnd = listener.AcceptTcpClient())
            {
                new Thread(() => AnswerInPieces(deviceEnd.GetStream())) { IsBackground = true }.Start();
                FX3U plc = new FX3U { ComPort = line.Path, ListenPortNo = 18751 };
                plc.Start();
                try
                {
                    using (Terminal terminal = new Terminal(18751))
                    {
                        Stopwatch watch = Stopwatch.StartNew();
                        Assert.Equal("OK", terminal.Send("WR D0 3"));
                        Assert.Equal("3", terminal.Send("RDS D0 1"));
                        Assert.InRange(watch.ElapsedMilliseconds, 0, 1500);
                    }
                }
                finally
                {
                    Helpers.Stop(plc);
                    listener.Stop();
                }
            }
        }
    }
}
