// Part of the content server stand-in (see Program.cs): the player service, reached as ".../PlayerService.svc/<endpoint>"
// (REST) or ".../players/..." (Web API). Players, their statuses, file information and screenshots are kept in the
// folder's "players" subfolder. Objects go out as data-contract XML, or as JSON when the request accepts only JSON;
// bodies are read as data-contract XML or JSON, whichever they are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using ZalvaTro.WebServicesShared;

namespace ContentServer
{
    public class PlayerEndpoint
    {
        public const string ServicePage = "PlayerService.svc";
        public const string FolderName = "players";

        /// <summary>File name of a status posted without a profile; escaped profile names never look like it.</summary>
        private const string NoProfileKey = "(none)";

        private readonly object _Lock = new object();
        private readonly string _Folder;

        public PlayerEndpoint(ServerOptions options)
        {
            _Folder = Path.Combine(options.RootFolder, FolderName);
        }

        /// <summary>
        /// The endpoint a path names: what follows the service page, or the path from its "players"
        /// segment on, or "statuses".
        /// </summary>
        public static bool TryGetEndpoint(string path, out string endpoint)
        {
            int page = path.IndexOf("/" + ServicePage + "/", StringComparison.OrdinalIgnoreCase);
            if (page >= 0)
            {
                endpoint = path.Substring(page + ServicePage.Length + 2).Trim('/');
                return true;
            }

            string[] segments = path.Trim('/').Split('/');
            int players = Array.FindIndex(segments, s => s.Equals(FolderName, StringComparison.OrdinalIgnoreCase));
            endpoint = players >= 0 ? string.Join("/", segments.Skip(players)) : segments.Last().Equals("statuses", StringComparison.OrdinalIgnoreCase) ? "statuses" : null;
            return endpoint != null;
        }

