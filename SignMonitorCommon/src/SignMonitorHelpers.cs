using ClientType = SignMonitorCommon.SignMonitorMessagePackets.ClientMessageType;
using ServerType = SignMonitorCommon.SignMonitorMessagePackets.ServerMessageType;
using CMClientType = SignMonitorCommon.SignMonitorMessagePackets.CMClientMessageType;
using CMServerType = SignMonitorCommon.SignMonitorMessagePackets.CMServerMessageType;

namespace SignMonitorCommon
{
	/// <summary>
	/// Message ids as the sign (client) side names them; the values are those of SignMonitorMessagePackets
	/// </summary>
	public static class SignMonitorHelpers
	{
		/// <summary>
		/// Messages a sign sends without a request, and the server requests a sign receives
		/// </summary>
		public enum SignMessageType
		{
			/// <summary>
			/// Every id here takes its value from the packet enums, so renumbering there changes
			/// these ids too. Two names with the same source member are the same id on the wire.
			/// </summary>
			Heartbeat = (int)ClientType.Heartbeat,

			/// <summary>
			/// The ids below come from the server enum, not the client enum used above. C# allows
			/// equal enum values, so if one matches Heartbeat both names share it and ToString may
			/// give either.
			/// </summary>
			Sign_Heartbeat_Response = (int)ServerType.HeartbeatResponse,
			Set_ID_Request = (int)ServerType.SetIdRequest,
			Get_Status_Request = (int)ServerType.StatusRequest,
			Get_Config_Request = (int)ServerType.ConfigRequest,
			Set_Config_Request = (int)ServerType.SetConfigRequest,
			/// <summary>
			/// The server's AssemblyRequest; the sign answers it with AssembliesResult.
			/// </summary>
			Get_Drivers_Request = (int)ServerType.AssemblyRequest,
			Nudge_Deployment_Request = (int)ServerType.NudgeDeploymentRequest,
			Nudge_Screenshot_Request = (int)ServerType.NudgeScreenshotRequest,
			Reboot_Sign_Request = (int)ServerType.RebootRequest,
			Restart_App_Request = (int)ServerType.RestartAppRequest,
			Terminate_App_Request = (int)ServerType.TerminateAppRequest,
			Flush_Content_Cache_Request = (int)ServerType.FlushContentCacheRequest,
			Nudge_Upload_Logs_Request = (int)ServerType.NudgeUploadLogsRequest,
			Nudge_Upload_Status_Request = (int)ServerType.NudgeUploadStatusRequest,
			/// <summary>
			/// The ProfileStatusRequest id, whatever the member name says.
			/// </summary>
			Profile_Update_Request = (int)ServerType.ProfileStatusRequest,
			Set_Profile_Update_Request = (int)ServerType.SetProfileStatusRequest,
			Get_Kiosk_Mode_Request = (int)ServerType.GetKioskModeRequest,
			Set_Kiosk_Mode_Request = (int)ServerType.SetKioskModeRequest,
			Get_Plugin_List_Request = (int)ServerType.PluginListRequest,
			Set_Plugin_List_Request = (int)ServerType.SetPluginListRequest,
			Get_Plugin_Config_Request = (int)ServerType.PluginConfigRequest,
			Set_Plugin_Config_Request = (int)ServerType.SetPluginConfigRequest
		}

		/// <summary>
		/// Requests a sign sends to the server
		/// </summary>
		public enum SignRequestType
		{
			/// <summary>
			/// A different client member from SignMessageType.Heartbeat.
			/// </summary>
			Heartbeat = (int)ClientType.HeartbeatRequest,
			// the sign asks for its id (and configuration) with a NeedIdRequest
			GetConfig = (int)ClientType.NeedIdRequest
		}

		/// <summary>
		/// Replies a sign sends to the server's requests
		/// </summary>
		public enum SignResponseType
		{
			IdAssigned = (int)ClientType.SetIdResponse,
			Status = (int)ClientType.StatusResponse,
			ConfigResult = (int)ClientType.ConfigResponse,
			SetConfigResult = (int)ClientType.SetConfigResponse,
			AssembliesResult = (int)ClientType.AssemblyResponse,
			NudgeDeploymentResult = (int)ClientType.NudgeDeploymentResponse,
			NudgeScreenshotResult = (int)ClientType.NudgeScreenshotResponse,
			RestartAppResult = (int)ClientType.RestartAppResponse,
			TerminateAppResult = (int)ClientType.TerminateAppResponse,
			FlushContentCacheResult = (int)ClientType.FlushContentCacheResponse,
			NudgeLogResult = (int)ClientType.NudgeUploadLogsResponse,
			NudgeStatusResult = (int)ClientType.NudgeUploadStatusResponse,
			ProfileStatusResult = (int)ClientType.ProfileStatusResponse,
			SetProfileStatusResult = (int)ClientType.SetProfileStatusResponse,
			GetKioskModeEnabled = (int)ClientType.GetKioskModeResponse,
			SetKioskModeResult = (int)ClientType.SetKioskModeResponse,
			GetPluginListResult = (int)ClientType.PluginListResponse,
			/// <summary>
			/// No reboot or plugin config replies here; those ids are named only in
			/// eSignMonitorMessages.
			/// </summary>
			SetPluginListResult = (int)ClientType.SetPluginListResponse
		}
	}

