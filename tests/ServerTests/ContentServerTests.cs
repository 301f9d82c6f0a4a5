using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Common.DataManagement;
using CommonShared;
using ContentServer;
using Microsoft.AspNetCore.Builder;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Constants;
using RENRORIX.Engine;
using RENRORIX.RENRORIXDownload;
using RENRORIX.ScriptEngineLib;
using RENRORIX.Tests.RENRORIXDownloadTests;
using Xunit;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesClient.filetransfer;
using ZalvaTro.WebServicesShared;

namespace RENRORIX.Tests.ServerTests
{
    // The download part is started once per process here; this collection runs alone, after the others.
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class ContentServerCollection : ICollectionFixture<ContentServerFixture>
    {
        /// <summary>
        /// The test class names its collection by this constant, so it gets this collection's
        /// single ContentServerFixture instance.
        /// </summary>
        public const string Name = "Content server";
    }

    /// <summary>
    /// The content server on a free port serving a copy of its example folder, and the download part
    /// started as the player starts it, its main deployment taken from the example system config entry.
    /// </summary>
    public class ContentServerFixture : IDisposable
    {
        /// <summary>
        /// Company and user name are held in one string, split by a backslash. Tests that build
        /// credentials from parts pass "Acme" and "player" separately, with this same Password.
        /// </summary>
        public const string User = "Acme\\player";
        public const string Password = "pass word";

        /// <summary>
        /// Each run gets a new folder under the temp path, so copies and caches from another run
        /// are never picked up. File.Copy below relies on its files not existing yet.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "servertests-" + Guid.NewGuid().ToString("N"));
        public readonly WebApplication Server;
        public readonly string BaseUrl;
        public string ServerFolder => Path.Combine(Root, "server");
        public string Script => Path.Combine(Root, "scripts", "deploy1.xml");

        public ContentServerFixture()
        {
            // The logger is set only when none is set yet, so a logger installed earlier in the
            // process is kept.
            if (Logging.Logger == null)
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(ContentServerFixture)));
            Directory.CreateDirectory(Path.Combine(Root, "cache"));
            Directory.CreateDirectory(Path.Combine(Root, "scripts"));

