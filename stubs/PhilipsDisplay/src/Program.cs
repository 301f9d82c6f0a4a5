// Stand-in for the Philips display's local SICP control service, reached over TCP. It listens on 127.0.0.1, reads
// the SICP packets written to it (size, control, group, command, data, XOR checksum), checks them and answers with
// an ACK reply, a NACK for a malformed packet or a NAV for a command it does not carry out. The LED colour it is
// told by "set LED control" (0xF3) is printed and written to a state file ("on RRGGBB" or "off"). For the sender's
// failure paths it can be told (option --answer, or a line on its standard input) to answer every packet with a NACK
// ("nack") or not at all ("none"); "ack" goes back to normal.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PhilipsDisplay
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5000;
            string stateFile = "philips-led.txt";
            string answer = "ack";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--state": stateFile = args[i + 1]; break;
                    case "--answer": answer = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: PhilipsDisplay [--port 5000] [--state philips-led.txt] [--answer ack|nack|none]");
                        return 2;
                }
            }

            var display = new Display(port, stateFile) { Answering = answer };
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            display.Start();
            Console.WriteLine("Philips display listening on 127.0.0.1:{0}", display.Port);
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    if (line.Trim() == "ack" || line.Trim() == "nack" || line.Trim() == "none")
                    {
                        display.Answering = line.Trim();
                        Console.WriteLine("answering {0}", display.Answering);
                    }
                }
            }) { IsBackground = true }.Start();
            stop.WaitOne();
            display.Stop();
            return 0;
        }
    }

    public class Display
    {
        public const byte Control = 0x01;
        public const byte SetLedControl = 0xF3;
        public const byte Ack = 0x06, Nack = 0x15, Nav = 0x18;

        private readonly TcpListener _Listener;
        private readonly string _StateFile;
        private readonly object _Lock = new object();

        public int Port => ((IPEndPoint)_Listener.LocalEndpoint).Port;

        // "ack" answers each packet as it should be; "nack" refuses every packet, "none" leaves it unanswered.
        public volatile string Answering = "ack";

        public Display(int port, string stateFile)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _StateFile = stateFile;
        }

        public void Start()
        {
            _Listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "PhilipsDisplay accept" }.Start();
        }

        public void Stop()
        {
            _Listener.Stop();
        }

        private void AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        // One packet after another until the sender closes the connection.
        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    byte[] packet;
                    while ((packet = ReadPacket(stream)) != null)
                    {
                        string answering = Answering;
                        if (answering != "ack")
                        {
                            Console.WriteLine("packet {0} {1}", BitConverter.ToString(packet), answering == "nack" ? "refused" : "left unanswered");
                            if (answering == "nack")
                                stream.Write(Reply(Nack), 0, 6);
                            continue;
                        }

                        byte[] reply = Answer(packet);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        // The first byte is the packet's whole length; null at the end of the stream.
        private static byte[] ReadPacket(Stream stream)
        {
            int size = stream.ReadByte();
            if (size < 0)
                return null;

            byte[] packet = new byte[Math.Max(size, 1)];
            packet[0] = (byte)size;
            int read = 1;
            while (read < packet.Length)
            {
                int n = stream.Read(packet, read, packet.Length - read);
                if (n <= 0)
                    return null;
                read += n;
            }

            return packet;
        }

        public byte[] Answer(byte[] packet)
        {
            if (packet.Length < 5 || packet[1] != Control || packet[packet.Length - 1] != CheckSum(packet))
            {
                Console.WriteLine("malformed packet {0}", BitConverter.ToString(packet));
                return Reply(Nack);
            }

            if (packet[3] != SetLedControl || packet.Length != 9)
            {
                Console.WriteLine("command {0:X2} not available", packet[3]);
                return Reply(Nav);
            }

            string state = packet[4] == 0 ? "off" : string.Format("on {0:X2}{1:X2}{2:X2}", packet[5], packet[6], packet[7]);
            lock (_Lock)
            {
                File.WriteAllText(_StateFile, state + Environment.NewLine);
            }
            Console.WriteLine("LED {0}", state);
            return Reply(Ack);
        }

        // Size, control, group, data 0x00, the response code, checksum.
        private static byte[] Reply(byte code)
        {
            byte[] reply = { 6, Control, 0, 0, code, 0 };
            reply[5] = CheckSum(reply);
            return reply;
        }

        // XOR of every byte but the last.
        private static byte CheckSum(byte[] data)
        {
            byte sum = 0;
            for (int i = 0; i < data.Length - 1; i++)
                sum ^= data[i];
            return sum;
        }
    }
}
