/*
 * Runs the download part against a hand-made deployment copied into a temporary folder.
 * DeploymentFixture, built once for the class, points the main deployment entry at a file:
 * address, sets the asset manager's cache and script folders and starts it. The tests poll for the
 * deployment state machine to translate into deploy1.xml, parse that script, register its
 * resources and check the cache and cache map. Others serve assets from an HttpListener on a
 * loopback port, translate deployments directly with TranslateDeploymentData, or drive a Dsm
 * subclass. The global data store, event system and asset manager statics are shared, so a test
 * that changes the deployment address puts it back and redeploys.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Common.DataManagement;
using CommonShared;
using ContentManager.DataModel;
using RENRORIX.Contracts;
using RENRORIX.Contracts.Constants;
using RENRORIX.RENRORIXDownload;
using RENRORIX.RENRORIXDownload.Deployments;
using RENRORIX.ScriptEngineLib;
using Xunit;

namespace RENRORIX.Tests.RENRORIXDownloadTests
{
    /// <summary>
    /// Starts the download part as the player does: a main deployment read from a file: address,
    /// translated into the script the script engine reads, whose resources are then cached.
    /// </summary>
    public class DeploymentFixture : IDisposable
    {
        /// <summary>
        /// A new GUID in N format per fixture gives each run its own folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "renrorixdownloadtests-" + Guid.NewGuid().ToString("N"));
        public string DeploymentFolder => Path.Combine(Root, "deployment");
        public string CacheFolder => Path.Combine(Root, "cache");
        public string ScriptFolder => Path.Combine(Root, "scripts");

        /// <summary>
        /// The deployment is copied and the folders made before the main entry's address and the
        /// asset manager's folders are set, and Start is called only after its host services are
        /// given.
        /// </summary>
        public DeploymentFixture()
        {
            // Sets the logger only if none is set, so one set elsewhere stays.
            if (Logging.Logger == null)
                Logging.SetLogger(log4net.LogManager.GetLogger(typeof(DeploymentFixture)));
            CopyDeployment(DeploymentFolder);
            Directory.CreateDirectory(CacheFolder);
            Directory.CreateDirectory(ScriptFolder);

            // The data store and event system are added as services, and the main deployment entry
            // is read from that same store.
            GlobalServicesHelper.InitServiceContainer(Logging.Logger);
            var services = GlobalServicesHelper.GlobalServiceContainer;
            services.AddService(typeof(IDataStore), GlobalServicesHelper.GlobalDataStore);
            services.AddService(typeof(IMCPSystemEventNotify), GlobalServicesHelper.GlobalEventSystem);
            DeploymentStoreEntry.GetMainStoreEntry(GlobalServicesHelper.GlobalDataStore).UrlPath =
                new Uri(Path.Combine(DeploymentFolder, "deployment.xml")).AbsoluteUri;

            AssetManager.AssetCacheFolder = CacheFolder;
            AssetManager.ScriptFolder = ScriptFolder;
            // Script and script cache share a folder, so the translation cache file lands beside
            // deploy1.xml as the first test expects.
            AssetManager.ScriptCacheFolder = ScriptFolder;
            AssetManager.GetInstance().SetHostServices(services);
            AssetManager.Start();
        }

        /// <summary>
        /// Copies the hand-made deployment; its content addresses point into the copy.
        /// </summary>
        public static void CopyDeployment(string folder)
        {
            Directory.CreateDirectory(folder);
            // Files come from the Data/Deployment folder of the test output; File.Copy without
            // overwrite throws if a file is already there, so each call needs a folder not used
            // before.
            string source = Path.Combine(AppContext.BaseDirectory, "RENRORIXDownloadTests", "Data", "Deployment");
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            string deployment = Path.Combine(folder, "deployment.xml");
            // Every {FOLDER} placeholder in deployment.xml becomes the copy's own folder, so
            // content addresses resolve into the copy.
            File.WriteAllText(deployment, File.ReadAllText(deployment).Replace("{FOLDER}", folder));
        }

        /// <summary>
        /// Polls every 100 ms, ten times per second of the limit, then checks once more; the
        /// default 30 seconds gives 300 polls plus the last check, and the result says whether the
        /// condition came true.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(100);
            }
            return condition();
        }

        /// <summary>
        /// Reads a script as the script engine does, registering its resources with the asset
        /// manager.
        /// </summary>
        public static ScriptParser Parse(string script)
        {
            // Passing the asset manager lets the parser register the script's resources with it;
            // Read must return ReadSUCCESS or the test fails here.
            var parser = new ScriptParser(new VariableContainerFactory(), new QualificationFactory(), Logging.Logger,
                AssetManager.GetInstance(), null);
            Assert.Equal(ScriptParser.ReadSUCCESS, parser.Read(script));
            return parser;
        }

        /// <summary>
        /// Opens with ReadWrite and Delete sharing so a file being written or replaced elsewhere
        /// can still be read; any IOException, a missing file included, gives an empty string,
        /// which the callers' Contains checks take as not yet.
        /// </summary>
        public static string ReadShared(string path)
        {
            try
            {
                using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    return new StreamReader(stream).ReadToEnd();
            }
            catch (IOException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The tests poll the returned ticket's Storage.Path until it is set.
        /// </summary>
        public static IAssetTicket Register(IAssetUrl url)
        {
            AssetManager.GetInstance().Register(url, out IAssetTicket ticket);
            return ticket;
        }

        public void Dispose()
        {
            // The exit event is triggered before the manager stops.
            GlobalServicesHelper.TriggerExitEvent();
            AssetManager.Stop();
        }
    }

    /// <summary>
    /// One DeploymentFixture serves every test in this class, and the tests of one class run one
    /// after another.
    /// </summary>
    public class DeploymentTests : IClassFixture<DeploymentFixture>
    {
        private readonly DeploymentFixture _Fixture;

        public DeploymentTests(DeploymentFixture fixture)
        {
            _Fixture = fixture;
        }

        [Fact]
        public void DeploymentFromFileIsTranslatedAndItsAssetsCached()
        {
            string script = Path.Combine(_Fixture.ScriptFolder, "deploy1.xml");
            // Waits for the machine to settle on the translation: the invalid-deployment script that a
            // redeploy to a bad address leaves for a moment has a REGIONSBLOCK too.
            Assert.True(DeploymentFixture.WaitFor(() => MainState() == (int)Dsm.ProcessStateIDs.FilterPartsSuccessNoChangeComplete
                && File.Exists(script) && File.ReadAllText(script).Contains("REGIONSBLOCK")));
            // The state machine keeps the translation's source and hash next to the script.
            Assert.True(DeploymentFixture.WaitFor(() => File.Exists(Path.Combine(_Fixture.ScriptFolder, "translationCache1.xml"))));

            // The translated script must parse; its data gives the startup region, regions,
            // qualifications and resources.
            ScriptParser parser = DeploymentFixture.Parse(script);
            ScriptData data = parser._ScriptData;
            Assert.Equal("PLAYLISTREGION", data.StartupRegionName);
            Assert.Equal(3, data.RegionCollection.Count);
            // The scheduled loop's qualification is found by the name it carries: the default names
            // count on from a counter that other translations and parses share.
            XDocument document = XDocument.Load(script);
            // Single requires exactly one LOOP carrying a QUALIFICATION attribute.
            string qualification = document.Descendants("LOOP").Select(l => (string)l.Attribute("QUALIFICATION")).Single(q => q != null);
            // The name is upper-cased before the lookup in the parsed qualification keys.
            Assert.Contains(qualification.ToUpperInvariant(), data.Qualifications.Keys);
            Assert.Equal(2, data.ResourceUrls.Count);

            // The items name their files through the resources.
            XElement region = document.Descendants("REGION").Single(r => (string)r.Attribute("PANELTYPE") == "REGION");
            var items = region.Descendants("CREATEITEM").ToList();
            Assert.Equal(new[] { "Image", "Text" }, items.Select(i => (string)i.Attribute("TYPE")));
            // FILENAME names a resource between dollar signs: a resource named X is referred to as
            // $X$.
            Assert.All(items, i => Assert.Contains(data.ResourceUrls, u => (string)i.Attribute("FILENAME") == "$" + u.Name + "$"));
            // The image zooms, turns and pans about its middle, where LEFT and TOP place its origin.
            XElement image = items[0];
            // With WIDTH 200 and HEIGHT 100, ORIGINX must be 100 and ORIGINY 50, and LEFT and TOP
            // equal those; an odd width such as 201 still needs 100, as the division is integer.
            Assert.Equal((int)image.Attribute("WIDTH") / 2, (int)image.Attribute("ORIGINX"));
            Assert.Equal((int)image.Attribute("HEIGHT") / 2, (int)image.Attribute("ORIGINY"));
            Assert.Equal(((string)image.Attribute("ORIGINX"), (string)image.Attribute("ORIGINY")), ((string)image.Attribute("LEFT"), (string)image.Attribute("TOP")));
            // Each item plays until it is done: a wait on an item without a duration would end at once.
            Assert.All(region.Descendants("WAIT"), w => Assert.Equal("-1", (string)w.Attribute("DURATION")));

            // Registering each resource starts its fetch; the tickets are kept to poll.
            var tickets = data.ResourceUrls.Select(DeploymentFixture.Register).ToList();
            Assert.True(DeploymentFixture.WaitFor(() => tickets.All(t => !string.IsNullOrEmpty(t.Storage.Path))));
            // Exactly one cached file ends in .txt, and its trimmed text is the deployment's
            // welcome text.
            Assert.Equal("Welcome to the lobby.", File.ReadAllText(tickets.Single(t => t.Storage.Path.EndsWith(".txt")).Storage.Path).Trim());

            // Both files are in the cache map, so cleanup keeps them.
            string cacheMap = Path.Combine(_Fixture.CacheFolder, "CacheMap.xml");
            // The cached-file list holds names, so the names alone are looked for.
            Assert.True(DeploymentFixture.WaitFor(() =>
                new[] { "logo.png", "welcome.txt" }.All(name => AssetManager.GetInstance().GetPathsOfCachedFiles().Contains(name))));
            // The map records the source path of welcome.txt inside the deployment copy, and is
            // read shared because it may be rewritten at the same time.
            Assert.True(DeploymentFixture.WaitFor(() => DeploymentFixture.ReadShared(cacheMap).Contains(Path.Combine(_Fixture.DeploymentFolder, "welcome.txt"))));
        }

        [Fact]
        public void DeploymentServerDownKeepsTheLastGoodScriptAndReportsTheFailure()
        {
            string script = Path.Combine(_Fixture.ScriptFolder, "deploy1.xml");
            // The good script's text is kept to compare after the failed redeploy.
            Assert.True(DeploymentFixture.WaitFor(() => DeploymentFixture.ReadShared(script).Contains("REGIONSBLOCK")));
            string good = DeploymentFixture.ReadShared(script);
            DeploymentStoreEntry entry = DeploymentStoreEntry.GetMainStoreEntry(GlobalServicesHelper.GlobalDataStore);
            string source = entry.UrlPath;
            // Port 0 lets the system pick a free loopback port; stopping at once leaves a port
            // with no listener, so connecting to it is refused.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            int port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            try
            {
                entry.UrlPath = $"http://127.0.0.1:{port}/deployments/?client=Acme&sign=Lobby&format=xml";
                // The redeploy event makes the state machine fetch from the new address.
                GlobalServicesHelper.GlobalEventSystem.TriggerEvent(DataDictionary.RedeployEventTrigger);

                // States the status symbol shows with its failure frames; the script played stays as it was.
                var failures = new[] { Dsm.ProcessStateIDs.ItemSPLError, Dsm.ProcessStateIDs.ProcessingError, Dsm.ProcessStateIDs.ItemSPLUrlError };
                // Allows 60 seconds, and on failure the message gives the last state read.
                Assert.True(DeploymentFixture.WaitFor(() => failures.Any(f => MainState() == (int)f), 60), "state " + MainState());
                Assert.Equal(good, DeploymentFixture.ReadShared(script));
            }
            finally
            {
                // Puts back the file: address and redeploys, so later tests find the machine on
                // the good deployment.
                entry.UrlPath = source;
                GlobalServicesHelper.GlobalEventSystem.TriggerEvent(DataDictionary.RedeployEventTrigger);
            }
        }

        [Fact]
        public void WaitingScriptHeldOpenByAReaderIsWrittenOnTheNextTryWithoutEndingTheMachine()
        {
            // Its own folder keeps this script apart from the one the fixture's machine writes.
            string script = Path.Combine(_Fixture.Root, "held", "deploy.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(script));
            // The machine is disposed when the test ends.
            using (var machine = new ScriptWritingDsm(script))
            {
                // FileShare.None holds the file so the write cannot open it; ShowWaitingScript
                // must not throw then.
                using (new FileStream(script, FileMode.Create, FileAccess.Write, FileShare.None))
                    Assert.Null(Record.Exception(machine.ShowWaitingScript));
                // With the stream closed, the next try must write a non-empty script.
                machine.ShowWaitingScript();
                Assert.NotEqual(0, new FileInfo(script).Length);
            }
        }

        /// <summary>
        /// Exposes the protected SetTranslatedFile2Waiting, with _TranslationFile set to the test's
        /// path.
        /// </summary>
        private class ScriptWritingDsm : Dsm
        {
            public ScriptWritingDsm(string script) : base(GlobalServicesHelper.GlobalServiceContainer)
            {
                _TranslationFile = script;
            }

            public void ShowWaitingScript()
            {
                SetTranslatedFile2Waiting();
            }
        }

        /// <summary>
        /// Gives -1 when the main cache-deployment item is absent or its payload is not
        /// ICacheDeploymentInfo.
        /// </summary>
        private static int MainState()
        {
            GlobalServicesHelper.GlobalDataStore.GetItem("DSMCacheDeployment_Main", out IDSItem item);
            return (item?.Payload as ICacheDeploymentInfo)?.StateMachineCurrentState ?? -1;
        }

        [Fact]
        public void HttpAssetIsMovedIntoTheCacheFolderAndNamedInTheMap()
        {
            var listener = new System.Net.HttpListener();
            // Below the range the system hands out to outgoing connections, so none of them holds it.
            int port = new Random().Next(20000, 32768);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            byte[] body = System.Text.Encoding.UTF8.GetBytes("menu of the day");
            var server = new Thread(() =>
            {
                // Serves a single request, then the thread ends.
                var context = listener.GetContext();
                // The "R" format gives an RFC 1123 date, here an hour before now.
                context.Response.Headers["Last-Modified"] = DateTime.UtcNow.AddHours(-1).ToString("R");
                context.Response.ContentType = "text/plain";
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }) { IsBackground = true };
            server.Start();
            try
            {
                // The asset is fetched over http from the local listener.
                var url = new AssetUrl { Name = "MENU", PathTotal = $"http://127.0.0.1:{port}/menu.txt", UpdateIntervalString = "3600000" };
                IAssetTicket ticket = DeploymentFixture.Register(url);

                Assert.True(DeploymentFixture.WaitFor(() => !string.IsNullOrEmpty(ticket.Storage.Path)));
                // The download ends with a move into the cache folder under a new name.
                Assert.Equal(_Fixture.CacheFolder, Path.GetDirectoryName(ticket.Storage.Path));
                Assert.Equal("menu of the day", File.ReadAllText(ticket.Storage.Path));
                string name = Path.GetFileName(ticket.Storage.Path);
                // The new name must show in the cached-file list.
                Assert.True(DeploymentFixture.WaitFor(() => AssetManager.GetInstance().GetPathsOfCachedFiles().Contains(name)));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void AnAddressRegisteredAgainWithOnlyItsCaseChangedIsFetchedAsGiven()
        {
            var listener = new System.Net.HttpListener();
            int port = new Random().Next(20000, 32768);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Each request's query is kept in arrival order for the case check below.
            var queries = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var server = new Thread(() =>
            {
                try
                {
                    // Loops until GetContext throws when the listener closes; the catch then ends
                    // the thread.
                    while (true)
                    {
                        var context = listener.GetContext();
                        queries.Enqueue(context.Request.Url.Query);
                        byte[] body = System.Text.Encoding.UTF8.GetBytes("news for " + context.Request.Url.Query);
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                var first = new AssetUrl { Name = "NEWS", PathTotal = $"http://127.0.0.1:{port}/news.txt?sign=Lobby", UpdateIntervalString = "3000" };
                IAssetTicket ticket = DeploymentFixture.Register(first);
                Assert.True(DeploymentFixture.WaitFor(() => !string.IsNullOrEmpty(ticket.Storage.Path)));
                // Same name and address as the first, but for the case of the query value.
                var second = new AssetUrl { Name = "NEWS", PathTotal = $"http://127.0.0.1:{port}/news.txt?sign=lobby", UpdateIntervalString = "3000" };
                DeploymentFixture.Register(second);
                // Counts the requests so far, so only a later one is looked at.
                int asked = queries.Count;

                // Waits up to 15 seconds for a newer request, whose query must keep the lower-case
                // value as given.
                Assert.True(DeploymentFixture.WaitFor(() => queries.Count > asked, 15));
                Assert.Equal("?sign=lobby", queries.Last());
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void ItemFileNamedByAWebAddressIsDownloaded()
        {
            var listener = new System.Net.HttpListener();
            int port = new Random().Next(20000, 32768);
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            byte[] body = System.Text.Encoding.UTF8.GetBytes("today's offers");
            // The only request must ask for offers.txt, and the reply is the offers text.
            var server = new Thread(() =>
            {
                try
                {
                    var context = listener.GetContext();
                    context.Response.ContentType = "text/plain";
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
                catch (System.Net.HttpListenerException)
                {
                    // Closed before any request came.
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                // An item's FILENAME attribute is expanded as the content items do it.
                var services = new System.ComponentModel.Design.ServiceContainer();
                services.AddService(typeof(IAssetDownloadManager), AssetManager.GetInstance());
                // The deployment folder is the base for relative names, and an empty variable
                // container is given for expansion.
                var helper = new ExpandingDataHelper(services, null, _Fixture.DeploymentFolder)
                    { Variables = new VariableContainerFactory().CreateVarContainer() };
                IAssetTicket ticket = null;
                // The ticket starts null and is filled by ExpandFile; the out value is not used.
                helper.ExpandFile($"http://127.0.0.1:{port}/offers.txt", ref ticket, out _, false);

                Assert.NotNull(ticket);
                Assert.True(DeploymentFixture.WaitFor(() => !string.IsNullOrEmpty(ticket.Storage.Path)));
                Assert.Equal("today's offers", File.ReadAllText(ticket.Storage.Path));
            }
            finally
            {
                listener.Close();
            }
        }

        /// <summary>
        /// ConfigureScheduledContent is applied to the data before the translator is built;
        /// Translate(false, null) runs, and SaveScript must report success.
        /// </summary>
        private static string TranslateAndSave(DeploymentData deployment, string script)
        {
            TranslateDeploymentData.ConfigureScheduledContent(deployment);
            var translator = new TranslateDeploymentData(deployment);
            translator.Translate(false, null);
            Assert.True(translator.SaveScript(script));
            return script;
        }

        [Fact]
        public void MissingAssetLeavesItsTicketInErrorAndOutOfTheCacheMap()
        {
            // A separate copy with welcome.txt deleted leaves the shared deployment folder whole.
            string folder = Path.Combine(_Fixture.Root, "missing");
            DeploymentFixture.CopyDeployment(folder);
            File.Delete(Path.Combine(folder, "welcome.txt"));
            DeploymentData deployment;
            using (var reader = File.OpenRead(Path.Combine(folder, "deployment.xml")))
                deployment = (DeploymentData)SerializerBuilder.GetSerializer(typeof(DeploymentData), "DeploymentData").Deserialize(reader);
            string script = TranslateAndSave(deployment, Path.Combine(folder, "deploy.xml"));

            ScriptParser parser = DeploymentFixture.Parse(script);
            var tickets = parser._ScriptData.ResourceUrls.Select(DeploymentFixture.Register).ToList();
            // The image ticket is found by its URL or by a stored path ending in logo.png; the
            // other ticket is the text.
            IAssetTicket image = tickets.Single(t => t.OriginalUrl.Contains("logo.png") || (t.Storage.Path ?? "").EndsWith("logo.png"));
            IAssetTicket text = tickets.Single(t => t != image);

            // Waits for both outcomes: the image stored and the text ticket in error.
            Assert.True(DeploymentFixture.WaitFor(() => !string.IsNullOrEmpty(image.Storage.Path) && text.Storage.IsError()));
            Assert.True(DeploymentFixture.WaitFor(() => DeploymentFixture.ReadShared(Path.Combine(_Fixture.CacheFolder, "CacheMap.xml")).Contains(Path.Combine(folder, "logo.png"))));
            Assert.True(string.IsNullOrEmpty(text.Storage.Path));
            // Saves the map now so the read below holds the current entries.
            AssetManager.CacheMappedFiles.SaveCacheMap();
            string map = DeploymentFixture.ReadShared(Path.Combine(_Fixture.CacheFolder, "CacheMap.xml"));
            Assert.Contains(Path.Combine(folder, "logo.png"), map);
            Assert.DoesNotContain(Path.Combine(folder, "welcome.txt"), map);
        }

        [Fact]
        public void TranslatedItemsRegionsAndTemplatesCarryTheDeploymentsIds()
        {
            // The template is scheduled a second time; that scheduling's template and region take
            // the scheduled items' ids, as script regions need unique names.
            XDocument source = XDocument.Load(Path.Combine(_Fixture.DeploymentFolder, "deployment.xml"));
            // new XElement(element) copies the single scheduled item, and the copy is appended as
            // a second scheduling.
            XElement second = new XElement(source.Descendants("ScheduledItems").Single().Elements().Single());
            source.Descendants("ScheduledItems").Single().Add(second);
            Guid scheduledTemplate = Guid.NewGuid(), scheduledRegion = Guid.NewGuid();
            // New ids for the copy's template and its first scheduled content, to find them in the
            // script.
            second.Element("UniqueId").Value = scheduledTemplate.ToString();
            second.Descendants("ScheduledContent").First().Element("UniqueId").Value = scheduledRegion.ToString();
            DeploymentData deployment;
            using (var reader = source.CreateReader())
                deployment = (DeploymentData)SerializerBuilder.GetSerializer(typeof(DeploymentData), "DeploymentData").Deserialize(reader);
            string script = TranslateAndSave(deployment, Path.Combine(_Fixture.Root, "ids.xml"));
            // Five regions, two more than the three a single scheduling gives.
            Assert.Equal(5, DeploymentFixture.Parse(script)._ScriptData.RegionCollection.Count);

            // The proof-of-play log reads the ids from an item's name and its region's and template's.
            XDocument translated = XDocument.Load(script);
            // Lists the NAME of each REGION element of the given PANELTYPE in document order.
            string[] Names(string type) => translated.Descendants("REGION").Where(r => (string)r.Attribute("PANELTYPE") == type)
                .Select(r => (string)r.Attribute("NAME")).ToArray();
            FormatTemplate template = deployment.AvailableTemplates.Single();
            // The first scheduling keeps the template's own id, the second takes the new scheduled
            // id.
            Assert.Equal(new[] { template.UniqueId.ToString(), scheduledTemplate.ToString() }, Names("TEMPLATE"));
            Assert.Equal(new[] { template.Regions.Single().UniqueId.ToString(), scheduledRegion.ToString() }, Names("REGION"));
            var items = translated.Descendants("CREATEITEM").ToList();
            // Four items, two for each scheduling.
            Assert.Equal(4, items.Count);
            // An item's NAME is the UniqueId of the content whose Name equals its FRIENDLYNAME.
            Assert.All(items, i => Assert.Equal(deployment.AvailableContent.Single(c => c.Name == (string)i.Attribute("FRIENDLYNAME")).UniqueId.ToString(),
                (string)i.Attribute("NAME")));
            // The wait and the destroy that follow the creation name the same item.
            Assert.All(items, i => Assert.All(i.ElementsAfterSelf(), e => Assert.Equal((string)i.Attribute("NAME"), (string)e.Attribute("NAME"))));
        }

        [Fact]
        public void MapItemCarriesItsRouteTriggeredBehaviours()
        {
            DeploymentData deployment;
            // A sample deployment from the server tests' output folder.
            using (var reader = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "ServerTests", "Sample", "deployments", "Acme", "Wayfinding.xml")))
                deployment = (DeploymentData)SerializerBuilder.GetSerializer(typeof(DeploymentData), "DeploymentData").Deserialize(reader);
            string script = TranslateAndSave(deployment, Path.Combine(_Fixture.Root, "wayfinding.xml"));

            // Only the first of the three maps has triggered behaviours.
            var maps = XDocument.Load(script).Descendants("CREATEITEM").Where(e => (string)e.Attribute("TYPE") == "ZalvaTroWayFind").ToList();
            Assert.Equal(3, maps.Count);
            Assert.Contains("RouteTriggerEvent", (string)maps[0].Attribute("TRIGGEREDBEHAVIORS"));
            // The second map has no TRIGGEREDBEHAVIORS attribute at all.
            Assert.Null(maps[1].Attribute("TRIGGEREDBEHAVIORS"));
        }
    }
}