            // The example folder, its content addresses moved to the server's port.
            string sample = Path.Combine(AppContext.BaseDirectory, "ServerTests", "Sample");
            // The example folder is served as a copy, so the tests can rewrite deployments and
            // content without touching the build output.
            foreach (string file in Directory.GetFiles(sample, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(ServerFolder, Path.GetRelativePath(sample, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            // The server is started before the deployment is rewritten, because BaseUrl, with its
            // port, is only known once the server listens.
            Server = StartServer(ServerFolder, null, null, out BaseUrl);
            string deployment = Path.Combine(ServerFolder, "deployments", "Acme", "Lobby.xml");
            File.WriteAllText(deployment, File.ReadAllText(deployment).Replace("http://127.0.0.1/", BaseUrl));

            // The data store and event system go into the container that is handed to the asset
            // manager further down.
            GlobalServicesHelper.InitServiceContainer(Logging.Logger);
            var services = GlobalServicesHelper.GlobalServiceContainer;
            services.AddService(typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            services.AddService(typeof(IMCPSystemEventNotify), GlobalServicesHelper.GlobalEventSystem);

            // The example entry as the system config handler hands it over; the entry names port 80.
            File.Copy(Path.Combine(sample, "SystemConfig.xml"), Path.Combine(Root, "SystemConfig.xml"));
            SystemConfig config = SystemConfig.Load(Root, "SystemConfig.xml");
            // The handler fills the main deployment store entry from the config. The next line
            // checks that entry exactly as written, still without the server's port.
            new SystemConfigHandler(config, GlobalServicesHelper.GlobalDataStore, GlobalServicesHelper.GlobalEventSystem, Logging.Logger).RedeployActiveDeployment();
            DeploymentStoreEntry entry = DeploymentStoreEntry.GetMainStoreEntry(GlobalServicesHelper.GlobalDataStore);
            Assert.Equal("http://127.0.0.1/deployments/?client=Acme&sign=Lobby&format=xml", entry.UrlPath);
            entry.UrlPath = new UriBuilder(entry.UrlPath) { Port = new Uri(BaseUrl).Port }.Uri.AbsoluteUri;
            entry.TranslatedScript = Script;

            // The folders are set before Start, and scripts and the script cache share one folder.
            AssetManager.AssetCacheFolder = Path.Combine(Root, "cache");
            AssetManager.ScriptFolder = Path.Combine(Root, "scripts");
            AssetManager.ScriptCacheFolder = Path.Combine(Root, "scripts");
            AssetManager.GetInstance().SetHostServices(services);
            AssetManager.Start();
        }

        public static WebApplication StartServer(string folder, string user, string password, out string baseUrl)
        {
            // Port 0 lets the system pick a free port, read back from Urls after the start. The
            // fixture's own server gets a null user and password; the file transfer tests start
            // theirs with User and Password.
            WebApplication server = Program.Create(new ServerOptions { Folder = folder, User = user, Password = password }, "http://127.0.0.1:0");
            server.StartAsync().GetAwaiter().GetResult();
            // The address ends in exactly one "/", so callers can append relative paths or use it
            // in Replace.
            baseUrl = server.Urls.First().TrimEnd('/') + "/";
            return server;
        }

        public void Dispose()
        {
            // The exit event and the asset manager's stop come first, so the server stops last,
            // after the download part that fetches from it.
            GlobalServicesHelper.TriggerExitEvent();
            AssetManager.Stop();
            Server.StopAsync().GetAwaiter().GetResult();
        }
    }

    [Collection(ContentServerCollection.Name)]
    public class ContentServerTests
    {
        private readonly ContentServerFixture _Fixture;

        public ContentServerTests(ContentServerFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void DeploymentNamedInTheSystemConfigIsPlayedAndPlayedAgainWhenItChanges()
        {
            string script = _Fixture.Script;
            // The translated script is written in the background after AssetManager.Start, so the
            // test waits until it holds a REGIONSBLOCK.
            Assert.True(DeploymentFixture.WaitFor(() => DeploymentFixture.ReadShared(script).Contains("REGIONSBLOCK")));
            ScriptParser parser = DeploymentFixture.Parse(script);
            var tickets = parser._ScriptData.ResourceUrls.Select(DeploymentFixture.Register).ToList();
            // Storage.Path stays empty until a ticket's file is stored, so the wait ends only when
            // every resource is on disk.
            Assert.True(DeploymentFixture.WaitFor(() => tickets.All(t => !string.IsNullOrEmpty(t.Storage.Path))));
            byte[] logo = File.ReadAllBytes(Path.Combine(_Fixture.ServerFolder, "content", "logo.png"));
            Assert.Contains(tickets, t => File.ReadAllBytes(t.Storage.Path).SequenceEqual(logo));
            Assert.Contains(tickets, t => File.ReadAllText(t.Storage.Path).Trim() == "Welcome to the lobby.");

            // The server's deployment now shows another text; the redeploy event fetches it at once.
            string deployment = Path.Combine(_Fixture.ServerFolder, "deployments", "Acme", "Lobby.xml");
            File.WriteAllText(Path.Combine(_Fixture.ServerFolder, "content", "notice.txt"), "Closed on Sunday.");
            File.WriteAllText(deployment, File.ReadAllText(deployment).Replace("content/welcome.txt", "content/notice.txt"));
            // The write time is set a minute ahead, so the changed deployment is surely newer than
            // the one already fetched, even when both writes fall in the same clock tick.
            File.SetLastWriteTimeUtc(deployment, DateTime.UtcNow.AddMinutes(1));
            GlobalServicesHelper.GlobalEventSystem.TriggerEvent(DataDictionary.RedeployEventTrigger);

            Assert.True(DeploymentFixture.WaitFor(() => DeploymentFixture.ReadShared(script).Contains("notice.txt")));
            // The old text must be gone from the script, not merely joined by the new one.
            Assert.DoesNotContain("welcome.txt", DeploymentFixture.ReadShared(script));
        }

        [Fact]
        public void DeploymentFetchedThroughTheFileTransferServiceIsTranslatedAndFoundAgainByItsAddress()
        {
            // The example deployment as the service keeps it, its text content renamed.
            string folder = Path.Combine(_Fixture.Root, "services-deployment");
            Directory.CreateDirectory(Path.Combine(folder, "deployment"));
            string lobby = File.ReadAllText(Path.Combine(_Fixture.ServerFolder, "deployments", "Acme", "Lobby.xml"));
            // The service keeps the deployment wrapped in SftpDeploymentData. Everything before
            // the first "<DeploymentData" is dropped; if that tag were missing, IndexOf gives -1
            // and Substring throws.
            File.WriteAllText(Path.Combine(folder, "deployment", "DeploymentLobby.xml"), "<SftpDeploymentData>"
                + lobby.Substring(lobby.IndexOf("<DeploymentData")).Replace("<Name>Welcome</Name>", "<Name>Greeting</Name>") + "</SftpDeploymentData>");
            WebApplication server = ContentServerFixture.StartServer(folder, ContentServerFixture.User, ContentServerFixture.Password, out string baseUrl);
            // This registration stays in the shared container after the test.
            GlobalServicesHelper.GlobalServiceContainer.AddService(typeof(RENRORIX.Contracts.Channels.IChannelService), AlvoNo.Channels.ChannelService.Instance);
            DeploymentStoreEntry entry = DeploymentStoreEntry.GetMainStoreEntry(GlobalServicesHelper.GlobalDataStore);
            // The entry is shared by the whole collection. Its HTTP values are saved here, so
            // finally can restore them and redeploy before the next test.
            string httpPath = entry.UrlPath, user = entry.User, password = entry.Password, name = entry.DeploymentName;
            try
            {
                entry.RetrievalServerZalvatroServices = true;
                entry.UrlPath = baseUrl;
                entry.DeploymentName = "Lobby";
                entry.User = ContentServerFixture.User;
                entry.Password = ContentServerFixture.Password;
                GlobalServicesHelper.GlobalEventSystem.TriggerEvent(DataDictionary.RedeployEventTrigger);

                // Greeting only exists in the service's copy, so finding it shows this translation
                // came through the service and not over HTTP.
                Assert.True(DeploymentFixture.WaitFor(() => DeploymentFixture.ReadShared(_Fixture.Script).Contains("Greeting"), 60));
                // The playlist region plays the logo first.
                DeploymentFixture.Parse(_Fixture.Script);
                XDocument translated = XDocument.Parse(DeploymentFixture.ReadShared(_Fixture.Script));
                // Single throws unless exactly one REGION has the PANELTYPE REGION.
                XElement first = translated.Descendants("REGION").Single(r => (string)r.Attribute("PANELTYPE") == "REGION")
                    .Descendants("CREATEITEM").First();
                Assert.Equal("Image", (string)first.Attribute("TYPE"));
                // An item's FILENAME names its resource as "$NAME$": NAME "R1" matches FILENAME
                // "$R1$".
                Assert.Contains("content/logo.png", (string)translated.Descendants("RESOURCE")
                    .Single(r => "$" + (string)r.Attribute("NAME") + "$" == (string)first.Attribute("FILENAME")).Attribute("DYNAMICURL"));

                // The same address with the same password is the asset already downloaded.
                var connection = new ZalvatroServicesConnectionProperties { Hostname = baseUrl, Username = ContentServerFixture.User,
                    Password = ContentServerFixture.Password, Protocol = ContentManager.DataModel.Protocol.DigitalChannels.ToString() };
                IAssetUrl again = ZalvatroDownloadHelper.CreateAssetUrl(connection, "Lobby", ZalvatroAssetType.Deployment);
                again.BehaviorInt = (int)(AlvoNo.Channels.AssetBehaviors.DO_KEEPUPDATED | AlvoNo.Channels.AssetBehaviors.FORCE_UPDATES);
                // There is no wait here: the path must already be set, because this address was
                // downloaded by the redeploy above.
                Assert.False(string.IsNullOrEmpty(DeploymentFixture.Register(again).Storage.Path));
            }
            finally
            {
                entry.RetrievalServerZalvatroServices = false;
                entry.UrlPath = httpPath;
                entry.User = user;
                entry.Password = password;
                entry.DeploymentName = name;
                // The redeploy is triggered while this server still runs; the server is stopped
                // after it.
                GlobalServicesHelper.GlobalEventSystem.TriggerEvent(DataDictionary.RedeployEventTrigger);
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void ContentIsDownloadedByChunksThroughTheFileTransferService()
        {
            string folder = Path.Combine(_Fixture.Root, "services");
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            var data = new byte[700000];
            // A fixed seed gives the same bytes on every run, so a failure repeats.
            new Random(5).NextBytes(data);
            // The file name under content/ is the id passed to CreateAssetUrl below.
            File.WriteAllBytes(Path.Combine(folder, "content", "9f86d081"), data);
            WebApplication server = ContentServerFixture.StartServer(folder, ContentServerFixture.User, ContentServerFixture.Password, out string baseUrl);
            try
            {
                var connection = new ZalvatroServicesConnectionProperties
                {
                    Hostname = baseUrl,
                    Company = "Acme",
                    Username = "player",
                    Password = ContentServerFixture.Password,
                    Protocol = ContentManager.DataModel.Protocol.DigitalChannels.ToString()
                };
                IAssetUrl url = ZalvatroDownloadHelper.CreateAssetUrl(connection, "9f86d081", ZalvatroAssetType.Content, "clip.bin");
                IAssetTicket ticket = DeploymentFixture.Register(url);

                Assert.True(DeploymentFixture.WaitFor(() => !string.IsNullOrEmpty(ticket.Storage.Path)));
                Assert.Equal(data, File.ReadAllBytes(ticket.Storage.Path));
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void PartlyDownloadedFileResumesAfterTheServersPartialHashAgrees()
        {
            string folder = Path.Combine(_Fixture.Root, "resume");
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            var data = new byte[400000];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Path.Combine(folder, "content", "movie.bin"), data);
            string local = Path.Combine(folder, "local.bin");
            // The local file holds the first 150000 of 400000 bytes, so 250000 remain. Comparing
            // the whole array shows the resumed part is joined on in order.
            File.WriteAllBytes(local, data.Take(150000).ToArray());

            byte[] downloaded = Download(folder, local, ContentServerFixture.Password, out Exception error);

            Assert.Null(error);
            Assert.Equal(data, downloaded);
        }

        [Fact]
        public void WrongPasswordEndsTheDownloadWithAnAuthenticationError()
        {
            string folder = Path.Combine(_Fixture.Root, "denied");
            Directory.CreateDirectory(Path.Combine(folder, "content"));
            File.WriteAllText(Path.Combine(folder, "content", "movie.bin"), "frames");

            // The local file does not exist, and the returned bytes are null on error, so only the
            // error is checked.
            Download(folder, Path.Combine(folder, "local.bin"), "wrong", out Exception error);

            // IsType requires exactly AuthenticationException, not a type derived from it.
            Assert.IsType<AuthenticationException>(error);
        }

        [Fact]
        public void PlayerRegistersPostsItsStatusAndScreenshotAndReadsTheStatusesOfItsDeployment()
        {
            string folder = Path.Combine(_Fixture.Root, "players");
            Directory.CreateDirectory(folder);
            WebApplication server = ContentServerFixture.StartServer(folder, ContentServerFixture.User, ContentServerFixture.Password, out string baseUrl);
            try
            {
                // The service URL names no port; the clients put the configured one in.
                string serviceUrl = new UriBuilder(baseUrl) { Port = 80 }.Uri.AbsoluteUri;
                int port = new Uri(baseUrl).Port;
                var rest = new PlayerRestClient(serviceUrl, port, ContentServerFixture.User, ContentServerFixture.Password);
                var profile = new PlayerProfile { Name = "Lobby-1", DeviceProfiles = new List<ProfileData> { new ProfileData { ProfileName = string.Empty, DeploymentId = "LOBBY" } } };
                PlayerProfile registered = rest.PutPlayer("Lobby-1", profile);
                Assert.NotEqual(Guid.Empty, registered.PublicId);
                // Putting the same name again keeps the public id it was given the first time.
                Assert.Equal(registered.PublicId, rest.PutPlayer("Lobby-1", profile).PublicId);

                var status = new XmlDocument();
                status.LoadXml("<SignStatus><Temperature>41</Temperature></SignStatus>");
                rest.PostProfileStatus(registered.PublicId.ToString(), "evening", status.DocumentElement);
                Assert.Contains("<Temperature>41</Temperature>", rest.GetCompleteStatusesForDeploymentIds(new List<string> { "LOBBY" }));
                // Statuses are filtered by DeploymentId; HALL matches no profile registered here.
                Assert.DoesNotContain("Temperature", rest.GetCompleteStatusesForDeploymentIds(new List<string> { "HALL" }));

                string screenshot = Path.Combine(folder, "shot.png");
                File.Copy(Path.Combine(_Fixture.ServerFolder, "content", "logo.png"), screenshot);
                using (var stream = File.OpenRead(screenshot))
                    new PlayerWebApiClient(serviceUrl, port, ContentServerFixture.User, ContentServerFixture.Password).PostScreenshot(stream, screenshot, registered.PublicId);
                using (Stream stored = rest.GetScreenshot("Lobby-1", out DateTime? modified))
                using (var copy = new MemoryStream())
                {
                    stored.CopyTo(copy);
                    Assert.Equal(File.ReadAllBytes(screenshot), copy.ToArray());
                    // The "s" format drops fractions of a second, so only whole seconds are
                    // compared.
                    Assert.Equal(File.GetLastWriteTimeUtc(screenshot).ToString("s"), modified.Value.ToString("s"));
                }
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        [Fact]
        public void LogsAreUploadedAsOneArchiveThatTheServerUnpacks()
        {
            string folder = Path.Combine(_Fixture.Root, "logs");
            string logs = Path.Combine(folder, "player");
            Directory.CreateDirectory(logs);
            File.WriteAllText(Path.Combine(logs, "PlayerLog.txt"), "started\nplaying Lobby\n");
            WebApplication server = ContentServerFixture.StartServer(folder, ContentServerFixture.User, ContentServerFixture.Password, out string baseUrl);
            try
            {
                var player = new PlayerProfile { Name = "Lobby-1", PublicId = Guid.NewGuid() };
                var client = new LogClient(baseUrl, new ZalvatroCredentials { Company = "Acme", Username = "player", Password = ContentServerFixture.Password });
                var uploaded = new TaskCompletionSource<bool>();
                // The upload is started from Ready, not directly after StartAsync.
                client.Ready += (sender, e) => client.UploadFilesAsync(new List<string> { Path.Combine(logs, "PlayerLog.txt") }, logs);
                client.FileUploaded += (sender, e) => uploaded.TrySetResult(true);
                // TrySet is used so an event after the first result is ignored instead of
                // throwing.
                client.Error += (sender, e) => uploaded.TrySetException(e.Error);
                client.StartAsync(player);

                // The wait is at most 30 seconds; the Assert then fails on a timeout or an Error.
                Task.WhenAny(uploaded.Task, Task.Delay(TimeSpan.FromSeconds(30))).Wait();
                Assert.True(uploaded.Task.IsCompletedSuccessfully);

                // The server unpacked the archive into logs/<player id>/<archive name>/ before it answered.
                string unpacked = Path.Combine(folder, FileTransferEndpoint.LogFolderName, player.PublicId.ToString());
                string log = Assert.Single(Directory.GetFiles(unpacked, "*", SearchOption.AllDirectories));
                Assert.Equal("started\nplaying Lobby\n", File.ReadAllText(log));
                // Directory.GetFiles throws if the upload folder is missing, so it must still
                // exist, only empty.
                Assert.Empty(Directory.GetFiles(Path.Combine(folder, FileTransferEndpoint.UploadFolderName)));
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Downloads content/movie.bin with the file transfer client, resuming a local file that is
        /// there; gives the file's bytes, or null and the error the client raised.
        /// </summary>
        private static byte[] Download(string folder, string localPath, string password, out Exception error)
        {
            // The server always gets the right password; only the client uses the password passed
            // in, so a wrong one is refused.
            WebApplication server = ContentServerFixture.StartServer(folder, ContentServerFixture.User, ContentServerFixture.Password, out string baseUrl);
            try
            {
                FileTransferService service = ClientUtils.CreateFileTransferService(baseUrl);
                service.ZalvatroCredentialsValue = new ZalvatroCredentials { Company = "Acme", Username = "player", Password = password };
                var result = new TaskCompletionSource<byte[]>();
                var downloader = new FileDownloader(service);
                downloader.FileDownloaded += (sender, e) =>
                {
                    // The stream handed over by the event is disposed here, after its bytes are
                    // copied.
                    using (e.Stream)
                    using (var copy = new MemoryStream())
                    {
                        e.Stream.CopyTo(copy);
                        result.TrySetResult(copy.ToArray());
                    }
                };
                downloader.Error += (sender, e) => result.TrySetException(e.Error);
                downloader.DownloadFileAsync(localPath, DirectoryChoice.ZalvatroUdt, "content/movie.bin", true, true);

                Task.WhenAny(result.Task, Task.Delay(TimeSpan.FromSeconds(30))).Wait();
                // IsCompleted is true for a fault too, so only a timeout fails here.
                Assert.True(result.Task.IsCompleted);
                // TrySetException wraps the error in an AggregateException; InnerException is the
                // error the client raised.
                error = result.Task.Exception?.InnerException;
                return error == null ? result.Task.Result : null;
            }
            finally
            {
                server.StopAsync().GetAwaiter().GetResult();
            }
        }
    }
}
