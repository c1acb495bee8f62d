/*
 * Runs end-to-end xUnit tests of the MELSEC PLC classes FX3U and QSerial. In each test a Device
 * answers one protocol on a loopback port, and a SerialLine joins that port to a pseudo-terminal
 * whose path becomes the PLC's ComPort. A Terminal then sends text commands to the PLC's
 * ListenPortNo and checks each answer line. Every test gives its PLC and its device their own
 * ports, and in finally it stops the PLC with Helpers.Stop before stopping the device listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
            // The device answers computer link format 4 on port 18742, and that port is what the
            // SerialLine below exposes as a tty.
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
                        // MBR answers in the order given to MBS; all three are 0 because the
                        // device reads any key never written as 0.
                        Assert.Equal("0 0 0", terminal.Send("MBR"));
                        Assert.Equal("OK", terminal.Send("ST M0"));
                        Assert.Equal("OK", terminal.Send("ST X17"));
                        // Only M0 and X17 were set, so the middle entry, X10, stays 0.
                        Assert.Equal("1 0 1", terminal.Send("MBR"));
                        Assert.Equal("OK", terminal.Send("RS M0"));
                        Assert.Equal("0 0 1", terminal.Send("MBR"));

                        // With .H the values are hex, so 00FF and 0010 are stored as 255 and 16 in
                        // D0 and D1, and the two reads below show the same words in decimal and in
                        // four hex digits.
                        Assert.Equal("OK", terminal.Send("WRS D0.H 2 00FF 0010"));
                        Assert.Equal("255 16", terminal.Send("RDS D0 2"));
                        Assert.Equal("00FF 0010", terminal.Send("RDS D0.H 2"));
                        Assert.Equal("OK", terminal.Send("WR D2 -1"));
                        // The -1 reaches the device as the 16-bit word FFFF, the device parses
                        // FFFF as 65535, and the word reads back unsigned.
                        Assert.Equal("65535", terminal.Send("RDS D2 1"));
                        Assert.Equal("OK", terminal.Send("WR D100 7"));
                        Assert.Equal("OK", terminal.Send("MWS D100 D1"));
                        // D100 holds 7 and D1 still holds 16 from the write above, listed in MWS
                        // order.
                        Assert.Equal("7 16", terminal.Send("MWR"));

                        Assert.Equal("OK", terminal.Send("M0"));
                        // ?M reports the state that M0 and M1 set: 0 after M0 and 1 after M1.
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
            // Each connection gets a fresh Device, so this line has its own memory.
            Device device = new Device();
            foreach (string frame in Device.Lines(stream, '\n'))
            {
                // Lines without a leading ENQ, such as the PLC's ACK or NAK, get no reply.
                if (frame.Length > 0 && frame[0] == FXFrame.ENQ)
                {
                    byte[] reply = Encoding.ASCII.GetBytes(device.ComputerLink(frame.Substring(1)) + "\r");
                    stream.Write(reply, 0, reply.Length);
                    // The pause sends the LF in a later write than the reply and its CR, so FX3U
                    // has to join one reply from two reads.
                    Thread.Sleep(50);
                    stream.WriteByte((byte)'\n');
                }
            }
        }

        [Fact]
        public void FX3UTakesAReplyWhoseCRAndLFComeApart()
        {
            // This uses a bare listener instead of Device.Serve, so the accepted connection can be
            // handed to AnswerInPieces.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 18752);
            listener.Start();
            // SerialLine starts socat, which connects to 18752; AcceptTcpClient returns only once
            // that connection exists, so this order is needed.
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
                        // Each reply carries a 50 ms gap, and the 1500 ms bound checks that both
                        // exchanges finished without waiting out a long pause.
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

        [Fact]
        public void QSerialTurnsTerminalCommandsIntoMcFrames()
        {
            // The device answers the MC protocol 4C frame, format 4, on 18762.
            TcpListener device = Device.Serve(18762, new Device().ServeMcProtocol);
            using (SerialLine line = new SerialLine(18762))
            {
                QSerial plc = new QSerial { ComPort = line.Path, ListenPortNo = 18761 };
                plc.Start();
                try
                {
                    using (Terminal terminal = new Terminal(18761))
                    {
                        // W and X are numbered in hex: W1A is the 27th W, X10..X17 are one group
                        Assert.Equal("OK", terminal.Send("WRS W1A.H 1 ABCD"));
                        Assert.Equal("ABCD", terminal.Send("RDS W1A.H 1"));
                        Assert.Equal("OK", terminal.Send("WR D0 -1"));
                        // -1 comes back as FFFF in D0, and D1 to D15 were never written, so they
                        // read 0000.
                        Assert.Equal("FFFF " + string.Join(" ", Enumerable.Repeat("0000", 15)), terminal.Send("RDS D0.H 16"));

                        Assert.Equal("OK", terminal.Send("ST M1"));
                        Assert.Equal("OK", terminal.Send("ST X11"));
                        Assert.Equal("OK", terminal.Send("MBS M1 X11 X17"));
                        // ST set M1 and X11, while X17 was never set.
                        Assert.Equal("1 1 0", terminal.Send("MBR"));
                        Assert.Equal("OK", terminal.Send("RS X11"));
                        // After RS clears X11, only M1 stays 1.
                        Assert.Equal("1 0 0", terminal.Send("MBR"));

                        Assert.Equal("OK", terminal.Send("WRS W10 2 5 6"));
                        Assert.Equal("OK", terminal.Send("MWS W11 W10 D0"));
                        // W11 is 6 and W10 is 5 from the WRS above; D0 still holds FFFF from the
                        // -1, shown unsigned in decimal.
                        Assert.Equal("6 5 65535", terminal.Send("MWR"));
                        // Nothing has stopped the PLC, and the device starts with M8000 at 1.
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
         * A PLC that refuses (NAK) every request until the given time, then answers.
         */
        static Action<Stream> RefuseUntil(DateTime time, Func<string, string> answer)
        {
            return stream =>
            {
                foreach (string frame in Device.Lines(stream, '\n'))
                {
                    if (frame.Length > 0 && frame[0] == FXFrame.ENQ)
                    {
                        // Until the given time every ENQ frame gets a bare NAK; after it, the
                        // answer function gets the frame without its ENQ.
                        string reply = DateTime.Now < time ? FXFrame.NAK.ToString() : answer(frame.Substring(1));
                        // CR LF ends each reply, as Device.Write does.
                        byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            };
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AMelsecPlcThatRefusesIsNotTakenAsConnected(bool q)
        {
            Device memory = new Device();
            // The cast gives the conditional a delegate type, because two bare method groups have
            // none.
            Func<string, string> answer = q ? (Func<string, string>)memory.McProtocol : memory.ComputerLink;
            // Requests are refused for the first 4 s after the test starts.
            TcpListener device = Device.Serve(18772, RefuseUntil(DateTime.Now.AddSeconds(4), answer));
            using (SerialLine line = new SerialLine(18772))
            {
                // A QSerial fits an FX3U variable, so both cases take the same settings and
                // checks.
                FX3U plc = q ? new QSerial() : new FX3U();
                plc.ComPort = line.Path;
                plc.ListenPortNo = 18771;
                // A short RetryTime makes the PLC try many times while it is being refused.
                plc.RetryTime = 0.2;
                plc.Start();
                try
                {
                    Assert.True(Helpers.Until(() => plc.PlcStatus == Plc.Status.ConnectingToPlc));
                    Thread.Sleep(2000);
                    // Two seconds in, still within the refusal, the status has stayed
                    // ConnectingToPlc, so NAK answers did not count as a connection.
                    Assert.Equal(Plc.Status.ConnectingToPlc, plc.PlcStatus);
                    using (Terminal terminal = new Terminal(18771))
                    {
                        // The Terminal keeps trying the listen port for up to 10 s, past the 4 s
                        // of refusals, and the device memory then answers ?M with 1.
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
    }
}