        public async Task HandleAsync(HttpContext context, string endpoint)
        {
            HttpRequest request = context.Request;
            string[] parts = endpoint.ToLowerInvariant().Split('/');
            bool get = HttpMethods.IsGet(request.Method);
            bool post = HttpMethods.IsPost(request.Method);
            string name = request.Query["name"];

            switch (parts.Length == 3 && parts[0] == FolderName ? "players/{id}/" + parts[2] : string.Join("/", parts))
            {
                case "players" when get:
                    PlayerProfile found = FindPlayer(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (found == null)
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                    else
                        await ReplyAsync(context, found);
                    break;

                case "players" when post || HttpMethods.IsPut(request.Method):
                    await ReplyAsync(context, PutPlayer(name, await ReadBodyAsync<PlayerProfile>(request)));
                    break;

                case "players/{id}/status" when post:
                    string status = await ReadTextAsync(request);
                    new XmlDocument { XmlResolver = null }.LoadXml(status);
                    WriteFile(Path.Combine(_Folder, "status", Key(endpoint.Split('/')[1].ToLowerInvariant()), ProfileKey(request.Query["profile"]) + ".xml"), status);
                    break;

                case "players/status" when get:
                    PlayerProfile player = FindPlayer(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    string statusFile = player == null ? null : Path.Combine(_Folder, "status", Key(player.PublicId.ToString()), ProfileKey(request.Query["profile"]) + ".xml");
                    await ReplyFileAsync(context, statusFile, "application/xml");
                    break;

                case "statuses" when get:
                case "completestatuses" when get:
                    await ReplyXmlAsync(context, Statuses(p => true));
                    break;

                case "completestatusesfordeployments" when post:
                    var deploymentIds = new HashSet<string>(await ReadBodyAsync<List<string>>(request) ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
                    await ReplyXmlAsync(context, Statuses(p => PlaysAny(p, deploymentIds)));
                    break;

                case "playersfordeployments" when post:
                    var ids = new HashSet<string>(await ReadBodyAsync<List<string>>(request) ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
                    await ReplyAsync(context, Players().Where(p => PlaysAny(p, ids)).ToList());
                    break;

                // A criteria item carries no condition, so every player meets the criteria.
                case "completestatusesforcriteria" when post:
                    await ReadBodyAsync<List<PlayerSearchCriteriaItem>>(request);
                    await ReplyXmlAsync(context, Statuses(p => true));
                    break;

                case "playersforcriteria" when post:
                case "players/playersforcriteria" when post:
                    await ReadBodyAsync<List<PlayerSearchCriteriaItem>>(request);
                    await ReplyAsync(context, Players());
                    break;

                case "players/screenshot" when post:
                    await PostScreenshotAsync(context);
                    break;

                case "players/screenshot" when get:
                    PlayerProfile shown = FindPlayer(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    string folder = Path.Combine(_Folder, "screenshots");
                    string shot = shown == null || !Directory.Exists(folder) ? null : Directory.GetFiles(folder, Key(shown.PublicId.ToString()) + ".*").FirstOrDefault();
                    await ReplyFileAsync(context, shot, "image/png");
                    break;

                case "players/{id}/fileinfo" when post:
                    WriteFile(Path.Combine(_Folder, "fileinfo", Key(endpoint.Split('/')[1].ToLowerInvariant()) + ".xml"), await ReadTextAsync(request));
                    break;

                case "players/fileinfo" when get:
                    PlayerProfile owner = FindPlayer(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                    string infoFile = owner == null ? null : Path.Combine(_Folder, "fileinfo", Key(owner.PublicId.ToString()) + ".xml");
                    if (owner != null && !File.Exists(infoFile))
                        await ReplyAsync(context, new List<ContentFileInfo>());
                    else
                        await ReplyFileAsync(context, infoFile, "application/xml");
                    break;

                default:
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    break;
            }
        }

        #region Players

        /// <summary>
        /// Stores the player under the given name; a player registered before keeps its public id,
        /// a new one gets one unless it brings its own.
        /// </summary>
        private PlayerProfile PutPlayer(string name, PlayerProfile profile)
        {
            if (string.IsNullOrEmpty(name) || profile == null)
                throw new BadHttpRequestException("A player needs a name and a profile.");

            lock (_Lock)
            {
                PlayerProfile known = FindPlayer(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
                profile.Name = name;
                profile.PublicId = known?.PublicId ?? (profile.PublicId == Guid.Empty ? Guid.NewGuid() : profile.PublicId);
                profile.DeviceProfiles = profile.DeviceProfiles ?? new List<ProfileData>();
                WriteFile(Path.Combine(_Folder, "profiles", Key(name.ToLowerInvariant()) + ".xml"), ToXml(profile));
            }
            return profile;
        }

        private List<PlayerProfile> Players()
        {
            string folder = Path.Combine(_Folder, "profiles");
            if (!Directory.Exists(folder))
                return new List<PlayerProfile>();
            lock (_Lock)
            {
                return Directory.GetFiles(folder, "*.xml").Select(file => FromXml<PlayerProfile>(File.ReadAllText(file))).ToList();
            }
        }

        private PlayerProfile FindPlayer(Func<PlayerProfile, bool> match)
        {
            return Players().FirstOrDefault(match);
        }

        private static bool PlaysAny(PlayerProfile player, HashSet<string> deploymentIds)
        {
            return player.DeviceProfiles != null && player.DeviceProfiles.Any(d => d.DeploymentId != null && deploymentIds.Contains(d.DeploymentId));
        }

        /// <summary>
        /// Every status the chosen players posted, each in a PlayerStatus element naming the player
        /// and the profile.
        /// </summary>
        private string Statuses(Func<PlayerProfile, bool> match)
        {
            var document = new XmlDocument { XmlResolver = null };
            XmlElement root = document.CreateElement("PlayerStatuses");
            document.AppendChild(root);
            foreach (PlayerProfile player in Players().Where(match))
            {
                string folder = Path.Combine(_Folder, "status", Key(player.PublicId.ToString()));
                if (!Directory.Exists(folder))
                    continue;
                foreach (string file in Directory.GetFiles(folder, "*.xml"))
                {
                    var status = new XmlDocument { XmlResolver = null };
                    status.Load(file);
                    XmlElement entry = document.CreateElement("PlayerStatus");
                    entry.SetAttribute("Name", player.Name);
                    entry.SetAttribute("PublicId", player.PublicId.ToString());
                    string profile = Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(file));
                    entry.SetAttribute("Profile", profile == NoProfileKey ? string.Empty : profile);
                    entry.AppendChild(document.ImportNode(status.DocumentElement, true));
                    root.AppendChild(entry);
                }
            }
            return document.OuterXml;
        }

        /// <summary>
        /// The multipart form of the screenshot upload: PlayerPublicId, ModifiedDate (round-trip
        /// time) and the image as File. The image keeps the modified time it was sent with.
        /// </summary>
        private async Task PostScreenshotAsync(HttpContext context)
        {
            IFormCollection form = await context.Request.ReadFormAsync();
            IFormFile file = form.Files["File"];
            if (file == null || !Guid.TryParse(form["PlayerPublicId"], out Guid publicId)
                || !DateTime.TryParse(form["ModifiedDate"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime modified))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                await context.Response.WriteAsync("A screenshot needs PlayerPublicId, ModifiedDate and File.");
                return;
            }

            string folder = Path.Combine(_Folder, "screenshots");
            Directory.CreateDirectory(folder);
            foreach (string old in Directory.GetFiles(folder, Key(publicId.ToString()) + ".*"))
                File.Delete(old);
            string extension = Path.GetExtension(file.FileName);
            string path = Path.Combine(folder, Key(publicId.ToString()) + (string.IsNullOrEmpty(extension) ? ".png" : extension));
            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                await file.CopyToAsync(stream);
            File.SetLastWriteTimeUtc(path, modified.ToUniversalTime());
            await context.Response.WriteAsync("Screenshot stored for " + publicId + ".");
        }

        #endregion

        #region Bodies and replies

        private static string Key(string value)
        {
            return Uri.EscapeDataString(value ?? string.Empty);
        }

        private static string ProfileKey(string profile)
        {
            return string.IsNullOrEmpty(profile) ? NoProfileKey : Key(profile);
        }

        private void WriteFile(string path, string text)
        {
            lock (_Lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, text);
            }
        }

        private static async Task<string> ReadTextAsync(HttpRequest request)
        {
            using (var reader = new StreamReader(request.Body, Encoding.UTF8))
                return await reader.ReadToEndAsync();
        }

        private static async Task<T> ReadBodyAsync<T>(HttpRequest request)
        {
            string text = (await ReadTextAsync(request)).Trim();
            return text.StartsWith("<") ? FromXml<T>(text) : JsonConvert.DeserializeObject<T>(text);
        }

        private static T FromXml<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }

        private static string ToXml<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private static bool AcceptsOnlyJson(HttpRequest request)
        {
            StringValues accept = request.Headers.Accept;
            return accept.Count > 0 && accept.All(a => a.Contains("json", StringComparison.OrdinalIgnoreCase));
        }

        private static Task ReplyAsync<T>(HttpContext context, T value)
        {
            if (AcceptsOnlyJson(context.Request))
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                return context.Response.WriteAsync(JsonConvert.SerializeObject(value));
            }
            return ReplyXmlAsync(context, ToXml(value));
        }

        private static Task ReplyXmlAsync(HttpContext context, string xml)
        {
            context.Response.ContentType = "application/xml; charset=utf-8";
            return context.Response.WriteAsync(xml);
        }

        private static async Task ReplyFileAsync(HttpContext context, string path, string contentType)
        {
            if (path == null || !File.Exists(path))
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            context.Response.ContentType = contentType;
            context.Response.GetTypedHeaders().LastModified = new DateTimeOffset(File.GetLastWriteTimeUtc(path));
            await context.Response.SendFileAsync(path);
        }

        #endregion
    }
}
