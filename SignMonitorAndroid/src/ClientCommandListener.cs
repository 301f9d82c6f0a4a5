/*
 * Runs a UDP endpoint for a sign-monitoring protocol on Android. It binds a socket, keeps an
 * asynchronous receive loop armed, and passes received datagrams to a ClientMessageHandler whose
 * request delegates are wired back to the Process* methods here. Each handler answers the
 * requester's endpoint with a SignResponse or a SignPayloadResponse carrying the request's
 * transaction id; larger payloads such as XML-serialized device, drive, assembly, config or
 * preference data go through SendSignPayloadResponse, which splits them into fragments. Id
 * requests and heartbeats go to the configured server endpoint instead. The single socket in
 * _Client is shared by the receive and send paths, and StartSocket recreates it after failures
 * unless Exit has set _Disposing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using CommonShared;
using ContentManager.DataModel;
using ContentManager.Util;
using log4net;
using SignMonitorCommon;
using static SignMonitorCommon.SignMonitorMessagePackets;
using RENRORIX.Contracts;

namespace SignMonitor
{
	public class ClientCommandListener
	{
		/// <summary>
		/// Shared by the receive loop and Send; null while no socket exists, which both paths check
		/// before use.
		/// </summary>
		protected UdpClient _Client;
		/// <summary>
		/// Server endpoint resolved in the constructor; used only for messages this class starts
		/// itself (id request, heartbeats), while replies go to each request's SenderEndpoint.
		/// </summary>
		protected IPEndPoint _ReceiverEndPoint;
		/// <summary>
		/// Address and port the socket binds to; reused each time StartSocket recreates the client.
		/// </summary>
		protected IPEndPoint _LocalEndPoint;
		/// <summary>
		/// Once set by Exit, StartSocket stops creating sockets, which ends the receive loop and
		/// the restart attempts in Send and ReceivePacket.
		/// </summary>
		protected bool _Disposing;

		/// <summary>
		/// Parses incoming packets, holds the machine id, sequence number and transaction values
		/// copied into outgoing messages, and invokes the delegates wired in Initialize.
		/// </summary>
		public ClientMessageHandler MessageHandler;
		public FragmentSequencer Sequencer = new FragmentSequencer();
		/// <summary>
		/// Stamped on the NeedIdRequest and on every SignPayloadResponse header.
		/// </summary>
		protected uint _PlatformTypeId; //this is used for sending platform type

		/// <summary>
		/// Source of the key/value pairs reported by ProcessProfileStatusRequest; filled from the
		/// service container in the constructor.
		/// </summary>
		private readonly Android.Content.ISharedPreferences _Preferences;

		public ILog Log { get; set; }

		/// <summary>
		/// Static so the static receive path and the helper classes can share one logger;
		/// Initialize copies it into those classes.
		/// </summary>
		public static ILog Logger { get; set; }

		public ISystemConfig RenrorixConfig { get; set; }

		/// <summary>
		/// Must run before StartSocket, because packets arriving on the new socket are handed
		/// straight to MessageHandler.
		/// </summary>
		protected void Initialize()
		{
			// These assignments copy the current reference, so a Logger set after construction is
			// not seen by FragmentSequencer or ClientMessageHandler.
			FragmentSequencer.Logger = Logger;
			ClientMessageHandler.Logger = Logger;
			MessageHandler = new ClientMessageHandler();
			// Each request type the handler decodes is routed to the matching Process* method; a
			// request type with no delegate here gets no answer from this class.
			MessageHandler.ConfigRequestDelegate += ProcessConfigRequest;
			MessageHandler.AssemblyRequestDelegate += ProcessAssemblyRequest;
			MessageHandler.TerminateAppRequestDelegate += ProcessTerminateAppRequest;
			MessageHandler.RestartAppRequestDelegate += ProcessRestartAppRequest;
			MessageHandler.NudgeDeploymentRequestDelegate += ProcessDeploymentNudgeRequest;
			MessageHandler.FlushContentCacheRequestDelegate += ProcessFlushContentCacheRequest;
			MessageHandler.NudgeUploadLogsRequestDelegate += ProcessNudgeUploadLogsRequest;
			MessageHandler.NudgeUploadStatusRequestDelegate += ProcessNudgeUploadStatusRequest;
			MessageHandler.NudgeScreenshotRequestDelegate += ProcessNudgeUploadScreenshotRequest;
			MessageHandler.ProfileStatusRequestDelegate += ProcessProfileStatusRequest;
			MessageHandler.GetPluginListRequestDelegate += ProcessPluginListRequest;			
		}

		// remoteAddress from config could be an actual ipv4 or ipv6 address or a hostname. The value needs to be validated and possibly converted. 
		// This is required for handling the Android Tablet putting the server URL in the udp config as a hostname
		// loopback address is used by default - ipv4 127.0.0.1
		public ClientCommandListener(IMCPServiceContainer globalServiceContainer, string remoteAddress, ushort remotePort, IPAddress bindAddress,
			ushort bindPort, uint platformTypeId)
		{
			// Named system events are subscribed once here and fired later by the deployment-nudge
			// and flush-cache handlers.
			var sysEventSvc = globalServiceContainer.GetService<IMCPSystemEventNotify>();
			sysEventSvc.Subscribe("ReDeploymentEventTrigger", out _DeploymentCheckEvent);
			sysEventSvc.Subscribe("FlushContentCache", out _FlushContentCacheEvent);
			_PlatformTypeId = platformTypeId;
			// Loopback is the result whenever the address is null, fails to parse, or resolves to
			// no IPv4 address.
			var serverip = IPAddress.Loopback;

			// A non-empty value that is not an IPv4 literal (a hostname, or any other text) goes
			// through DNS; null, empty or IPv4 text goes to the parse branch below, where null
			// leaves loopback in place.
			if (!String.IsNullOrEmpty(remoteAddress) && !MiscUtilityFunctions.IsIPv4(remoteAddress))
			{
				try
				{
					// Resolution blocks the constructor until DNS answers or throws.
					var ips = Dns.GetHostAddresses(remoteAddress);
					if (ips.Length > 0)
						foreach (var ip in ips)
						{
							// Only IPv4 results are accepted, and the first one wins; if none is
							// IPv4, serverip keeps its loopback value.
							if (!MiscUtilityFunctions.IsIPv4(ip.ToString())) continue;
							serverip = ip;
							break;
						}
				}
				catch (Exception e)
				{
					if (Logging.Logger != null) Logging.Logger.Debug(string.Format("SignMonitor server IP address from configuration: {0}, exception trying to GetHostAddress", remoteAddress), e );
					// Any resolution failure, such as an unknown host, is logged at debug level
					// and falls back to loopback.
					serverip = IPAddress.Loopback;
				}
			}
			else
				if (remoteAddress != null && !IPAddress.TryParse(remoteAddress, out serverip))
				{
					// A failed TryParse sets its out value to null, so loopback must be assigned
					// again here; an empty string also ends up here.
					if (Logging.Logger != null) Logging.Logger.Debug(string.Format("SignMonitor server IP address from configuration: {0}, could not pe parsed as a valid IPAddress. Defaulting to 127.0.0.1", remoteAddress));
					serverip = IPAddress.Loopback;
				}
			// _Preferences is only set from the service container, so it stays null if that
			// service is not registered.
			if (_Preferences == null)
				_Preferences = globalServiceContainer.GetService<Android.Content.ISharedPreferences>();

			_ReceiverEndPoint = new IPEndPoint(serverip, remotePort);
			_LocalEndPoint = new IPEndPoint(bindAddress, bindPort);
			// Handler wiring comes before the socket opens so that no packet can arrive before its
			// delegates exist.
			Initialize();
			StartSocket();
		}


		/// <summary>
		/// Creates or recreates the socket and arms the first receive; it is called at
		/// construction, when re-arming a receive fails, and when Send finds no client.
		/// </summary>
		private void StartSocket()
		{
			try
			{
				// Closing the old socket first frees the bound port so the new UdpClient can bind
				// the same local endpoint; a pending receive on the old socket then ends with
				// ObjectDisposedException.
				if (_Client != null)
					_Client.Close();
				// After Exit, the old socket is closed and none is created, so later sends and
				// receives see null.
				if (_Disposing)
				{
					_Client = null;
					return;
				}
				// Both socket buffers are set to 163840 bytes (160 KiB) so that bursts of payload
				// fragments are less likely to be dropped by the OS.
				_Client = new UdpClient(_LocalEndPoint) { Client = { SendBufferSize = 163840, ReceiveBufferSize = 163840 } };
				// The listener itself is passed as state because ReceiveCallback is static and
				// needs it to reach the instance.
				_Client.BeginReceive(ReceiveCallback, this);
				
			}
			catch (Exception e)
			{
				if (Logging.Logger != null) Logging.Logger.Error(e);
				// A failed bind leaves no client; the next Send will try StartSocket again.
				_Client = null;
			}
		}

		/// <summary>
		/// Entry point for each completed receive; it recovers the listener from AsyncState and
		/// does nothing if the state is not a listener.
		/// </summary>
		protected static void ReceiveCallback(IAsyncResult ar)
		{
			var client = ar?.AsyncState as ClientCommandListener;
			client?.ReceivePacket(ar);
		}

		/// <summary>
		/// Completes one receive, re-arms the next one, and only then processes the datagram, so a
		/// slow handler does not stop reception.
		/// </summary>
		protected void ReceivePacket(IAsyncResult ar)
		{
			// Placeholder that EndReceive overwrites with the sender's address and port; that
			// endpoint is passed on as the reply target.
			var epr = new IPEndPoint(IPAddress.Any, 0);
			byte[] msg = null;

			try
			{
				if (_Client != null)
					msg = _Client.EndReceive(ar, ref epr);
			}
			catch (ObjectDisposedException)
			{
				// Expected when Exit or StartSocket closes the socket while a receive is pending;
				// it is treated as no data and not logged.
				msg = null;
			}
			catch (Exception e)
			{
				Logger.Error("Unexpected exception while trying to retrieve the UDP multicast data.", e);
				msg = null;
			}

			try
			{
				// When _Client is null (after Exit or a failed restart) no receive is armed and
				// the loop stops.
				_Client?.BeginReceive(ReceiveCallback, this);
			}
			catch (Exception e)
			{
				Logger.Error("Unexpected exception while trying to retrieve the UDP multicast data.", e);
				// If re-arming throws, the socket is rebuilt, which closes the old one and arms a
				// fresh receive.
				StartSocket();
			}


			// The datagram is still processed even if re-arming failed, because msg was read
			// before that step.
			if (msg != null)
			{
				MessageProcessing(epr, msg);
			}
		}

		/// <summary>
		/// Exceptions from the handler or the Process* methods it calls are logged here so they do
		/// not escape the receive callback.
		/// </summary>
		protected void MessageProcessing(IPEndPoint sender, byte[] inmsg)
		{
			try
			{
				// Null and zero-length datagrams are dropped without reaching the handler.
				if (inmsg != null && inmsg.Any())
				{
					MessageHandler.HandleIncomingMessage(inmsg, inmsg.Length, sender);
				}
			}
			catch (Exception e)
			{
				Log.Error("Unexpected exception processing UDP data.", e);
			}
		}


		/// <summary>
		/// Sends a GetConfig-type id request to the server, carrying the hardware id and platform
		/// type so the server can assign a machine id; failures are only logged.
		/// </summary>
		public void SendNeedIdRequest()
		{
			try
			{
				// Create the Id Request
				NeedIdRequest requestmessage = new NeedIdRequest()
				{
					RequestType = (int)SignMonitorHelpers.SignRequestType.GetConfig, // currently, the client only supports getting config data
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = MessageHandler.Transaction,
					PlatformTypeID = _PlatformTypeId,
					HardwareMachineId = MessageHandler.HardwareMachineId
				};

				// Serialize the message and send it to the server
				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(requestmessage);

				// Goes to the server endpoint resolved in the constructor, not to any requester.
				Send(data, _ReceiverEndPoint);

			}
			catch (Exception e)
			{
				Log.ErrorFormat("Exception while attempting to send Id Request. Endpoint: {0}:{1}. Message: {2}",
					_ReceiverEndPoint.Address, _ReceiverEndPoint.Port, e.Message);
			}
		}

		/// <summary>
		/// Answers an id assignment with an IdAssigned payload holding this device's XML
		/// description; it returns false only when building or sending throws.
		/// </summary>
		public bool SendAssignIdResponse(SignMonitorPacket<SignRequest> info)
		{
			bool result;

			// Need to send an IdAck (here it is a SignPayloadResponse with the appropriate xml content to hold device info
			// Assign the message fields
			try
			{
				// The device info is serialized to XML bytes in memory and sent as the payload.
				var cdi = GetDeviceInfo();
				var cdiSerializer = SerializerBuilder.GetSerializer(typeof(ClientDeviceInfo), "ClientDeviceInfo");
				byte[] cdiSerialized;
				using (var ms = new MemoryStream())
				using (var w = XmlWriter.Create(ms))
				{
					cdiSerializer.Serialize(w, cdi);
					cdiSerialized = ms.ToArray();
				}

				// The machine id is taken from the incoming request rather than from
				// MessageHandler, so the reply carries the id the server just assigned; a negative
				// id falls back to MessageHandler's value inside SendSignPayloadResponse.
				result = SendSignPayloadResponse((int)SignMonitorHelpers.SignResponseType.IdAssigned, SUCCESS, info.SignMessage.TransactionId,
					cdiSerialized,
					info.SenderEndpoint, info.SignMessage.AssignedMachineId);
			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting function: SendAssignIdResponse:", e);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Collects assembly name and version, SDK levels, build fields and three system-property
		/// serial numbers into one ClientDeviceInfo.
		/// </summary>
		private ClientDeviceInfo GetDeviceInfo()
		{
			var cdi = new ClientDeviceInfo();
			var asm = MiscUtilityFunctions.GetAssembly();
			cdi.AssemblyName = asm.GetName().Name;
			cdi.ContentPlayerVersion = asm.GetName().Version.ToString();
			var platformTypeId = Android.OS.Build.VERSION.SdkInt.ToString();
			var appTargetSDK = Android.App.Application.Context.ApplicationInfo.TargetSdkVersion.ToString();

			// Empty values are replaced so the reported fields are not blank: the target SDK
			// becomes "Unavailable", and the OS SDK falls back to the Build.VERSION.Sdk string.
			if (String.IsNullOrEmpty(appTargetSDK))
			{
				appTargetSDK = "Unavailable";
			}
			if (String.IsNullOrEmpty(platformTypeId))
			{
				platformTypeId = Android.OS.Build.VERSION.Sdk;
			}
			cdi.AppTargetSdk = appTargetSDK;
			cdi.OSSdk = platformTypeId;
			cdi.Release = Android.OS.Build.VERSION.Release;
			
			cdi.Hardware = Android.OS.Build.Hardware;
			cdi.Manufacturer = Android.OS.Build.Manufacturer;
			cdi.Model = Android.OS.Build.Model;
			cdi.Product = Android.OS.Build.Product;
			cdi.BuildSerialNumber = Android.OS.Build.Serial;

			// These values are manufacturer-dependent and are used to help track down revisions of the hardware.
			cdi.SysSerialNumber = GetManufacturerSerialNumber("sys.serialnumber");
			cdi.RilSerialNumber = GetManufacturerSerialNumber("ril.serialnumber");
			cdi.RoSerialNo = GetManufacturerSerialNumber("ro.serialno");
			
			return cdi;
		}
		
		/// <summary>
		/// Accesses the device through delegation to retrieve the sys/ril/ro serial numbers.
		/// This API is not normally accessible from third party apps, hence the reflection monkey business.
		/// Reference: http://developer.android.com/guide/practices/verifying-apps-art.html#get
		/// </summary>
		public string GetManufacturerSerialNumber(string serialType)
		{
			Java.Lang.String serialNumber;

			try
			{
				// Looks up android.os.SystemProperties by name and invokes its static get(String)
				// through reflection, passing the requested property key.
				var c = Java.Lang.Class.ForName("android.os.SystemProperties");
				serialNumber = (Java.Lang.String)c
					.GetMethod("get", new Java.Lang.Class[] { Java.Lang.Class.FromType(typeof(Java.Lang.String)) })
					.Invoke(c, serialType);
			}
			catch (Exception)
			{
				// Any failure in the reflective lookup or call yields the text "unknown" rather
				// than an exception.
				serialNumber = new Java.Lang.String("unknown");
			}

			return serialNumber.ToString();
		}

		/// <summary>
		/// Replies to a kiosk-mode query with ResponseCode 1 when enabled is true and 0 otherwise;
		/// the state itself is supplied by the caller.
		/// </summary>
		public bool ProcessGetKioskModeRequest(SignMonitorPacket<SignRequest> request, bool enabled)
		{
			try
			{
				//Create and send the response with the resultCode equal to the KioskMode with value of true or false
				SignResponse requestmessage = new SignResponse()
				{
					ResponseType = (int) SignMonitorHelpers.SignResponseType.GetKioskModeEnabled,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,	
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = (enabled == true ? 1U : 0U)
				};

				byte[] responseData = SignMonitorMessagePackets.SerializeMsgHdr(requestmessage);
				
				Send(responseData, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: SendGetKioskModeResponse", e);
			}
			// Returns true whether or not the send succeeded; send errors only reach the log.
			return true;
		}

		/// <summary>
		/// Same reply shape as the get variant, but with the SetKioskModeResult response type and
		/// the request's transaction id.
		/// </summary>
		public bool ProcessSetKioskModeRequest(SignMonitorPacket<SignPayloadRequest> request, bool enabled)
		{
			try
			{
				Log?.Debug($"ClientCommandListener - Sending Set Kiosk Mode response: {enabled}");

				//Create and send the response with the resultCode equal to the KioskMode with value of true or false
				SignResponse requestmessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.SetKioskModeResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = (enabled == true ? 1U : 0U)
				};

				byte[] responseData = SignMonitorMessagePackets.SerializeMsgHdr(requestmessage);

				Send(responseData, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: SendGetKioskModeResponse", e);
			}
			return true;
		}

		/// <summary>
		/// Sends a plain heartbeat to the server; it is built as a message type, not a request
		/// type, and errors are only logged.
		/// </summary>
		public void SendHeartbeat()
		{
			try
			{
				// Create the Heartbeat message
				Heartbeat requestmessage = new Heartbeat()
				{
					MessageType = (int)SignMonitorHelpers.SignMessageType.Heartbeat,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
				};

				// Serialize the message and send it to the server
				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(requestmessage);

				Send(data, _ReceiverEndPoint);
			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting to send heartbeat:", e);
			}
		}

		/// <summary>
		/// Sends the heartbeat as a request type rather than a message type, going to the same
		/// server endpoint.
		/// </summary>
		public void SendHeartbeatWithAck()
		{
			try
			{
				// Create the Heartbeat message
				HeartbeatWithRequest requestmessage = new HeartbeatWithRequest()
				{
					RequestType = (int)SignMonitorHelpers.SignRequestType.Heartbeat,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
				};

				// Serialize the message and send it to the server
				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(requestmessage);

				Send(data, _ReceiverEndPoint);
			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting function: SendHeartbeatWithAck:", e);
			}
		}

		/// <summary>
		/// Builds a status payload from the caller's signStatus bytes plus drive information and
		/// sends it as a Status response; it returns false only if an exception is thrown while
		/// building or sending.
		/// </summary>
		public bool ProcessStatusRequest(IPEndPoint senderEndpoint, uint transactionId, byte[] signStatus)
		{
			var result = true;
			try
			{
				// The drive list is serialized to XML bytes first and stored inside ClientStatus,
				// which is then serialized again, so the drive XML travels as a byte field within
				// the status XML.
				var cd = GetDriveInfo();
				var cdSerializer = SerializerBuilder.GetSerializer(typeof(ClientDrives), "ClientDrives");
				byte[] cdSerialized;
				using (var ms = new MemoryStream())
				using (var w = XmlWriter.Create(ms))
				{
					cdSerializer.Serialize(w, cd);
					cdSerialized = ms.ToArray();
				}

				// Assign the message fields 
				ClientStatus clientStatus = new ClientStatus()
				{
					SignStatus = signStatus,
					DiskInfo = cdSerialized,
					
				};



				var cssSerializer = SerializerBuilder.GetSerializer(typeof(ClientStatus), "ClientStatus");
				byte[] cssSerialized;
				using (var ms = new MemoryStream())
				using (var w = XmlWriter.Create(ms))
				{
					cssSerializer.Serialize(w, clientStatus);
					cssSerialized = ms.ToArray();
				}


				// The status reply goes to the endpoint given by the caller, using this listener's
				// machine id because no assignedId is passed.
				SendSignPayloadResponse((int)SignMonitorHelpers.SignResponseType.Status, SUCCESS, transactionId,
					cssSerialized,
					senderEndpoint);

			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting function: ProcessSendStatusRequest:", e);
				result = false;
			}

			return result;
		}

		//for new drive info request
		public ClientDrives GetDriveInfo()
		{
			// Returns one ClientDrive per entry from DriveInfo.GetDrives; fields that cannot be
			// read stay at their defaults instead of failing the whole list.
			var drives = new ClientDrives(); ;

			var smDrives = DriveInfo.GetDrives();
			foreach (var d in smDrives)
			{
				var cd = new ClientDrive();
				// Each property is read in its own try so that one failing getter does not lose
				// the others.
				try
				{
					if (!String.IsNullOrEmpty(d.Name))
					{
						cd.Name = d.Name;
					}
				}
				catch
				{
				}

				try
				{
					if (!String.IsNullOrEmpty(d.DriveType.ToString()))
					{
						cd.DriveType = d.DriveType.ToString();
					}
				}
				catch
				{
				}

				try
				{
					// Label and format are read only from ready drives; space values are still
					// attempted below for drives that are not ready.
					if (d.IsReady)
					{
						try
						{
							if (!String.IsNullOrEmpty(d.VolumeLabel))
							{
								cd.VolumeLabel = d.VolumeLabel;
							}
						}
						catch
						{
						}

						try
						{
							if (!String.IsNullOrEmpty(d.DriveFormat))
							{
								cd.DriveFormat = d.DriveFormat;
							}
						}
						catch
						{
						}
					}
					// Space figures are gathered even for drives that are not ready; any failure
					// there is swallowed and the drive is still added.
					GetDriveSpaceInfo(d, ref cd);
				}
				catch
				{
				}
				// The drive is added in every case, so the output count always equals the number
				// of drives found.
				drives.Drives.Add(cd);
			}

			return drives;
		}
		/// <summary>
		/// Fills free, total and usable space, preferring the values reported by Java's File for
		/// the drive's root directory and falling back to the .NET DriveInfo values.
		/// </summary>
		private void GetDriveSpaceInfo(DriveInfo info, ref ClientDrive drive)
		{
			// A Java file handle on the root directory is used because its space queries can
			// report sizes where DriveInfo gives zero on Android.
			var jIoHandle = new Java.IO.File(info.RootDirectory.FullName);

			try
			{
				if (!String.IsNullOrEmpty(jIoHandle.FreeSpace.ToString()))
				{
					drive.TotalFreeSpace = jIoHandle.FreeSpace;
				}
				// Fallback example: Java reports 0 free bytes and DriveInfo reports 5,000,000, so
				// TotalFreeSpace becomes 5,000,000; if both are 0 it stays 0.
				if (drive.TotalFreeSpace == 0 && info.TotalFreeSpace != 0)
				{
					drive.TotalFreeSpace = info.TotalFreeSpace;
				}
			}
			catch
			{
			}

			try
			{
				if (!String.IsNullOrEmpty(jIoHandle.TotalSpace.ToString()))
				{
					drive.TotalSize = jIoHandle.TotalSpace;
				}
				if (drive.TotalSize == 0 && info.TotalSize != 0)
				{
					drive.TotalSize = info.TotalSize;
				}
			}
			catch
			{
			}

			try
			{
				if (!String.IsNullOrEmpty(jIoHandle.UsableSpace.ToString()))
				{
					drive.UsableSpace = jIoHandle.UsableSpace;
				}
				if (drive.UsableSpace == 0 && info.AvailableFreeSpace != 0)
				{
					drive.UsableSpace = info.AvailableFreeSpace;
				}
			}
			catch
			{
			}
		}



		/// <summary>
		/// Sends the bytes of PluginList.xml from the plugin config directory as a
		/// GetPluginListResult payload, or FAILURE with a fixed four-byte payload when no bytes
		/// were obtained.
		/// </summary>
		public bool ProcessPluginListRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				uint resultCode = SUCCESS;
				byte[] response = null;

				if (RenrorixConfig != null)
				{
					// The directory path is only available on the concrete SystemConfig type, so
					// any other ISystemConfig implementation yields no payload and a FAILURE
					// reply.
					var sc = RenrorixConfig as SystemConfig;
					if (sc != null)
					{
						response = MiscUtilityFunctions.FileToBytes(Path.Combine(sc.FullPluginConfigDirectory, @"PluginList.xml"));
					}
				}

				// A null payload is replaced so the reply still goes through the fragmenting path
				// with a non-empty body.
				if (response == null)
				{
					resultCode = FAILURE;
					response = new byte[] { 20, 20, 20, 20 };
				}

				SendSignPayloadResponse((int) SignMonitorHelpers.SignResponseType.GetPluginListResult, resultCode,
					request.SignMessage.TransactionId, response, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessConfigRequest", e);
			}
			return true;
		}
		/// <summary>
		/// Returns the raw system configuration bytes as a ConfigResult; with no config object or
		/// no bytes it answers FAILURE with a fixed four-byte payload.
		/// </summary>
		public bool ProcessConfigRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				uint resultCode = SUCCESS;
				byte[] configData = null;

				if (RenrorixConfig != null)
				{
					configData = RenrorixConfig.SystemConfigBytes;
				}


				if (configData == null)
				{
					resultCode = FAILURE;
					configData = new byte[] { 20, 20, 20, 20 };
				}

				SendSignPayloadResponse((int)SignMonitorHelpers.SignResponseType.ConfigResult, resultCode,
					request.SignMessage.TransactionId, configData, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessConfigRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Reports all shared preferences as persisted variables under one profile key, serialized
		/// to XML; it replies FAILURE with a fixed four-byte payload when RenrorixConfig is null.
		/// </summary>
		public bool ProcessProfileStatusRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				uint resultCode = SUCCESS;
				byte[] profileData = null;

				// The preferences themselves do not come from RenrorixConfig, but this null check
				// still decides whether any profile data is sent.
				if (RenrorixConfig != null)
				{
					// For Android the only one profile will be instantiated while playing. Hence the profile will be (global)
					var sharedPreferencesKeyValuePair = new SerializableDictionary<string, object>(_Preferences.All);
					var preferencesDict = new SerializableDictionary<string, SerializableDictionary<string, object>>
					{
						{"(global)", sharedPreferencesKeyValuePair}
					};

					var profileStatus = new ProfileStatus()
					{
						PersistedVariables = preferencesDict
					};

					var npxSerializer = SerializerBuilder.GetSerializer(typeof(ProfileStatus), "ProfileStatus");

					using (var ms = new MemoryStream())
					using (var w = XmlWriter.Create(ms))
					{
						npxSerializer.Serialize(w, profileStatus);
						profileData = ms.ToArray();
					}

					// The whole serialized profile is written to the debug log, including every
					// preference value.
					Logging.Logger.Debug(System.Text.Encoding.UTF8.GetString(profileData));

				}

				if (profileData == null)
				{
					resultCode = FAILURE;
					profileData = new byte[] { 20, 20, 20, 20 };
				}

				SendSignPayloadResponse((int) SignMonitorHelpers.SignResponseType.ProfileStatusResult, resultCode,
					request.SignMessage.TransactionId, profileData, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessProfileStatusRequest:", e);
			}
			return true;
		}

		/// <summary>
		/// Lists each Zalvatro assembly with its name and version as an XML payload in an
		/// AssembliesResult reply.
		/// </summary>
		public bool ProcessAssemblyRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				var zalvatro = MiscUtilityFunctions.GetAllZalvatroAssemblies();
				var sa = new ClientAssemblies();
				foreach (var assembly in zalvatro)
				{
					// Assemblies without a name are skipped and are not reported.
					if (String.IsNullOrEmpty(assembly.GetName().Name)) continue;
					var ca = new ClientAssembly
					{
						Name = assembly.GetName().Name,
						Version = assembly.GetName().Version.ToString()
					};
					sa.Assemblies.Add(ca);
				}


				// serialize the client assemblies list
				var caSerializer = SerializerBuilder.GetSerializer(typeof(ClientAssemblies), "ClientAssemblies");
				byte[] caSerialized;
				using (var ms = new MemoryStream())
				using (var w = XmlWriter.Create(ms))
				{
					caSerializer.Serialize(w, sa);
					caSerialized = ms.ToArray();
				}
				// send the result

				SendSignPayloadResponse((int)SignMonitorHelpers.SignResponseType.AssembliesResult, SUCCESS, request.SignMessage.TransactionId, caSerialized,
					request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessAssemblyRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Sends a response header alone or a fragmented payload to the requester, and returns
		/// false only if an exception is thrown. An assignedId below zero (the default -1) means
		/// MessageHandler.AssignedMachineId is used instead.
		/// </summary>
		public bool SendSignPayloadResponse(int response, uint resultCode, uint transaction, byte[] payload, IPEndPoint requesterEndpoint, int assignedId = -1)
		{
			var assigned = assignedId < 0 ? MessageHandler.AssignedMachineId : assignedId;
			var result = true;
			try
			{
				// Assign the message fields
				var signPayloadResponse = new SignPayloadResponse
				{
					ResponseType = response,
					AssignedMachineId = assigned,
					TransactionId = transaction,
					ResponseCode = resultCode,
					PlatformTypeID = _PlatformTypeId
				};
				// Determine whether the payload is larger than a packet, and if so send each message as well as the payload size
				if (payload != null && payload.Any())
				{
					uint maxMessageFragmentSize;
					// CreateFragments decides how many packets the payload needs and the maximum
					// fragment size; every fragment carries the same total size, packet count and
					// maximum size so the receiver can reassemble them.
					PacketSequenceFragment[] packetMetadata = FragmentSequencer.CreateFragments(payload.Length, out maxMessageFragmentSize);

					signPayloadResponse.TotalPayloadSize = (uint)payload.Length;
					signPayloadResponse.TotalPackets = (uint)packetMetadata.Length;
					signPayloadResponse.MaxPayloadFragmentSize = maxMessageFragmentSize;

					// Counts packets sent since the last pause; because it is compared before
					// incrementing, the pause comes before packets 22, 44, 66 and so on, that is,
					// once every 22 packets.
					int burstCount = 0;

					foreach (var metaData in packetMetadata)
					{
						if (burstCount++ > 20)
						{
							burstCount = 0;
							// this is INTENTIONALLY a short delay for large transfers -We have encountered issues with the sending of large images collided with a flood of other traffic
							Thread.Sleep(10);
						}
						// The same response object is reused, so only the sequence number and
						// packet index change per fragment; the sequence number is read from
						// MessageHandler for each packet.
						signPayloadResponse.SequenceNumber = MessageHandler.SequenceNumber;
						signPayloadResponse.PacketIndex = metaData.PacketIndex;



						// Each datagram holds the header plus the slice of the payload from
						// StartIndex for FragmentLength bytes.
						byte[] data = SignMonitorMessagePackets.SerializeMsgPartPayload(signPayloadResponse, payload, (int)metaData.StartIndex, (int)metaData.FragmentLength);

						Send(data, requesterEndpoint);
					}
				}
				else
				{
					// An empty or null payload still produces one header-only packet declaring
					// zero payload bytes and one packet in total.
					signPayloadResponse.TotalPayloadSize = 0;
					signPayloadResponse.TotalPackets = 1;
					signPayloadResponse.MaxPayloadFragmentSize = MAX_CLIENT_DATA_BUFFER;
					signPayloadResponse.SequenceNumber = MessageHandler.SequenceNumber;
					signPayloadResponse.PacketIndex = 0;
					byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(signPayloadResponse);

					Send(data, requesterEndpoint);
				}

			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting to send sign payload result: " + response, e);
				result = false;
			}

			return result;
		}

		/// <summary>
		/// Filled by the Subscribe calls in the constructor; fired after the nudge-deployment and
		/// flush-cache replies are sent.
		/// </summary>
		private readonly RENRORIX.Contracts.IMCPSystemEvent _DeploymentCheckEvent;
		private readonly RENRORIX.Contracts.IMCPSystemEvent _FlushContentCacheEvent;

		/// <summary>
		/// Acknowledges the deployment nudge with SUCCESS and then fires the redeployment event.
		/// </summary>
		public bool ProcessDeploymentNudgeRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse
				{
					ResponseType = (int) SignMonitorHelpers.SignResponseType.NudgeDeploymentResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS,
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
				// The event fires only after the acknowledgement is sent; if it throws, the
				// requester has already received SUCCESS and the error is only logged.
				_DeploymentCheckEvent.TriggerEvent();
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessDeploymentNudgeRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Sends only a SUCCESS acknowledgement; no log upload is started by this method.
		/// </summary>
		public bool ProcessNudgeUploadLogsRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.NudgeLogResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessNudgeUploadLogsRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Sends only a SUCCESS acknowledgement for the screenshot nudge; no capture is performed
		/// here.
		/// </summary>
		public bool ProcessNudgeUploadScreenshotRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.NudgeScreenshotResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessNudgeScreenshotRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Sends only a SUCCESS acknowledgement for the status nudge.
		/// </summary>
		public bool ProcessNudgeUploadStatusRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.NudgeStatusResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessNudgeStatusRequest", e);
			}
			return true;
		}


		/// <summary>
		/// Acknowledges with SUCCESS without reading or applying the request's payload.
		/// </summary>
		public bool ProcessSetConfigRequest(SignMonitorPacket<SignPayloadRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.SetConfigResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting function: ProcessSetConfigRequest:", e);
			}
			return true;
		}

		/// <summary>
		/// Acknowledges the plugin-list update with SUCCESS; the payload is not read here.
		/// </summary>
		public bool ProcessSetPluginListRequest(SignMonitorPacket<SignPayloadRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.SetPluginListResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting function: ProcessSetPluginListRequest:", e);
			}
			return true;
		}

		/// <summary>
		/// Acknowledges the profile-status update with SUCCESS; the payload is not read here.
		/// </summary>
		public bool ProcessSetProfileStatusRequest(SignMonitorPacket<SignPayloadRequest> request)
		{
			try
			{
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.SetProfileStatusResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);
			}
			catch (Exception e)
			{
				Log.Error("Exception while attempting function: ProcessSetProfileStatusRequest:", e);
			}
			return true;
		}



		/// <summary>
		/// Sends the TerminateAppResult acknowledgement first and then ends the process, so the
		/// reply leaves before the socket goes away.
		/// </summary>
		public bool ProcessTerminateAppRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				// Create the Terminate message
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.TerminateAppResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);

				//Need to close the client socket, and the app will restart
				MiscUtilityFunctions.KillProcess(Log, false);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessRestartAppRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Same sequence as the terminate handler, differing only in the response type and the flag
		/// passed to KillProcess.
		/// </summary>
		public bool ProcessRestartAppRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				// Create the Terminate message
				// Create and send the response with the resultCode equal to TRUE
				var responsemessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.RestartAppResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);

				//Need to close the client socket, and the app will restart
				MiscUtilityFunctions.KillProcess(Log, true);
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessRestartAppRequest", e);
			}
			return true;
		}

		/// <summary>
		/// Acknowledges with SUCCESS and then fires the flush-content-cache event, so a failure in
		/// the event happens after the reply has been sent.
		/// </summary>
		public bool ProcessFlushContentCacheRequest(SignMonitorPacket<SignRequest> request)
		{
			try
			{
				var responsemessage = new SignResponse()
				{
					ResponseType = (int)SignMonitorHelpers.SignResponseType.FlushContentCacheResult,
					AssignedMachineId = MessageHandler.AssignedMachineId,
					SequenceNumber = MessageHandler.SequenceNumber,
					TransactionId = request.SignMessage.TransactionId,
					ResponseCode = SUCCESS
				};

				byte[] data = SignMonitorMessagePackets.SerializeMsgHdr(responsemessage);
				Send(data, request.SenderEndpoint);

				_FlushContentCacheEvent.TriggerEvent();
			}
			catch (Exception e)
			{
				Log?.Error("Exception while attempting function: ProcessFlushContentCacheRequest", e);
			}
			return true;
		}
		/// <summary>
		/// Runs Exit during finalization so the socket is closed and _Disposing is set even without
		/// an explicit call.
		/// </summary>
		~ClientCommandListener()
		{
			Exit();
		}

		/// <summary>
		/// Stops the listener: it sets _Disposing before closing, so a pending receive that
		/// completes with ObjectDisposedException cannot make StartSocket recreate the socket.
		/// </summary>
		public void Exit()
		{
			_Disposing = true;
			if (_Client == null) return;

			_Client.Close();
			_Client = null; 
		}

		/// <summary>
		/// Sends one datagram; loopback recipients use a temporary client, and all others use the
		/// shared socket.
		/// </summary>
		private void Send(byte[] msgData, IPEndPoint recipient)
		{
			if (recipient != null && recipient.Address.Equals(IPAddress.Loopback))
			{
				// Create a short-lived client
				using (var tempClient = new UdpClient())
				{
					// We cannot use the long-running client for sending packets to localhost because
					// multicast listening is enabled continually on an interface bound to the multicast
					// group, so we end up losing all sends to ourselves. This could also be fixed if we
					// used a socket to select() only on sends when no data is queued for ready reads, 
					// but this is by far more simple of a solution.
					tempClient.Send(msgData, msgData.Length, recipient);
				}
				return;
			}
			// With no shared socket the message is dropped, not queued, and StartSocket is tried
			// so that later sends can succeed; after Exit that attempt creates nothing.
			if (_Client != null)
			{
				_Client.Send(msgData, msgData.Length, recipient);
			}
			else
			{
				Console.WriteLine(@"No UDP client for sending messages so message could not be sent.");
				StartSocket();
			}
		}
	}
}
