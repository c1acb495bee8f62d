/*
 * Runs end-to-end tests of the KEYENCE PLC classes against the Device's host link. KV5000 reaches
 * the device over TCP through PlcHost and PlcPortNo, KV3000 and KV10 reach it through a SerialLine
 * pseudo-terminal, and KV5000Demo has no device settings. A Terminal on each PLC's ListenPortNo
 * sends commands and checks the answers. The tests cover retrying before the device is up,
 * restarting a stopped PLC, a device that stays silent, the receive timeout, and a terminal that
 * leaves before its answer arrives.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PlcDevice;
using PlcKit.Keyence;
using Xunit;

namespace PlcKit.Tests
{
    public class KeyenceTests
    {
        [Fact]
        public void KV5000RetriesUntilTheDeviceIsUpThenRelays()
        {
            // Nothing listens on 18702 yet, so the PLC can only keep retrying, every 0.2 of
            // RetryTime.
            KV5000 plc = new KV5000 { PlcHost = "127.0.0.1", PlcPortNo = 18702, ListenPortNo = 18701, RetryTime = 0.2 };
            plc.Start();
            TcpListener device = null;
            try
            {
                Assert.True(Helpers.Until(() => plc.PlcStatus == Plc.Status.ConnectingToPlc));
                Thread.Sleep(1000);
                // After a further second with no device, the status must still be ConnectingToPlc.
                Assert.Equal(Plc.Status.ConnectingToPlc, plc.PlcStatus);

                // The device comes up late on the same port; the Terminal then keeps trying the
                // listen port for up to 10 s.
                device = Device.Serve(18702, new Device().ServeHostLink);
                using (Terminal terminal = new Terminal(18701))
                {
                    Assert.Equal("OK", terminal.Send("WR DM100 7"));
                    // The device turns both DM100 and DM0100 into the key DM100, so the 7 written
                    // above is read back.
                    Assert.Equal("7", terminal.Send("RD DM0100"));
                    Assert.Equal("OK", terminal.Send("ST R100"));
                    Assert.Equal("OK", terminal.Send("MBS 100 R101 DM100"));
                    // 100 has no letters and so names R100, set by ST; R101 was never set; DM100
                    // holds 7.
                    Assert.Equal("1 0 7", terminal.Send("MBR"));
                }
            }
            finally
            {
                Helpers.Stop(plc);
                if (device != null) device.Stop();
            }
        }

        [Fact]
        public void KV3000OpensRelaysAndRelaysAgainAfterStopAndStart()
        {
            TcpListener device = Device.Serve(18712, new Device().ServeHostLink);
            using (SerialLine line = new SerialLine(18712))
            {
                KV3000 plc = new KV3000 { ComPort = line.Path, ListenPortNo = 18711 };
                try
                {
                    plc.Start();
                    using (Terminal terminal = new Terminal(18711))
                    {
                        Assert.Equal("OK", terminal.Send("WRS DM0 2 5 6"));
                        Assert.Equal("5 6", terminal.Send("RDS DM0 2"));
                    }
                    Helpers.Stop(plc);
                    // The status must be back at Idle before Start is called again on the same
                    // listen port.
                    Assert.True(Helpers.Until(() => plc.PlcStatus == Plc.Status.Idle));

                    plc.Start();
                    using (Terminal terminal = new Terminal(18711))
                    {
                        // DM1 still holds 6, because the device memory outlives the PLC's stop.
                        Assert.Equal("6", terminal.Send("RD DM1"));
                    }
                }
                finally
                {
                    Helpers.Stop(plc);
                    device.Stop();
                }
            }
        }

        [Fact]
        public void KV3000KeepsRetryingASilentDeviceUntilItAnswers()
        {
            // This listener's accepted connection gets no reader at first, so requests through the
            // tty go unanswered.
            TcpListener silent = new TcpListener(IPAddress.Loopback, 18722);
            silent.Start();
            // SerialLine's socat connects to 18722, which lets the AcceptTcpClient below return.
            using (SerialLine line = new SerialLine(18722))
            using (TcpClient deviceEnd = silent.AcceptTcpClient())
            {
                KV3000 plc = new KV3000 { ComPort = line.Path, ListenPortNo = 18721, RetryTime = 0.2 };
                try
                {
                    plc.Start();
                    Assert.True(Helpers.Until(() => plc.PlcStatus == Plc.Status.ConnectingToPlc));
                    Thread.Sleep(3000);
                    // After 3 s of silence the status must still be ConnectingToPlc.
                    Assert.Equal(Plc.Status.ConnectingToPlc, plc.PlcStatus);

                    // A host link server starts on the same connection, so the device begins to
                    // answer the PLC's retries.
                    new Thread(() => new Device().ServeHostLink(deviceEnd.GetStream())) { IsBackground = true }.Start();
                    using (Terminal terminal = new Terminal(18721))
                    {
                        // DM0 was never written, and the device reads any unknown key as 0.
                        Assert.Equal("0", terminal.Send("RD DM0"));
                    }
                }
                finally
                {
                    Helpers.Stop(plc);
                    silent.Stop();
                }
            }
        }

        [Fact]
        public void KV10TurnsTerminalCommandsIntoHostLinkCommands()
        {
            TcpListener device = Device.Serve(18732, new Device().ServeHostLink);
            using (SerialLine line = new SerialLine(18732))
            {
                KV10 plc = new KV10 { ComPort = line.Path, ListenPortNo = 18731 };
                plc.Start();
                try
                {
                    using (Terminal terminal = new Terminal(18731))
                    {
                        Assert.Equal("OK", terminal.Send("WR DM0 5"));
                        Assert.Equal("OK", terminal.Send("WRS DM1.H 2 00FF 0010"));
                        // DM0 is 5, and the hex write set DM1 to 255 and DM2 to 16.
                        Assert.Equal("5 255 16", terminal.Send("RDS DM0 3"));
                        Assert.Equal("00FF 0010", terminal.Send("RDS DM1.H 2"));
                        Assert.Equal("OK", terminal.Send("MWS DM0 DM2"));
                        // MWR lists DM0 and DM2 in MWS order.
                        Assert.Equal("5 16", terminal.Send("MWR"));

                        Assert.Equal("OK", terminal.Send("ST R100"));
                        Assert.Equal("OK", terminal.Send("ST R101"));
                        Assert.Equal("OK", terminal.Send("RS R101"));
                        Assert.Equal("OK", terminal.Send("MBS R100 R101"));
                        // R101 was set and then reset, so only R100 reads 1.
                        Assert.Equal("1 0", terminal.Send("MBR"));

                        Assert.Equal("OK", terminal.Send("M0"));
                        // ?M reports the state that M0 and M1 set.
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
         * A terminal that stays silent past the 30 s receive timeout is let go, and its last command
         * is not sent again.
         */
        [Fact]
        public void ASilentTerminalIsLetGoAfterTheReceiveTimeout()
        {
            TcpListener device = Device.Serve(18802, new Device().ServeHostLink);
            using (SerialLine line = new SerialLine(18802))
            {
                // The first PLC has only a listen port, the second reaches the device over TCP,
                // and the third reaches it over the tty; all three must answer the WR with OK.
                Plc[] plcs = {
                    new KV5000Demo { ListenPortNo = 18801 },
                    new KV5000 { PlcHost = "127.0.0.1", PlcPortNo = 18802, ListenPortNo = 18803 },
                    new KV3000 { ComPort = line.Path, ListenPortNo = 18804 },
                };
                List<Terminal> terminals = new List<Terminal>();
                try
                {
                    foreach (Plc plc in plcs)
                    {
                        plc.Start();
                        terminals.Add(new Terminal(plc.ListenPortNo));
                        // Each terminal sends one command first, so its connection is in use
                        // before the silence starts.
                        Assert.Equal("OK", terminals[terminals.Count - 1].Send("WR DM0 1"));
                    }
                    // 31 s passes the 30 s receive timeout.
                    Thread.Sleep(31000);
                    foreach (Terminal terminal in terminals)
                    {
                        // ReadLine gives null at the end of the stream, so the PLC closed the
                        // connection and sent nothing more; an open but silent connection would
                        // instead fail after the Terminal's 15 s ReceiveTimeout.
                        Assert.Null(terminal.Read());
                    }
                }
                finally
                {
                    terminals.ForEach(terminal => terminal.Dispose());
                    foreach (Plc plc in plcs)
                    {
                        Helpers.Stop(plc);
                    }
                    device.Stop();
                }
            }
        }

        [Fact]
        public void ATerminalThatLeavesBeforeItsAnswerLeavesThePlcServing()
        {
            // Every answer waits 500 ms, so a terminal that leaves after 200 ms is gone before its
            // answer is written.
            TcpListener device = Device.Serve(18812, new Device { Delay = 500 }.ServeHostLink);
            TcpListener fxDevice = Device.Serve(18813, new Device { Delay = 500 }.ServeComputerLink);
            using (SerialLine line = new SerialLine(18812))
            using (SerialLine fxLine = new SerialLine(18813))
            {
                // One PLC reaches the host link device over TCP, one reaches the same device
                // through a tty, and the FX3U uses the computer link device; Device.Serve runs
                // each connection on its own thread.
                Plc[] plcs = {
                    new KV5000 { PlcHost = "127.0.0.1", PlcPortNo = 18812, ListenPortNo = 18811 },
                    new KV3000 { ComPort = line.Path, ListenPortNo = 18814 },
                    new MELSEC.FX3U { ComPort = fxLine.Path, ListenPortNo = 18815 },
                };
                try
                {
                    foreach (Plc plc in plcs)
                    {
                        plc.Start();
                        // Leave sends WR and then resets the connection 200 ms later, before the
                        // delayed answer.
                        new Terminal(plc.ListenPortNo).Leave("WR D0 1");
                        using (Terminal terminal = new Terminal(plc.ListenPortNo))
                        {
                            // A new terminal on the same port must still get an answer, so the PLC
                            // kept serving after the first terminal left.
                            Assert.Equal("OK", terminal.Send("WR D0 2"));
                        }
                    }
                }
                finally
                {
                    foreach (Plc plc in plcs)
                    {
                        Helpers.Stop(plc);
                    }
                    device.Stop();
                    fxDevice.Stop();
                }
            }
        }
    }
}
