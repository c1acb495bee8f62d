/*
 * Stand-in for the PLC hardware (KEYENCE KV host link, MELSEC FX computer link format 4, MELSEC
 * MC protocol 4C frame format 4). Not the real device: a device memory on 127.0.0.1 that answers
 * each read with what was written.
 *
 * mono PlcDevice.exe HOSTLINK_PORT [FX_PORT [Q_PORT]]
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PlcDevice
{
    public class Device
    {
        const char STX = (char)0x02, ETX = (char)0x03, ENQ = (char)0x05, ACK = (char)0x06, NAK = (char)0x15;

        /// <summary>
        /// Values are kept as plain ints with no 16-bit limit, so a host link write of -1 reads
        /// back as -1 here, while a PLC's data memory holds 16-bit words.
        /// </summary>
        IDictionary<string, int> memory = new Dictionary<string, int>();
        public int Delay;   // milliseconds before each answer: a slow device
        string[] monitoringBitDevices = new string[0];
        string[] monitoringWordDevices = new string[0];

        public Device()
        {
            memory["M8000"] = 1;    // RUN
        }

        public static void Main(string[] args)
        {
            Device device = new Device();
            Serve(int.Parse(args[0]), device.ServeHostLink);
            if (args.Length > 1)
            {
                Serve(int.Parse(args[1]), device.ServeComputerLink);
            }
            if (args.Length > 2)
            {
                Serve(int.Parse(args[2]), device.ServeMcProtocol);
            }
            Console.WriteLine("PLC stand-in on 127.0.0.1:" + string.Join(", ", args));
            Thread.Sleep(Timeout.Infinite);
        }

        public static TcpListener Serve(int port, Action<Stream> session)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            StartThread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        StartThread(() => { using (client) session(client.GetStream()); });
                    }
                }
                catch (Exception) { }   // the listener was stopped
            });
            return listener;
        }

        static void StartThread(ThreadStart routine)
        {
            new Thread(routine) { IsBackground = true }.Start();
        }

        /*
         * Reads lines ending with the given char, NUL (a serial break) and CR/LF left out.
         */
        public static IEnumerable<string> Lines(Stream stream, char end)
        {
            StringBuilder line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                if (b == end)
                {
                    yield return line.ToString();
                    line.Clear();
                }
                else if (b != 0 && b != '\r' && b != '\n')
                {
                    line.Append((char)b);
                }
            }
        }

        void Write(Stream stream, string answer)
        {
            Thread.Sleep(Delay);
            byte[] bytes = Encoding.ASCII.GetBytes(answer + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        #region KEYENCE host link
        public void ServeHostLink(Stream stream)
        {
            foreach (string line in Lines(stream, '\r'))
            {
                Write(stream, HostLink(line));
            }
        }

        public string HostLink(string command)
        {
            string[] e = command.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            lock (this)
            {
                switch (e.Length == 0 ? "" : e[0])
                {
                    case "CR": return "CC";
                    case "CQ": return "CF";
                    case "SP": return "OK";
                    case "?M": return memory["M8000"].ToString();
                    case "M0":
                    case "M1":
                        memory["M8000"] = e[0] == "M1" ? 1 : 0;
                        return "OK";
                    case "RD": return Read(e[1], 1);
                    case "RDS": return Read(e[1], int.Parse(e[2]));
                    case "WR":
                    case "WS":
                        return WriteValues(e[1], e.Skip(2).Take(1));
                    case "WRS": return WriteValues(e[1], e.Skip(3).Take(int.Parse(e[2])));
                    case "ST":
                    case "RS":
                        memory[KeyForName(e[1], 0)] = e[0] == "ST" ? 1 : 0;
                        return "OK";
                    case "MBS":
                        monitoringBitDevices = e.Skip(1).ToArray();
                        return "OK";
                    case "MWS":
                        monitoringWordDevices = e.Skip(1).ToArray();
                        return "OK";
                    case "MBR": return string.Join(" ", monitoringBitDevices.Select(d => Read(d, 1)));
                    case "MWR": return string.Join(" ", monitoringWordDevices.Select(d => Read(d, 1)));
                    default: return "E1";
                }
            }
        }

        /*
         * R100 and 100 name one relay, DM0100 and DM100 one data memory; a ".H" suffix is hex.
         */
        string KeyForName(string name, int offset)
        {
            Match m = Regex.Match(name.ToUpper(), @"\A([A-Z]*)(\d+)");
            string suffix = m.Groups[1].Value == "" ? "R" : m.Groups[1].Value;
            return suffix + (int.Parse(m.Groups[2].Value) + offset);
        }

        int ValueForKey(string key)
        {
            return memory.ContainsKey(key) ? memory[key] : 0;
        }

        string Read(string name, int count)
        {
            string format = name.EndsWith(".H") ? "X4" : "";
            return string.Join(" ", Enumerable.Range(0, count).Select(i => ValueForKey(KeyForName(name, i)).ToString(format)));
        }

        string WriteValues(string name, IEnumerable<string> values)
        {
            int fromBase = name.EndsWith(".H") ? 16 : 10;
            int i = 0;
            foreach (string value in values)
            {
                memory[KeyForName(name, i++)] = Convert.ToInt32(value, fromBase);
            }
            return "OK";
        }
        #endregion

        #region MELSEC FX computer link, format 4
        public void ServeComputerLink(Stream stream)
        {
            foreach (string line in Lines(stream, '\n'))
            {
                // ACK and NAK lines from the computer are taken and not answered.
                if (line.Length > 0 && line[0] == ENQ)
                {
                    Write(stream, ComputerLink(line.Substring(1)));
                }
            }
        }

        /*
         * station(2) PC(2) command(2) wait(1) data sum(2)
         */
        public string ComputerLink(string frame)
        {
            string header = frame.Substring(0, 4);
            string body = frame.Substring(0, frame.Length - 2);
            if (Sum(body) != frame.Substring(body.Length))
            {
                return NAK + header + "02";     // sum error
            }
            string data = body.Substring(7);
            lock (this)
            {
                switch (body.Substring(4, 2))
                {
                    case "BR": return Reply(header, FxValues(data, v => v.ToString()));
                    case "WR": return Reply(header, FxValues(data, v => v.ToString("X4")));
                    case "BW":
                        return FxWrite(data, 1) ? ACK + header : NAK + header + "06";
                    case "WW":
                        return FxWrite(data, 4) ? ACK + header : NAK + header + "06";
                    case "RR":
                    case "RS":
                        memory["M8000"] = body.Substring(4, 2) == "RR" ? 1 : 0;
                        return ACK + header;
                    default:
                        return NAK + header + "06";     // character area error
                }
            }
        }

        static string Sum(string text)
        {
            return (text.Sum(c => (int)c) & 0xFF).ToString("X2");
        }

        static string Reply(string header, string text)
        {
            string body = header + text + ETX;
            return STX + body + Sum(body);
        }

        /*
         * A device is 5 chars: X and Y are numbered in octal, the others in decimal.
         */
        string FxKey(string device, int offset)
        {
            Match m = Regex.Match(device, @"\A([A-Z]+)(\d+)\z");
            string suffix = m.Groups[1].Value;
            int fromBase = suffix == "X" || suffix == "Y" ? 8 : 10;
            return suffix + (Convert.ToInt32(m.Groups[2].Value, fromBase) + offset);
        }

        string FxValues(string data, Func<int, string> format)
        {
            int count = Convert.ToInt32(data.Substring(5, 2), 16);
            return string.Concat(Enumerable.Range(0, count).Select(i => format(ValueForKey(FxKey(data.Substring(0, 5), i)))));
        }

        bool FxWrite(string data, int width)
        {
            int count = Convert.ToInt32(data.Substring(5, 2), 16);
            if (data.Length != 7 + count * width)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                memory[FxKey(data.Substring(0, 5), i)] = Convert.ToInt32(data.Substring(7 + i * width, width), 16);
            }
            return true;
        }
        #endregion

        #region MELSEC MC protocol, QnA-compatible 4C frame, format 4
        public void ServeMcProtocol(Stream stream)
        {
            foreach (string line in Lines(stream, '\n'))
            {
                if (line.Length > 0 && line[0] == ENQ)
                {
                    Write(stream, McProtocol(line.Substring(1)));
                }
            }
        }

        /*
         * F9 station(2) network(2) PC(2) self station(2) command(4) subcommand(4) device code(2)
         * device number(6) points(4, hex) data sum(2). Subcommand 0001 takes a char a bit, 0000 four
         * hex digits a word. X, Y, B, W, SB and SW are numbered in hex, the others in decimal.
         */
        public string McProtocol(string frame)
        {
            string header = frame.Substring(0, 10);
            try
            {
                string body = frame.Substring(0, frame.Length - 2);
                string code = body.Substring(18, 2).TrimEnd('*');
                bool hex = new string[] { "X", "Y", "B", "W", "SB", "SW" }.Contains(code);
                int number = Convert.ToInt32(body.Substring(20, 6), hex ? 16 : 10);
                int points = Convert.ToInt32(body.Substring(26, 4), 16);
                string data = body.Substring(30);
                int width = body.Substring(14, 4) == "0001" ? 1 : 4;
                string command = Sum(body) == frame.Substring(body.Length) ? body.Substring(10, 4) : "sum error";
                lock (this)
                {
                    if (command == "0401" && data.Length == 0)
                    {
                        return Reply(header, string.Concat(Enumerable.Range(0, points).Select(i => ValueForKey(code + (number + i)).ToString(width == 1 ? "" : "X4"))));
                    }
                    if (command == "1401" && data.Length == points * width)
                    {
                        for (int i = 0; i < points; i++)
                        {
                            memory[code + (number + i)] = Convert.ToInt32(data.Substring(i * width, width), 16);
                        }
                        return ACK + header;
                    }
                }
            }
            catch (FormatException) { }
            catch (ArgumentException) { }
            return NAK + header + "0050";    // the request is not understood
        }
        #endregion
    }
}
