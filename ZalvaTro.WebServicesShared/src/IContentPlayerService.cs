/*
 * Declares the WCF REST contract a content player exposes over HTTP: paired GET and POST routes
 * that push a reader id, scoped either to a profile or to a channel, and a named command; GET
 * routes that return device, channel and profile settings, status and file info; and a screenshot
 * route. Each GET/POST pair shares one UriTemplate, so a caller may use either verb. Channel data
 * is reachable singly through a path segment or in bulk through the id query expression.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;

namespace ZalvaTro.WebServicesShared
{
	[ServiceContract(Namespace = "http//www.signage.example/player")]
	public interface IContentPlayerService
	{
		/// <summary>
		/// The path segment and the profile query value are bound by name from the UriTemplate; a
		/// query value left off the URL arrives as null.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "readerId/{readerId}?profile={profileName}")]
		void GetReaderId(string readerId, string profileName);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "readerId/{readerId}?profile={profileName}")]
		void PostReaderId(string readerId, string profileName);

		[OperationContract]
		[WebGet(UriTemplate = "readerIdByChannel/{readerId}?channel={channelId}")]
		void GetReaderIdByChannel(string readerId, string channelId);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "readerIdByChannel/{readerId}?channel={channelId}")]
		void PostReaderIdByChannel(string readerId, string channelId);

		[OperationContract]
		[WebGet(UriTemplate = "command/{commandName}")]
		void GetCommand(string commandName);

		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "command/{commandName}")]
		void PostCommand(string commandName);

		/// <summary>
		/// Returning Message lets the implementation build the response body itself instead of
		/// relying on data-contract serialization.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "devicesettings")]
		Message GetDeviceSettings();

		[OperationContract]
		[WebGet(UriTemplate = "devicestatus")]
		Message GetDeviceStatus();

		[OperationContract]
		[WebGet(UriTemplate = "channel/{channelId}/fileinfo")]
		Message GetChannelFileInfo(string channelId);

		/// <summary>
		/// The id query value is passed through unparsed as one string.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "channels/fileinfo?id={expr}")]
		Message GetChannelsFileInfo(string expr);

		[OperationContract]
		[WebGet(UriTemplate = "channel/{channelId}/settings")]
		Message GetChannelSettings(string channelId);

		[OperationContract]
		[WebGet(UriTemplate = "channels/settings?id={expr}")]
		Message GetChannelsSettings(string expr);

		[OperationContract]
		[WebGet(UriTemplate = "channel/{channelId}/status")]
		Message GetChannelStatus(string channelId);

		[OperationContract]
		[WebGet(UriTemplate = "channels/statuses?id={expr}")]
		Message GetChannelsStatuses(string expr);

		[OperationContract]
		[WebGet(UriTemplate = "profile/{profileName}/settings")]
		Message GetPlayerSettings(string profileName);

		[OperationContract]
		[WebGet(UriTemplate = "profile/{profileName}/status")]
		Message GetPlayerStatus(string profileName);

		[OperationContract]
		[WebGet(UriTemplate = "profile/{profileName}/completestatus")]
		Message GetPlayerCompleteStatus(string profileName);

		/// <summary>
		/// Returned as a raw Stream, which WCF web hosting writes out as the response body.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "profile/{profileName}/screenshot")]
		Stream GetPlayerScreenshot(string profileName);
	}
}
