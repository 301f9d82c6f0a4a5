/*
 * Synchronous client for the player endpoints of the REST service. Each method builds a relative
 * path and a query string and passes them to RestClientBase helpers, which return text, a stream,
 * a response or a deserialized object. Query values are escaped with Uri.EscapeDataString, and ids
 * placed in the path with Uri.EscapeUriString. Methods that read the body block on the task with
 * .Result, so callers wait on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Xml;

using ContentManager.DataModel;
using ZalvaTro.WebServicesShared;

namespace ZalvaTro.WebServicesClient
{
	public class PlayerRestClient : RestClientBase, IPlayerRestClient
	{
        public PlayerRestClient(string ZalvaTroServicesUrl, int Port, string UserName, string Password)
            : base(ZalvaTroServicesUrl, Port, UserName, Password)
        {
            // Assigned after the base constructor has run, so that constructor cannot see this
            // value.
            _serviceName = "PlayerService.svc";
        }


        public string GetProfileStatus(string name, string profileName)
        {
            const string path = "players/status";
            // A null profile is sent as an empty profile= value rather than left out, while a null
            // name makes EscapeDataString throw ArgumentNullException.
            var queryString = String.Format("name={0}&profile={1}", Uri.EscapeDataString(name), Uri.EscapeDataString(profileName ?? string.Empty));

            return GetAsString(path, queryString);
        }


	    public string GetStatuses()
	    {
	        return GetAsString("statuses");
	    }


	    public string GetCompleteStatuses()
	    {
	        return GetAsString("completestatuses");
	    }


        public string GetCompleteStatusesForDeploymentIds(List<string> deploymentIds)
        {
            var response = PostObject("completestatusesfordeployments", deploymentIds);

            // Returns the raw body text, blocking on ReadAsStringAsync until it is read.
            return response.Content.ReadAsStringAsync().Result;
        }


	    public string GetCompleteStatusesForCriteria(List<PlayerSearchCriteriaItem> criteria)
	    {
            var response = PostObject("completestatusesforcriteria", criteria);

	        return response.Content.ReadAsStringAsync().Result;
	    }


		public Stream GetScreenshot(string name, out DateTime? lastModified)
		{
			const string path = "players/screenshot";
			var queryString = String.Format("name={0}", Uri.EscapeDataString(name));

			return GetAsStreamWithLastModified(path, queryString, out lastModified);
		}


		public string GetFileInfo(string name)
		{
			const string path = "players/fileinfo";
			var queryString = String.Format("name={0}", Uri.EscapeDataString(name));

			return GetAsString(path, queryString);
		}


        public PlayerProfile GetPlayer(string name)
        {
            const string path = "players";
            var queryString = string.Format("name={0}", Uri.EscapeDataString(name));

            // Unlike the other reads, this sends through _httpClient directly and passes the
            // response through CheckHttpResponse before deserializing the body as a PlayerProfile.
            HttpResponseMessage response = this._httpClient.GetAsync(this.GenerateRestUri(path, queryString)).Result;
            response = CheckHttpResponse(response);

            return this.FromStream<PlayerProfile>(response.Content.ReadAsStreamAsync().Result);
        }


        public List<PlayerProfile> GetPlayersForDeploymentIds(List<string> deploymentIds)
        {
            var response = PostObject("playersfordeployments", deploymentIds);

            // The response body stream is deserialized by the base FromStream into a list of
            // profiles.
            return this.FromStream<List<PlayerProfile>>(response.Content.ReadAsStreamAsync().Result);
        }


        public List<PlayerProfile> GetPlayersForCriteria(List<PlayerSearchCriteriaItem> criteria)
        {
            var response = PostObject("playersforcriteria", criteria);

            return this.FromStream<List<PlayerProfile>>(response.Content.ReadAsStreamAsync().Result);
        }


		public void PostProfileStatus(string id, string profileName, System.Xml.XmlElement node)
		{
		    string query = string.Empty;
            string path = $"players/{Uri.EscapeUriString(id)}/status";
            // A null, empty or whitespace profile name sends no query string at all, only the
            // path.
            if (!string.IsNullOrWhiteSpace(profileName))
		    {
                query = $"profile={Uri.EscapeDataString(profileName)}";
            }

            PostObject(path, query, node);
		}

        /// <summary>
        /// Same request as the XmlElement overload, but with a SignageStatus body.
        /// </summary>
        public void PostProfileStatus(string id, string profileName, SignageStatus node)
        {
            string query = string.Empty;
            string path = $"players/{Uri.EscapeUriString(id)}/status";
            if (!string.IsNullOrWhiteSpace(profileName))
            {
                query = $"profile={Uri.EscapeDataString(profileName)}";
            }

            PostObject(path, query, node);
        }

        public PlayerProfile PutPlayer(string name, PlayerProfile playerProfile)
        {
            const string path = "players";
            var query = string.Format("name={0}", Uri.EscapeDataString(name));

            // Uses PUT and returns the profile that PutObject reads back from the reply.
            return PutObject(path, query, playerProfile);
        }


        public void PostFileInfo(string id, PostFileInfoRequest request)
        {
            string path = string.Format("players/{0}/fileinfo", Uri.EscapeUriString(id));

            // Any reply body is not returned to the caller.
            this.PostObject<PostFileInfoRequest>(path, request);
        }
	}
}
