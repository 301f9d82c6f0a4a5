// Stand-in for the sign-monitor server the player reports to over UDP. It listens on 127.0.0.1, assigns machine
// ids to signs that register, answers heartbeats, sends the server requests typed on its standard input and keeps
// what the signs send back (device info, status, configuration, ...) as files, using SignMonitorCommon's packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;
using SignMonitorCommon;
using static SignMonitorCommon.SignMonitorMessagePackets;

namespace SignMonitorServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 51645, clientPort = 51646;
            string dir = "signmonitor-data";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--client-port": clientPort = int.Parse(args[i + 1]); break;
                    case "--dir": dir = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine("usage: SignMonitorServer [--port 51645] [--client-port 51646] [--dir signmonitor-data]");
                        return 2;
                }
            }

            var server = new SignServer(port, clientPort, dir);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            server.Start();
            new Thread(() => server.ReadCommands(Console.In)) { IsBackground = true }.Start();
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }

    public class SignServer
    {
        private class Sign
        {
            public int MachineId;
            public string HardwareId;
            public IPEndPoint Endpoint;
            public bool Registered;
            public DateTime LastSeen;
        }

        // commands without payload and the request each sends
        private static readonly Dictionary<string, ServerMessageType> Requests = new Dictionary<string, ServerMessageType>
        {
            { "status", ServerMessageType.StatusRequest },
            { "config", ServerMessageType.ConfigRequest },
            { "assemblies", ServerMessageType.AssemblyRequest },
            { "deploy", ServerMessageType.NudgeDeploymentRequest },
            { "screenshot", ServerMessageType.NudgeScreenshotRequest },
            { "restart", ServerMessageType.RestartAppRequest },
            { "terminate", ServerMessageType.TerminateAppRequest },
            { "flush", ServerMessageType.FlushContentCacheRequest },
            { "logs", ServerMessageType.NudgeUploadLogsRequest },
            { "upload-status", ServerMessageType.NudgeUploadStatusRequest },
            { "profile", ServerMessageType.ProfileStatusRequest },
            { "kiosk", ServerMessageType.GetKioskModeRequest },
            { "plugins", ServerMessageType.PluginListRequest },
        };

        // commands that send a file (or on/off) as payload
        private static readonly Dictionary<string, ServerMessageType> PayloadRequests = new Dictionary<string, ServerMessageType>
        {
            { "set-config", ServerMessageType.SetConfigRequest },
            { "set-profile", ServerMessageType.SetProfileStatusRequest },
            { "set-plugins", ServerMessageType.SetPluginListRequest },
            { "set-kiosk", ServerMessageType.SetKioskModeRequest },
        };

        private readonly int _ClientPort;
        private readonly string _Directory;
        private readonly UdpClient _Socket;
        private readonly ServerMessageHandler _Handler = new ServerMessageHandler();
        private readonly FragmentSequencer _Sequencer = new FragmentSequencer();
        private readonly Dictionary<int, Sign> _Signs = new Dictionary<int, Sign>();
        private readonly List<string> _Pending = new List<string>();
        private readonly object _Lock = new object();
        private Thread _ReceiveThread;
        private volatile bool _Stopping;
        private uint _Sequence;
        private uint _Transaction;

        public SignServer(int port, int clientPort, string directory)
        {
            _ClientPort = clientPort;
            _Directory = directory;
            _Socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));

            _Handler.NeedIdRequestDelegate += OnNeedId;
            _Handler.SetIdResponseDelegate += OnIdAssigned;
            _Handler.AliveStatusDelegate += OnHeartbeat;
            _Handler.AliveStatusRequestDelegate += OnHeartbeatRequest;
            _Handler.StatusResponseDelegate += info => OnPayload(info, "Status.xml");
            _Handler.ConfigResponseDelegate += info => OnPayload(info, "SystemConfig.xml");
            _Handler.AssemblyResponseDelegate += info => OnPayload(info, "Assemblies.xml");
            _Handler.ProfileStatusResponseDelegate += info => OnPayload(info, "ProfileStatus.xml");
            _Handler.GetPluginListResponseDelegate += info => OnPayload(info, "PluginList.xml");
            _Handler.SetConfigResponseDelegate += OnAck;
            _Handler.NudgeDeploymentResponseDelegate += OnAck;
            _Handler.NudgeScreenshotResponseDelegate += OnAck;
            _Handler.RestartAppResponseDelegate += OnAck;
            _Handler.TerminateAppResponseDelegate += OnAck;
            _Handler.FlushContentCacheResponseDelegate += OnAck;
            _Handler.NudgeUploadLogsResponseDelegate += OnAck;
            _Handler.NudgeUploadStatusResponseDelegate += OnAck;
            _Handler.SetProfileStatusResponseDelegate += OnAck;
            _Handler.GetKioskModeResponseDelegate += OnAck;
            _Handler.SetKioskModeResponseDelegate += OnAck;
            _Handler.SetPluginListResponseDelegate += OnAck;
            _Handler.InvalidMessageDelegate += (data, length, sender) =>
                Log("unknown message type {0} ({1} bytes) from {2}", BitConverter.ToInt32(data, 0), length, sender);
        }

        public void Start()
        {
            Log("listening on {0}, sending requests to port {1}, files in {2}", _Socket.Client.LocalEndPoint,
                _ClientPort == 0 ? "of the sender" : _ClientPort.ToString(), Path.GetFullPath(_Directory));
            _ReceiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "SignMonitorServer receive" };
            _ReceiveThread.Start();
        }

        public void Stop()
        {
            _Stopping = true;
            _Socket.Close();
        }

        private void ReceiveLoop()
        {
            while (!_Stopping)
            {
                try
                {
                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = _Socket.Receive(ref sender);
                    _Handler.HandleIncomingMessage(data, data.Length, sender);
                }
                catch (SocketException e)
                {
                    if (!_Stopping) Log("receive failed: {0}", e.Message);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        #region Commands

        public void ReadCommands(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length > 0) Command(line);
            }
        }

        /// <summary>
        /// Sends the command to every registered sign; before any sign has registered it waits for the first one.
        /// </summary>
        public void Command(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string name = parts[0].ToLowerInvariant();
            if (name == "signs")
            {
                lock (_Lock)
                {
                    foreach (var sign in _Signs.Values)
                        Log("sign {0}: hardware {1}, {2}, last seen {3:HH:mm:ss}", sign.MachineId, sign.HardwareId, sign.Endpoint, sign.LastSeen);
                }
                return;
            }
            if (!Requests.ContainsKey(name) && !PayloadRequests.ContainsKey(name))
            {
                Log("commands: signs, {0}, {1} FILE|on|off", string.Join(", ", Requests.Keys), string.Join(" FILE, ", PayloadRequests.Keys));
                return;
            }

            List<Sign> targets;
            lock (_Lock)
            {
                targets = _Signs.Values.Where(s => s.Registered).ToList();
                if (targets.Count == 0)
                {
                    _Pending.Add(line);
                    Log("no sign registered yet; '{0}' is sent when one registers", line);
                    return;
                }
            }
            foreach (var sign in targets)
                Send(sign, name, parts.Length > 1 ? parts[1].Trim() : null);
        }

        private void Send(Sign sign, string name, string argument)
        {
            ServerMessageType type;
            if (Requests.TryGetValue(name, out type))
            {
                var request = new SignRequest
                {
                    RequestType = (int)type, AssignedMachineId = sign.MachineId,
                    SequenceNumber = NextSequence(), TransactionId = NextTransaction()
                };
                SendTo(SerializeMsgHdr(request), sign.Endpoint);
                Log("sign {0}: {1} sent", sign.MachineId, type);
                return;
            }

            type = PayloadRequests[name];
            byte[] payload;
            if (type == ServerMessageType.SetKioskModeRequest)
                payload = BitConverter.GetBytes(argument == "on");
            else if (argument != null && File.Exists(argument))
                payload = File.ReadAllBytes(argument);
            else
            {
                Log("{0}: file '{1}' not found", name, argument);
                return;
            }
            if (payload.Length == 0)
            {
                Log("{0}: '{1}' is empty", name, argument);
                return;
            }

            uint maxFragment;
            var fragments = FragmentSequencer.CreateFragments(payload.Length, out maxFragment);
            var header = new SignPayloadRequest
            {
                RequestType = (int)type, AssignedMachineId = sign.MachineId, TransactionId = NextTransaction(),
                MaxPayloadFragmentSize = maxFragment, TotalPayloadSize = (uint)payload.Length, TotalPackets = (uint)fragments.Length
            };
            foreach (var fragment in fragments)
            {
                header.SequenceNumber = NextSequence();
                header.PacketIndex = fragment.PacketIndex;
                SendTo(SerializeMsgPartPayload(header, payload, (int)fragment.StartIndex, (int)fragment.FragmentLength), sign.Endpoint);
            }
            Log("sign {0}: {1} sent ({2} bytes in {3} packets)", sign.MachineId, type, payload.Length, fragments.Length);
        }

        #endregion

        #region Sign messages

        private bool OnNeedId(SignMonitorPacket<NeedIdRequest> info)
        {
            string hardwareId = BitConverter.ToString(info.SignMessage.HardwareMachineId).Replace("-", "").ToLowerInvariant();
            Sign sign;
            lock (_Lock)
            {
                sign = _Signs.Values.FirstOrDefault(s => s.HardwareId == hardwareId);
                if (sign == null)
                {
                    sign = new Sign { MachineId = _Signs.Count + 1, HardwareId = hardwareId };
                    _Signs.Add(sign.MachineId, sign);
                }
                sign.Endpoint = ListenerOf(info.SenderEndpoint);
                sign.LastSeen = DateTime.Now;
            }
            Log("sign {0}: id requested by hardware {1}, platform {2}", sign.MachineId, hardwareId, (PlatformType)info.SignMessage.PlatformTypeID);

            var reply = new SignRequest
            {
                RequestType = (int)ServerMessageType.SetIdRequest, AssignedMachineId = sign.MachineId,
                SequenceNumber = NextSequence(), TransactionId = info.SignMessage.TransactionId
            };
            SendTo(SerializeMsgHdr(reply), sign.Endpoint);
            return true;
        }

        private bool OnIdAssigned(SignMonitorPacket<SignPayloadResponse> info)
        {
            if (!_Sequencer.CompletePacket(info)) return true;

            Sign sign = Find(info.SignMessage.AssignedMachineId, info.SenderEndpoint);
            if (sign == null) return true;
            Save(sign, "DeviceInfo.xml", info.SignMessagePayload);
            List<string> pending;
            lock (_Lock)
            {
                sign.Registered = true;
                pending = new List<string>(_Pending);
                _Pending.Clear();
            }
            Log("sign {0}: registered", sign.MachineId);
            foreach (var line in pending)
                Command(line);
            return true;
        }

        private bool OnHeartbeat(SignMonitorPacket<Heartbeat> info)
        {
            Find(info.SignMessage.AssignedMachineId, info.SenderEndpoint);
            return true;
        }

        private bool OnHeartbeatRequest(SignMonitorPacket<HeartbeatWithRequest> info)
        {
            // A sign this server does not know gets no answer, so it registers again.
            Sign sign = Find(info.SignMessage.AssignedMachineId, info.SenderEndpoint);
            if (sign == null) return true;

            var reply = new HeartbeatResponse
            {
                ResponseType = (int)ServerMessageType.HeartbeatResponse, AssignedMachineId = sign.MachineId,
                SequenceNumber = NextSequence(), TransactionId = info.SignMessage.TransactionId, ResponseCode = SUCCESS
            };
            SendTo(SerializeMsgHdr(reply), sign.Endpoint);
            return true;
        }

        private bool OnPayload(SignMonitorPacket<SignPayloadResponse> info, string fileName)
        {
            if (!_Sequencer.CompletePacket(info)) return true;

            Sign sign = Find(info.SignMessage.AssignedMachineId, info.SenderEndpoint);
            if (sign == null) return true;
            var type = (ClientMessageType)info.SignMessage.ResponseType;
            if (info.SignMessage.ResponseCode != SUCCESS)
            {
                Log("sign {0}: {1} failed", sign.MachineId, type);
                return true;
            }
            Save(sign, fileName, info.SignMessagePayload);

            if (type == ClientMessageType.StatusResponse)
            {
                // the status holds the drive list and the signage status as XML documents of their own
                using (var stream = new MemoryStream(info.SignMessagePayload))
                {
                    var status = (ClientStatus)new XmlSerializer(typeof(ClientStatus), new XmlRootAttribute("ClientStatus")).Deserialize(stream);
                    Save(sign, "ClientDrives.xml", status.DiskInfo);
                    Save(sign, "SignageStatus.xml", status.SignStatus);
                }
            }
            return true;
        }

        private bool OnAck(SignMonitorPacket<SignResponse> info)
        {
            Sign sign = Find(info.SignMessage.AssignedMachineId, info.SenderEndpoint);
            Log("sign {0}: {1}, code {2}", sign?.MachineId ?? info.SignMessage.AssignedMachineId,
                (ClientMessageType)info.SignMessage.ResponseType, info.SignMessage.ResponseCode);
            return true;
        }

        #endregion

        private Sign Find(int machineId, IPEndPoint sender)
        {
            lock (_Lock)
            {
                Sign sign;
                if (!_Signs.TryGetValue(machineId, out sign)) return null;
                sign.Endpoint = ListenerOf(sender);
                sign.LastSeen = DateTime.Now;
                return sign;
            }
        }

        /// <summary>
        /// A sign sends to a server on this machine from a short-lived socket, so requests go to its listening port.
        /// </summary>
        private IPEndPoint ListenerOf(IPEndPoint sender)
        {
            return _ClientPort == 0 ? sender : new IPEndPoint(sender.Address, _ClientPort);
        }

        private void Save(Sign sign, string fileName, byte[] data)
        {
            if (data == null) return;
            string folder = Path.Combine(_Directory, sign.MachineId.ToString());
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, fileName);
            File.WriteAllBytes(path, data);
            Log("sign {0}: {1} bytes written to {2}", sign.MachineId, data.Length, path);
        }

        private void SendTo(byte[] data, IPEndPoint endpoint)
        {
            try
            {
                _Socket.Send(data, data.Length, endpoint);
            }
            catch (Exception e)
            {
                Log("send to {0} failed: {1}", endpoint, e.Message);
            }
        }

        private uint NextSequence()
        {
            return Interlocked.Increment(ref _Sequence);
        }

        private uint NextTransaction()
        {
            return Interlocked.Increment(ref _Transaction);
        }

        private static void Log(string format, params object[] args)
        {
            Console.WriteLine("[{0:HH:mm:ss}] {1}", DateTime.Now, string.Format(format, args));
        }
    }
}
