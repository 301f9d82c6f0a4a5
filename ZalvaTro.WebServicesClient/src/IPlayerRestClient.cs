using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.WebServicesShared;

namespace ZalvaTro.WebServicesClient
{
	/// <summary>
	/// Calls of the player REST service (PlayerService.svc).
	/// </summary>
	public interface IPlayerRestClient
	{
		/// <summary>
		/// The profile is named separately from the player, so one player can hold several status
		/// profiles.
		/// </summary>
		string GetProfileStatus(string name, string profileName);
		string GetStatuses();
		string GetCompleteStatuses();
		string GetCompleteStatusesForDeploymentIds(List<string> deploymentIds);
		string GetCompleteStatusesForCriteria(List<PlayerSearchCriteriaItem> criteria);
		/// <summary>
		/// lastModified is nullable, so callers must handle a screenshot that comes without that
		/// time.
		/// </summary>
		Stream GetScreenshot(string name, out DateTime? lastModified);
		string GetFileInfo(string name);
		PlayerProfile GetPlayer(string name);
		List<PlayerProfile> GetPlayersForDeploymentIds(List<string> deploymentIds);
		List<PlayerProfile> GetPlayersForCriteria(List<PlayerSearchCriteriaItem> criteria);
		void PostProfileStatus(string id, string profileName, XmlElement node);
		/// <summary>
		/// Same call as the XmlElement overload, taking a typed status instead of a raw XML node.
		/// </summary>
		void PostProfileStatus(string id, string profileName, SignageStatus node);
		PlayerProfile PutPlayer(string name, PlayerProfile playerProfile);
		void PostFileInfo(string id, PostFileInfoRequest request);
	}
}
