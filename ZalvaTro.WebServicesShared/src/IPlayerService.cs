/*
 * Declares the server-side REST contract for players. It covers looking up and storing player
 * profiles, selecting profiles by deployment ids or search criteria posted in the body, receiving
 * status XML and file info posted by a player, and returning statuses, complete statuses, file
 * info and screenshots. Lookups take a name query value, while posts from a player carry an id in
 * the path. A trailing group of legacy routes keeps older path-only URL forms working alongside
 * the query-string forms.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml;
using System.ServiceModel.Channels;
using System.IO;

namespace ZalvaTro.WebServicesShared
{
    [ServiceContract(Namespace = "http://signage.example/")]
    public interface IPlayerService
    {

        [OperationContract]
        [WebGet(UriTemplate = "players?name={name}")]
        PlayerProfile GetPlayer(string name);

        /// <summary>
        /// POST is used because the id list travels in the request body, which a WebGet operation
        /// cannot bind.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "playersfordeployments")]
        List<PlayerProfile> GetPlayersForDeploymentIds(List<string> deploymentIds);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "playersforcriteria")]
        List<PlayerProfile> GetPlayersForCriteria(List<PlayerSearchCriteriaItem> criteria);

        /// <summary>
        /// The name query value identifies the player, and the profile in the body is the value
        /// sent.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "players?name={name}")]
        PlayerProfile PutPlayer(string name, PlayerProfile playerProfile);

        [OperationContract]
        [WebGet(UriTemplate = "players/status?name={name}&profile={profileName}")]
        Message GetProfileStatus(string name, string profileName);

        [OperationContract]
        [WebGet(UriTemplate = "statuses")]
        Message GetStatuses();

        /// <summary>
        /// The status arrives as an arbitrary XmlElement body, so its layout is not fixed by this
        /// contract.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "players/{id}/status?profile={profileName}")]
        void PostProfileStatus(string id, string profileName, XmlElement node);

        [OperationContract]
        [WebGet(UriTemplate = "completestatuses")]
        Message GetCompleteStatuses();

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "completestatusesfordeployments")]
        Message GetCompleteStatusesForDeploymentIds(List<string> deploymentIds);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "completestatusesforcriteria")]
        Message GetCompleteStatusesForCriteria(List<PlayerSearchCriteriaItem> criteria);

        [OperationContract]
        [WebGet(UriTemplate = "players/screenshot?name={name}")]
        Stream GetScreenshot(string name);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "players/{id}/fileinfo")]
        void PostFileInfo(string id, PostFileInfoRequest info);

        [OperationContract]
        [WebGet(UriTemplate = "players/fileinfo?name={name}")]
        Message GetFileInfo(string name);

        /// <summary>
        /// Legacy methods.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "players/{name}")]
        PlayerProfile PutPlayerLegacy(string name, PlayerProfile playerProfile);

        /// <summary>
        /// The legacy posts take the player id in the path and have no profile query value, unlike
        /// PostProfileStatus.
        /// </summary>
        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "players/{id}/devicestatus")]
        void PostDeviceStatusLegacy(string id, XmlElement node);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "players/{id}/deploymentstatus")]
        void PostDeploymentStatusLegacy(string id, XmlElement node);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "players/{id}/status")]
        void PostStatusLegacy(string id, XmlElement node);
    }
}
