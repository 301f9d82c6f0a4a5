/*
 * Client for the player endpoints of the Web API service, built on WebApiClientBase. Status calls
 * exchange XML, while player profiles, search criteria and file info use JSON. Each method builds
 * a relative path and escaped query and delegates to a base helper. The screenshot upload instead
 * posts a form through WebRequestHelper with the stored user name and password.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.WebServicesShared;

namespace ZalvaTro.WebServicesClient
{
    public class PlayerWebApiClient : WebApiClientBase
    {
        public PlayerWebApiClient(string zalvaTroServicesUrl, int port, string userName, string password) : 
            base(zalvaTroServicesUrl, port, userName, password)
        {
        }

        public XmlElement GetProfileStatus(string name, string profileName)
        {
            string path = "players/status";
            // A null profile name becomes an empty profile= value, so the parameter is always
            // present.
            var queryString = $"name={Uri.EscapeDataString(name)}&profile={Uri.EscapeDataString(profileName ?? string.Empty)}";

            return GetObjectXml<XmlElement>(path, queryString);
        }


        public XmlElement GetStatuses()
        {
            // An empty query requests the bare statuses path.
            return GetObjectXml<XmlElement>("statuses", string.Empty);
        }


        public Stream GetScreenshot(string name, out DateTime? lastModified)
        {
            const string path = "players/screenshot";
            var queryString = String.Format("name={0}", Uri.EscapeDataString(name));

            return GetAsStreamWithLastModified(path, queryString, out lastModified);
        }


        public void PostScreenshot(Stream filestream, string screenshotPath, Guid playerPublicId )
        {
            // Only the timestamp comes from screenshotPath; the uploaded bytes come from
            // filestream. The time is taken in UTC and sent in the round-trip "O" format.
            DateTime modified = File.GetLastWriteTimeUtc(screenshotPath);

            // The part is always named ScreenShot.png with type image/png, and the player id is
            // sent in the Guid's default string form.
            string responseFromServer = WebRequestHelper.PostScreenshot(this.GenerateRestUri("players/screenshot", string.Empty).AbsoluteUri,
                new FormFile
                {
                    Name = "ScreenShot.png",
                    ContentType = "image/png",
                    Stream = filestream
                } 
                , playerPublicId.ToString(), modified.ToString("O"), this._UserName, this._Password);
            // The null-conditional call skips logging when no logger is set.
            Logging.Logger?.Debug(responseFromServer);
        }


        public List<ContentFileInfo> GetFileInfo(string name)
        {
            const string path = "players/fileinfo";
            var queryString = String.Format("name={0}", Uri.EscapeDataString(name));

            return GetObjectJson<List<ContentFileInfo>>(path, queryString);
        }


        public PlayerProfile GetPlayer(string name)
        {
            const string path = "players";
            var queryString = string.Format("name={0}", Uri.EscapeDataString(name));

            return GetObjectJson<PlayerProfile>(path, queryString);
        }


        public List<PlayerProfile> GetPlayersForCriteria(List<PlayerSearchCriteriaItem> criteria)
        {
            // The criteria are posted as JSON and the reply is read as a JSON list of profiles.
            return PostObjectJson<List<PlayerSearchCriteriaItem>, List<PlayerProfile>>("players/playersforcriteria", string.Empty, criteria);
        }


        public void PostProfileStatus(string id, string profileName, string node)
        {
            string query = string.Empty;
            string path = $"players/{Uri.EscapeUriString(id)}/status";
            // A null, empty or whitespace profile name leaves the query empty.
            if (!string.IsNullOrWhiteSpace(profileName))
            {
                query = $"profile={Uri.EscapeDataString(profileName)}";
            }

            // Here the status body is a string, posted through the XML helper.
            PostObjectXml(path, query, node);
        }

        
        public PlayerProfile PostPlayer(string name, PlayerProfile playerProfile)
        {
            const string path = "players";
            var query = string.Format("name={0}", Uri.EscapeDataString(name));

            // Sends the profile with POST under players?name=... and returns the profile
            // deserialized from the reply.
            return PostObjectJson<PlayerProfile,PlayerProfile>(path, query, playerProfile);
        }


        public void PostFileInfo(string id, PostFileInfoRequest request)
        {
            string path = string.Format("players/{0}/fileinfo", Uri.EscapeUriString(id));

            // The request is posted as JSON; nothing from the reply is returned.
            PostObjectJson(path, string.Empty, request);
        }
    }
}