	/// <summary>
	/// Client to server message ids as the server side names them
	/// </summary>
	public enum eSignMonitorMessages
	{
		SignMonitor_Heartbeat = (int)ClientType.Heartbeat,
		/// <summary>
		/// The server side calls the sign's HeartbeatRequest a HeartbeatResponse and its
		/// NeedIdRequest a NeedIDResponse. Only the values decide the id.
		/// </summary>
		SignMonitor_HeartbeatResponse = (int)ClientType.HeartbeatRequest,
		SignMonitor_NeedIDResponse = (int)ClientType.NeedIdRequest,
		SignMonitor_SetIDResponse = (int)ClientType.SetIdResponse,
		SignMonitor_StatusResponse = (int)ClientType.StatusResponse,
		SignMonitor_ConfigResponse = (int)ClientType.ConfigResponse,
		SignMonitor_SetConfigResponse = (int)ClientType.SetConfigResponse,
		SignMonitor_AssemblyResponse = (int)ClientType.AssemblyResponse,
		SignMonitor_NudgeDeploymentResponse = (int)ClientType.NudgeDeploymentResponse,
		SignMonitor_NudgeScreenshotResponse = (int)ClientType.NudgeScreenshotResponse,
		SignMonitor_RebootResponse = (int)ClientType.RebootResponse,
		SignMonitor_RestartAppResponse = (int)ClientType.RestartAppResponse,
		SignMonitor_TerminateAppResponse = (int)ClientType.TerminateAppResponse,
		SignMonitor_FlushContentCacheResponse = (int)ClientType.FlushContentCacheResponse,
		SignMonitor_NudgeUploadLogsResponse = (int)ClientType.NudgeUploadLogsResponse,
		SignMonitor_NudgeUploadStatusResponse = (int)ClientType.NudgeUploadStatusResponse,
		SignMonitor_ProfileStatusResponse = (int)ClientType.ProfileStatusResponse,
		SignMonitor_SetProfileStatusResponse = (int)ClientType.SetProfileStatusResponse,
		SignMonitor_GetKioskModeResponse = (int)ClientType.GetKioskModeResponse,
		SignMonitor_SetKioskModeResponse = (int)ClientType.SetKioskModeResponse,
		SignMonitor_GetPluginListResponse = (int)ClientType.PluginListResponse,
		SignMonitor_SetPluginListResponse = (int)ClientType.SetPluginListResponse,
		SignMonitor_GetPluginConfigResponse = (int)ClientType.PluginConfigResponse,
		SignMonitor_SetPluginConfigResponse = (int)ClientType.SetPluginConfigResponse
	}

	/// <summary>
	/// Console message ids, both directions
	/// </summary>
	public enum CMMessageType
	{
		/// <summary>
		/// Console client ids come first, then server ids from a second enum. A value present in
		/// both makes two members equal.
		/// </summary>
		Alive_Message = (int)CMClientType.Heartbeat,
		Session_Request = (int)CMClientType.SessionRequest,
		Activity_Request = (int)CMClientType.ActivityRequest,
		Sign_Info_Request = (int)CMClientType.SignInformationRequest,
		Sign_Request = (int)CMClientType.SignRequest,
		Sign_Removal_Request = (int)CMClientType.RemoveRequest,
		Sign_List_Info_Request = (int)CMClientType.SignListInfoRequest,

		Session_Response = (int)CMServerType.SessionResponse,
		Activity_Response = (int)CMServerType.SignActivityResponse,
		Sign_Info_Response = (int)CMServerType.SignInformationResponse,
		Sign_Response = (int)CMServerType.SignResponse,
		Sign_Activity_Update = (int)CMServerType.SignActivityUpdateRequest,
		Sign_Removal_Response = (int)CMServerType.RemoveResponse,
		Sign_List_Info_Response = (int)CMServerType.SignListInfoResponse
	}
}
