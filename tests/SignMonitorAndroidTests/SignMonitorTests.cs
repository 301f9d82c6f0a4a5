/*
 * Tests the sign monitor side of the player: its saved configuration, the UDP exchange between a
 * ClientCommandListener and a monitoring server, the drive status it reports, and the web services
 * handler that uploads logs, status and screenshots and tests a connection. The UDP tests bind a
 * loopback UdpClient as the server and pick a free client port. They decode the listener's packets
 * with ServerMessageHandler and FragmentSequencer until a fragmented payload is whole. The web
 * tests start a content server on a temporary folder and make it fail by putting a file where it
 * needs a folder. Each test works in its own new folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RENRORIX.Contracts;
using SignMonitor;
using SignMonitorCommon;
using Xunit;
using static SignMonitorCommon.SignMonitorMessagePackets;

namespace RENRORIX.Tests.SignMonitorAndroidTests
{
    // The handlers' SystemConfig sets the root directory, a static field that the log tests read too.
    [Collection("SystemConfig")]
    public class SignMonitorTests
    {
        [Fact]
        public void SavedConfigurationIsReadBackWithPresetsAndUploadTimes()
        {
            string dir = NewFolder();

            // A missing file is replaced by the default configuration.
            var config = new SignMonitorConfig();
            config.ReadConfig(dir, GameInterface.SignMonitorConfigName);
            Assert.True(File.Exists(Path.Combine(dir, GameInterface.SignMonitorConfigName)));
            Assert.True(config.IsDefaultConfiguration);
            Assert.False(config.Configuration.MonitoringEnabled);

            // Changes are made on the same object, and Save writes them to the folder and name
            // that ReadConfig was given.
            config.Configuration.MonitoringEnabled = true;
            config.Configuration.ServerAddress = "127.0.0.1";
            config.Configuration.ClientSourcePort = "51646";
            config.Configuration.LastLogUploadTime = new DateTime(2024, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            config.Configuration.ConnectionPresets.Add(new MonitorConnectionPreset { FriendlyName = "Local", ServerAddress = "127.0.0.1", ServerPort = "51645" });
            config.Save();

            // A fresh object reads the saved file, so every value asserted below has gone through
            // the file.
            var read = new SignMonitorConfig();
            read.ReadConfig(dir, GameInterface.SignMonitorConfigName);
            Assert.False(read.IsDefaultConfiguration);
            Assert.True(read.Configuration.MonitoringEnabled);
            Assert.Equal("127.0.0.1", read.Configuration.ServerAddress);
            // ServerPort is not set above, yet it is expected to read back as 51645.
            Assert.Equal("51645", read.Configuration.ServerPort);
            Assert.Equal("51646", read.Configuration.ClientSourcePort);
            // DateTime equality compares ticks only, so this checks that the upload time survives
            // the file to the tick.
            Assert.Equal(config.Configuration.LastLogUploadTime, read.Configuration.LastLogUploadTime);
            var preset = Assert.Single(read.Configuration.ConnectionPresets);
            Assert.Equal("Local", preset.FriendlyName);
            Assert.Equal("51645", preset.ServerPort);
        }

        [Fact]
        public void SignRegistersWithTheServerAndSendsItsDeviceInfo()
        {
            // Port 0 lets the system pick a free port; the five-second receive timeout makes
            // Receive throw instead of waiting forever if the sign sends nothing.
            using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
            int serverPort = ((IPEndPoint)server.Client.LocalEndPoint).Port;
            int clientPort;
            // This socket is bound only to learn a free port and is closed at once, so the
            // listener can bind that port.
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                clientPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;

            var services = new RENRORIXServiceContainer(null);
            services.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            // The listener sends to the server's port and receives on the client port; the
            // platform id is carried in its requests.
            var listener = new ClientCommandListener(services, "127.0.0.1", (ushort)serverPort, IPAddress.Loopback, (ushort)clientPort,
                (uint)PlatformType.Linux_RENRORIX);
            try
            {
                // The hardware id is set before the first request so that the NeedIdRequest
                // carries it.
                listener.MessageHandler.HardwareMachineId = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                // With this wiring, the test expects the listener to answer a SetIdRequest by
                // sending its device info.
                listener.MessageHandler.SetIdRequestDelegate += listener.SendAssignIdResponse;

                listener.SendNeedIdRequest();
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] data = server.Receive(ref from);
                // A NeedIdRequest is expected to be exactly 36 bytes, with no id assigned yet (-1)
                // and the hardware id set above in the first 8 bytes of its field.
                Assert.Equal(36, data.Length);
                var needId = DeserializeMsgHdr<NeedIdRequest>(data, data.Length);
                Assert.Equal((int)ClientMessageType.NeedIdRequest, needId.RequestType);
                Assert.Equal(-1, needId.AssignedMachineId);
                Assert.Equal((uint)PlatformType.Linux_RENRORIX, needId.PlatformTypeID);
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, needId.HardwareMachineId.Take(8).ToArray());

                // The server assigns id 7; the sign keeps it and answers with its device info.
                var setId = new SignRequest { RequestType = (int)ServerMessageType.SetIdRequest, AssignedMachineId = 7, TransactionId = needId.TransactionId };
                // The reply carries the request's transaction id, which the answer must repeat.
                byte[] reply = SerializeMsgHdr(setId);
                server.Send(reply, reply.Length, new IPEndPoint(IPAddress.Loopback, clientPort));

                // This handler does the server's decoding; its SetIdResponseDelegate is called for
                // each SetIdResponse packet read in the loop below.
                var handler = new ServerMessageHandler();
                var sequencer = new FragmentSequencer();
                string deviceInfo = null;
                handler.SetIdResponseDelegate += info =>
                {
                    Assert.Equal(7, info.SignMessage.AssignedMachineId);
                    Assert.Equal(needId.TransactionId, info.SignMessage.TransactionId);
                    // The sequencer collects fragments, and only when it reports the payload whole
                    // is the payload decoded as UTF-8 text.
                    if (sequencer.CompletePacket(info))
                        deviceInfo = Encoding.UTF8.GetString(info.SignMessagePayload);
                    return true;
                };
                // Each Receive is bounded by the socket timeout, so a lost fragment ends the test
                // with a SocketException rather than an endless loop.
                while (deviceInfo == null)
                {
                    data = server.Receive(ref from);
                    handler.HandleIncomingMessage(data, data.Length, from);
                }
                // The listener must have kept the id the server assigned.
                Assert.Equal(7, listener.MessageHandler.AssignedMachineId);
                Assert.Contains("<ClientDeviceInfo", deviceInfo);
                Assert.Contains("<RoSerialNo>unknown</RoSerialNo>", deviceInfo);
            }
            finally
            {
                // Exit runs even when an assertion fails, so the listener does not outlive the
                // test.
                listener.Exit();
            }
        }

        [Fact]
        public void EachRequestTheListenerServesIsAnswered()
        {
            using var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)) { Client = { ReceiveTimeout = 5000 } };
            int clientPort;
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                clientPort = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            var services = new RENRORIXServiceContainer(null);
            services.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            // The listener is pointed at the test server's port and receives on the free client
            // port found above.
            var listener = new ClientCommandListener(services, "127.0.0.1", (ushort)((IPEndPoint)server.Client.LocalEndPoint).Port,
                IPAddress.Loopback, (ushort)clientPort, (uint)PlatformType.Linux_RENRORIX);
            try
            {
                // Terminate and restart end the process, so they are left out here.
                var requests = new[] { ServerMessageType.ConfigRequest, ServerMessageType.AssemblyRequest, ServerMessageType.PluginListRequest,
                    ServerMessageType.ProfileStatusRequest, ServerMessageType.NudgeDeploymentRequest, ServerMessageType.FlushContentCacheRequest,
                    ServerMessageType.NudgeUploadLogsRequest, ServerMessageType.NudgeUploadStatusRequest, ServerMessageType.NudgeScreenshotRequest };
                // Only the assembly list is decoded in full; every other response is checked by
                // its header alone.
                var handler = new ServerMessageHandler();
                var sequencer = new FragmentSequencer();
                string assemblies = null;
                handler.AssemblyResponseDelegate += info =>
                {
                    if (sequencer.CompletePacket(info))
                        assemblies = Encoding.UTF8.GetString(info.SignMessagePayload);
                    return true;
                };
                // Each request gets a new transaction id, 101 for the first and 109 for the ninth,
                // and its response must carry the same one.
                uint transaction = 100;
                foreach (var type in requests)
                {
                    byte[] request = SerializeMsgHdr(new SignRequest { RequestType = (int)type, TransactionId = ++transaction });
                    server.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, clientPort));
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = server.Receive(ref from);
                    var response = DeserializeMsgHdr<SignResponse>(reply, reply.Length);
                    // Each response type is expected to be its request type minus 500.
                    Assert.Equal((int)type - 500, response.ResponseType);
                    Assert.Equal(transaction, response.TransactionId);
                    if (type != ServerMessageType.AssemblyRequest) continue;
                    // The reply already read is the first fragment of the assembly list, so it
                    // goes to the handler before more packets are read.
                    handler.HandleIncomingMessage(reply, reply.Length, from);
                    while (assemblies == null)
                    {
                        reply = server.Receive(ref from);
                        handler.HandleIncomingMessage(reply, reply.Length, from);
                    }
                    // The program's own assemblies that are loaded are listed; the stand-ins are not.
                    Assert.Contains("<Name>SignMonitorAndroid</Name>", assemblies);
                    Assert.Contains("<Name>CommonShared</Name>", assemblies);
                    Assert.DoesNotContain("<Name>Mono.Android</Name>", assemblies);
                }
            }
            finally
            {
                listener.Exit();
            }
        }

        [Fact]
        public void EachDriveInTheStatusHasTheSizeOfItsOwnVolume()
        {
            var services = new RENRORIXServiceContainer(null);
            services.AddService(typeof(IMCPSystemEventNotify), new RENRORIXSystemEventNotify());
            // Only GetDriveInfo is called here; no UDP exchange is checked.
            var listener = new ClientCommandListener(services, "127.0.0.1", 51645, IPAddress.Loopback, 0, (uint)PlatformType.Linux_RENRORIX);
            try
            {
                // The report must have one entry for each mounted drive, in the same order as
                // DriveInfo.GetDrives.
                var mounted = DriveInfo.GetDrives();
                var reported = listener.GetDriveInfo().Drives;
                Assert.Equal(mounted.Length, reported.Count);
                // A mount such as /proc or /dev/shm is measured itself, not the volume it is mounted on.
                for (int i = 0; i < mounted.Length; i++)
                {
                    Assert.Equal(mounted[i].Name, reported[i].Name);
                    // Sizes are compared only for ready drives, because reading TotalSize of a
                    // drive that is not ready throws.
                    if (mounted[i].IsReady)
                        Assert.Equal(mounted[i].TotalSize, reported[i].TotalSize);
                }
            }
            finally
            {
                listener.Exit();
            }
        }

        /// <summary>
        /// Each call makes a folder with a unique name, so tests share no files.
        /// </summary>
        private static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "signmonitorandroidtests-" + Guid.NewGuid().ToString("N"))).FullName;

        private static WebServicesHandler Handler(string root, string hostname) => Handler(root, hostname, out _);

        /// <summary>
        /// Builds the handler on a SystemConfig rooted at the test folder with deployment id A. The
        /// config is returned so that a test can change it later, as the deployment id test does.
        /// </summary>
        private static WebServicesHandler Handler(string root, string hostname, out CommonShared.SystemConfig config)
        {
            config = new CommonShared.SystemConfig { RootDirectory = root, DeploymentId = "A" };
            config.ZalvatroServicesConnectionProperties.Hostname = hostname;
            config.ZalvatroServicesConnectionProperties.Company = "acme";
            config.ZalvatroServicesConnectionProperties.Username = "ann";
            config.ZalvatroServicesConnectionProperties.Password = "pw";
            return new WebServicesHandler(null, log4net.LogManager.GetLogger(typeof(SignMonitorTests)), config);
        }

        [Fact]
        public void LogsAreRecordedAsUploadedOnlyOnceTheUploadSucceeds()
        {
            string root = NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "Logs"));
            // A rotated player log is the file the upload should merge, send and then record.
            File.WriteAllText(Path.Combine(root, "Logs", "PlayerLog.txt.1"), "line one");
            string folder = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            // The server can't store the archive's logs, so the upload ends in an error.
            File.WriteAllText(Path.Combine(folder, "logs"), string.Empty);
            // The server's user is the handler's company and user name joined by a backslash, with
            // the same password.
            var server = RENRORIX.Tests.ServerTests.ContentServerFixture.StartServer(folder, "acme\\ann", "pw", out string baseUrl);
            try
            {
                var handler = Handler(root, baseUrl);
                string record = Path.Combine(root, "UploadedLogs", "LogFilesUploadedRecord.xml");
                // The merged file is removed once the upload has ended.
                string merged = Path.Combine(root, "UploadedLogs", "PlayerLog.txt");
                handler.UploadLogs("p1");
                // The test waits up to 20 seconds for the merged file to go, which marks the end
                // of the upload.
                Assert.True(SpinWait.SpinUntil(() => !File.Exists(merged), 20000));
                // After the failed upload, the record must not list the log.
                Assert.DoesNotContain("PlayerLog.txt.1", File.ReadAllText(record));

                // The next upload offers the file again.
                File.Delete(Path.Combine(folder, "logs"));
                // With the blocking file gone, the server can store logs, so the second upload
                // succeeds.
                handler.UploadLogs("p1");
                Assert.True(SpinWait.SpinUntil(() => !File.Exists(merged), 20000));
                Assert.Contains("PlayerLog.txt.1", File.ReadAllText(record));
                // The log was stored once, and only by the successful upload.
                Assert.Single(Directory.GetFiles(Path.Combine(folder, "logs"), "PlayerLog.txt", SearchOption.AllDirectories));
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void UploadFolderIsCleanedWhenTheRecordIsEmptyAndHasNoBackup()
        {
            string root = NewFolder();
            string uploads = Directory.CreateDirectory(Path.Combine(root, "UploadedLogs")).FullName;
            // An empty record file with no backup beside it, together with a leftover merged log,
            // is the state the handler must clear.
            File.WriteAllText(Path.Combine(uploads, "LogFilesUploadedRecord.xml"), string.Empty);
            File.WriteAllText(Path.Combine(uploads, "PlayerLog.txt"), "left from the last upload");

            // Nothing listens at the server address; the folder is cleaned before the connection is checked.
            Handler(root, "http://127.0.0.1:9/").UploadLogs("p1");

            Assert.False(File.Exists(Path.Combine(uploads, "PlayerLog.txt")));
        }

        [Fact]
        public void ANewDeploymentIdIsRegisteredAfterAFailedRegistration()
        {
            string root = NewFolder();
            string folder = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            var server = RENRORIX.Tests.ServerTests.ContentServerFixture.StartServer(folder, "acme\\ann", "pw", out string baseUrl);
            try
            {
                var handler = Handler(root, baseUrl, out var config);
                string profiles = Path.Combine(folder, "players", "profiles");
                // The first status upload registers the player, and its profile holds deployment
                // id A.
                handler.UploadStatus(new ContentManager.DataModel.SignageStatus { HostName = "p1" });
                Assert.Contains(">A<", File.ReadAllText(Path.Combine(profiles, "p1.xml")));

                // The deployment id changes while the server can't store players.
                config.DeploymentId = "B";
                // UpdateSystemConfigInfo makes the handler pick up the new id B from the config.
                handler.UpdateSystemConfigInfo();
                Directory.Delete(profiles, true);
                // A file in place of the profiles folder makes the server fail to store the
                // player, so registering B fails.
                File.WriteAllText(profiles, string.Empty);
                handler.UploadStatus(new ContentManager.DataModel.SignageStatus { HostName = "p1" });
                // With the file removed, the next upload must register B again instead of treating
                // it as done.
                File.Delete(profiles);

                handler.UploadStatus(new ContentManager.DataModel.SignageStatus { HostName = "p1" });
                Assert.Contains(">B<", File.ReadAllText(Path.Combine(profiles, "p1.xml")));
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void ScreenshotIsPostedToTheLoopbackServerWhenNoHostnameIsSet()
        {
            string root = NewFolder();
            string folder = Directory.CreateDirectory(Path.Combine(root, "server")).FullName;
            // Without a hostname the services are reached at http://127.0.0.1/ (port 80).
            var server = ContentServer.Program.Create(new ContentServer.ServerOptions { Folder = folder, User = "acme\\ann", Password = "pw" }, "http://127.0.0.1:80");
            server.StartAsync().GetAwaiter().GetResult();
            try
            {
                string shot = Path.Combine(root, "ScreenShot.png");
                // The content of the file is not checked; only one screenshot file has to arrive
                // at the server.
                File.WriteAllBytes(shot, new byte[] { 137, 80, 78, 71 });
                using (var stream = File.OpenRead(shot))
                    Handler(root, string.Empty).PostScreenshot("p1", stream, shot);

                Assert.Single(Directory.GetFiles(Path.Combine(folder, "players", "screenshots")));
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void TestConnectionShowsTheRefusalAndTheFailure()
        {
            string folder = NewFolder();
            var server = RENRORIX.Tests.ServerTests.ContentServerFixture.StartServer(folder, "acme\\ann", "pw", out string baseUrl);
            try
            {
                // The class is found by name in the sign monitor assembly and created with
                // nonPublic set, which also permits a non-public constructor.
                Type type = typeof(GameInterface).Assembly.GetType("SignMonitor.Menus.TestZalvaTroServicesConnection");
                string Test(string url, string password)
                {
                    object test = Activator.CreateInstance(type, true);
                    var answers = new System.Collections.Concurrent.BlockingCollection<string>();
                    var field = type.GetField("OnTestConnectionResponse");
                    // The response field is bound to the collection's Add, so each message the
                    // test reports is queued for Take.
                    field.SetValue(test, Delegate.CreateDelegate(field.FieldType, answers, "Add"));
                    type.GetProperty("Company").SetValue(test, "acme");
                    type.GetProperty("UserName").SetValue(test, "ann");
                    type.GetProperty("Password").SetValue(test, password);
                    type.GetProperty("Url").SetValue(test, url);
                    type.GetMethod("StartTestConnection").Invoke(test, null);
                    // The first message must be the testing notice; the second, awaited for up to
                    // 10 seconds, is the result.
                    Assert.Equal("Testing Connection...", answers.Take());
                    Assert.True(answers.TryTake(out string answer, 10000));
                    return answer;
                }

                Assert.Equal("success", Test(baseUrl, "pw"));
                // A wrong password must produce the refusal text rather than a failure.
                Assert.Equal("Invalid company, user name or password.", Test(baseUrl, "nope"));
                // Nothing listens on the port the server has left: the failure is shown.
                server.StopAsync().GetAwaiter().GetResult();
                Assert.NotEqual("success", Test(baseUrl, "pw"));
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
