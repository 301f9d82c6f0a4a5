using System;
using System.Runtime.InteropServices;
using log4net;

namespace SignMonitorCommon
{
/// <summary>
/// This class defines all the test messages to be exchanged between client and server
/// Unless there are some advanced features we'll run in the single thread. So there's no need
/// for synchronized blocks or controls like semaphores etc at this point
/// </summary>
public class SignMonitorMessagePackets
{	
  #region Constants
  public const int HARDWARE_MACHINE_ID_LENGTH = 16;
  public const int SESSION_ID_LENGTH = 40;
  public const int SESSION_USER_LENGTH = 100;
  public const int SESSION_PASSWORD_LENGTH = 100;
  /// <summary>
  /// This is 1500 minus a 20-byte IPv4 header and an 8-byte UDP header, which is the largest
  /// datagram that fits one standard Ethernet frame unfragmented.
  /// </summary>
  public const int MAX_SERVER_BUFFER = 1472;
  /// <summary>
  /// Client payload fragments stay under MAX_SERVER_BUFFER so that a header up to 472 bytes still
  /// fits one datagram. CMClientDataRequest is 52 + 40 = 92 bytes, so 92 + 1000 = 1092.
  /// </summary>
  public const int MAX_CLIENT_DATA_BUFFER = 1000;
  
  /// <summary>
  /// ResponseCode fields carry these values as 1 for success and 0 for failure.
  /// </summary>
  public const int FAILURE = 0;
  public const int SUCCESS = 1;
  public const int FALSE = 0;
  public const int TRUE = 1;
  #endregion

  #region Serialization

  /// <summary>
  /// Converts the message header structure into its raw bytes
  /// </summary>
  public static byte[] SerializeMsgHdr<T>(T msg) where T : struct
  {
    // Marshal.SizeOf gives the packed unmanaged size, not the managed one. With Pack = 1 a
    // Heartbeat is 4 + 4 + 4 = 12 bytes.
    int headerSize = Marshal.SizeOf(typeof(T));
    byte[] buffer = new byte[headerSize];
    IntPtr ptr = Marshal.AllocHGlobal(headerSize);
    // StructureToPtr with fDeleteOld true frees what the block already holds, and the block comes
    // straight from AllocHGlobal. Byte array fields marked ByValArray must be non-null and at
    // least SizeConst long, or marshalling fails.
    Marshal.StructureToPtr(msg, ptr, true);
    Marshal.Copy(ptr, buffer, 0, headerSize);
    // The block is freed only on this path; an exception from StructureToPtr or Copy leaves it
    // allocated.
    Marshal.FreeHGlobal(ptr);
    return buffer;
  }

  /// <summary>
  /// Converts the message header structure into raw bytes followed by the whole payload
  /// </summary>
  public static byte[] SerializeMsg<T>(T msg, byte[] payload) where T : struct
  {
    // The header goes first and the payload follows at offset headerSize, so the receiver finds
    // the payload by the header size alone.
    int headerSize = Marshal.SizeOf(typeof(T));
    int payloadSize = 0;
    // A null payload and an empty one both give a header-only message.
    if (payload != null)
    {
      payloadSize = payload.Length;
    }
    byte[] buffer = new byte[headerSize + payloadSize];
    IntPtr ptr = Marshal.AllocHGlobal(headerSize);
    Marshal.StructureToPtr(msg, ptr, true);
    Marshal.Copy(ptr, buffer, 0, headerSize);
    Marshal.FreeHGlobal(ptr);
    if (payloadSize > 0)
    {
      Buffer.BlockCopy(payload, 0, buffer, headerSize, payloadSize);
    }
    return buffer;
  }

  /// <summary>
  /// Converts the message header structure into raw bytes followed by a part of the payload
  /// </summary>
  public static byte[] SerializeMsgPartPayload<T>(T msg, byte[] payload, int payloadOffset, int payloadLength) where T : struct
  {
    int headerSize = Marshal.SizeOf(typeof(T));
    // A null payload forces a zero length, which gives a header-only message and skips the copy
    // below.
    if (payload == null)
    {
      payloadLength = 0;
    }
    // The offset and length are not checked against the payload here; Buffer.BlockCopy throws if
    // they run past its end. For example, with a 1000-byte fragment size, packet index 2 of a
    // 2500-byte payload uses offset 2000 and length 500.
    byte[] buffer = new byte[headerSize + payloadLength];
    IntPtr ptr = Marshal.AllocHGlobal(headerSize);
    Marshal.StructureToPtr(msg, ptr, true);
    Marshal.Copy(ptr, buffer, 0, headerSize);
    Marshal.FreeHGlobal(ptr);
    if (payloadLength > 0)
    {
      Buffer.BlockCopy(payload, payloadOffset, buffer, headerSize, payloadLength);
    }
    return buffer;
  }

  /// <summary>
  /// Reads the message header structure from the received raw bytes
  /// </summary>
  public static T DeserializeMsgHdr<T>(byte[] data, int dataLen) where T : struct
  {
    int headerSize = Marshal.SizeOf(typeof(T));
    IntPtr ptr = Marshal.AllocHGlobal(headerSize);
    // Copies at most the header size and never more than both the stated length and the array
    // hold, so a long datagram cannot overrun the unmanaged block.
    int copyLength = Math.Min(dataLen, data.Length);
    // A short datagram leaves the rest of the unmanaged block unwritten, and those bytes are read
    // into the trailing fields as they stand; callers should check dataLen against the header size
    // before trusting the result.
    copyLength = Math.Min(copyLength, headerSize);
    Marshal.Copy(data, 0, ptr, copyLength);
    // Any payload after the header is not read here; callers take it from data starting at
    // Marshal.SizeOf(typeof(T)).
    T result = (T)Marshal.PtrToStructure(ptr, typeof(T));
    Marshal.FreeHGlobal(ptr);
    return result;
  }

  #endregion
  
  #region Message Types
  
  /// <summary>
  /// Defines the client to server messages
  /// </summary>
  public enum ClientMessageType
  {
    Heartbeat = 1,
	HeartbeatRequest = 2,
    NeedIdRequest = 3,
    SetIdResponse = 4,
    StatusResponse = 5,
    ConfigResponse = 6,
    SetConfigResponse = 7,
	AssemblyResponse = 8,
	NudgeDeploymentResponse = 9,
	NudgeScreenshotResponse = 10,
	RebootResponse = 11,
	RestartAppResponse = 12,
	TerminateAppResponse = 13,
	FlushContentCacheResponse = 14,
	NudgeUploadLogsResponse = 15,
	NudgeUploadStatusResponse = 16,
	ProfileStatusResponse = 17,
	SetProfileStatusResponse = 18,
	GetKioskModeResponse = 19,
	SetKioskModeResponse = 20,
	PluginListResponse = 21,
	SetPluginListResponse = 22,
	PluginConfigResponse = 23,
	SetPluginConfigResponse = 24,

    /// <summary>
    /// This counts one past the last value, not a message; new client message types must go above
    /// it.
    /// </summary>
    TotalMessageTypes
  }
  
  /// <summary>
  /// Defines the server to client messages
  /// </summary>
  public enum ServerMessageType
  {
    /// <summary>
    /// Server message values are the matching client value plus 500, for example SetIdRequest 504
    /// to SetIdResponse 4. Keep that pairing when adding types.
    /// </summary>
    HeartbeatResponse = 502,
    SetIdRequest = 504,
    StatusRequest = 505,
    ConfigRequest = 506,
    SetConfigRequest = 507,
	AssemblyRequest = 508,
	NudgeDeploymentRequest = 509,
	NudgeScreenshotRequest = 510,
	RebootRequest = 511,
	RestartAppRequest = 512,
	TerminateAppRequest = 513,
	FlushContentCacheRequest = 514,
	NudgeUploadLogsRequest = 515,
	NudgeUploadStatusRequest = 516,
	ProfileStatusRequest = 517,
	SetProfileStatusRequest = 518,
	GetKioskModeRequest = 519,
	SetKioskModeRequest = 520,
	PluginListRequest = 521,
	SetPluginListRequest = 522,
	PluginConfigRequest = 523,
	SetPluginConfigRequest = 524,

    TotalMessageTypes
  };

  /// <summary>
  /// Defines the console client to server messages
  /// </summary>
  public enum CMClientMessageType
  {
    /// <summary>
    /// The console range starts at 1000 and its server replies at 1500, so no console type clashes
    /// with a sign client or server type.
    /// </summary>
    Heartbeat = 1000,
    SessionRequest = 1001,
    ActivityRequest = 1002,
    SignInformationRequest = 1003,
    SignRequest = 1004,
    SignActivityUpdateResponse = 1005,
    RemoveRequest = 1006,
    SignListInfoRequest = 1007,

    TotalMessageTypes
  }

  /// <summary>
  /// Defines the server to console client messages
  /// </summary>
  public enum CMServerMessageType
  {
    SessionResponse = 1501,
    SignActivityResponse = 1502,
    SignInformationResponse = 1503,
    SignResponse = 1504,
    SignActivityUpdateRequest = 1505,
    RemoveResponse = 1506,
    SignListInfoResponse = 1507,

    TotalMessageTypes
  }

  /// <summary>
  /// Defines the state of a sign as seen by the console
  /// </summary>
  public enum CMSignState
  {
    Unknown = 0,
    Offline = 1,
    Active = 2
  }

  /// <summary>
  /// Defines the platforms a client can run on
  /// </summary>
  public enum PlatformType
  {
    Unknown = 0,
    Win_RENRORIX = 1,
    Android_RENRORIX = 2,
    Linux_RENRORIX = 3,
    Win_CP = 4,
    Mac_CP = 5,
    Ios_CP = 6,

    /// <summary>
    /// This counts the platforms and is not a platform itself.
    /// </summary>
    TOTAL_PLATFORMS
  }

  #endregion  
  
  #region structures
  
  /// <summary>
  /// This the structure for the NeedIdRequest packet sent from client to server
  /// This class will get two bytes of padding even with Pack = 1. This problem
  /// is not seen with C++ compilers though. So take care of it in the code, if
  /// we need to use this struct again
  /// Note that we shouldn't have two byte padding in C# anymore 
  /// because we now use byte arrays for session id and hardware id
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct NeedIdRequest
  {
    /// <summary>
    /// The wire layout is 20 bytes of integers followed by the 16-byte hardware id, 36 bytes in
    /// total. The field order is the wire order, so do not reorder.
    /// </summary>
    public int RequestType;         //type of request 
    public int AssignedMachineId;   //client performing the request. use default(0) for asking a new id
    public UInt32 SequenceNumber;   //the sequence number to uniquely identify this client
    public UInt32 TransactionId;    //to uniquely identify the particular transaction and response type
    public UInt32 PlatformTypeID;
    /// <summary>
    /// The array must hold exactly HARDWARE_MACHINE_ID_LENGTH bytes; a shorter one fails to
    /// marshal.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = HARDWARE_MACHINE_ID_LENGTH)]
    public byte[] HardwareMachineId;//hardware id of the client machine
  };
  
  /// <summary>
  /// This the structure for the SetIdResponse packet sent from client to server
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SetIdResponse
  {
    public int ResponseType;        //type of current response 
    public int AssignedMachineId;   //id associated with this client
    public UInt32 SequenceNumber;   //the sequence number to uniquely identify this client. mimic the sequence number generated by the server
    public UInt32 TransactionId;    //to uniquely identify the particular transaction and response type
    public UInt32 ResponseCode;     //success - failure. utilizing 1 - 0
    public UInt32 PlatformTypeID;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = HARDWARE_MACHINE_ID_LENGTH)]
    public byte[] HardwareMachineId;//echo back the same hardwareId-machineId? can come useful
  };
  
  /// <summary>
  /// This the structure for the Heartbeat packet sent from client to server
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct Heartbeat
  {
    /// <summary>
    /// The first four bytes of every message struct hold its type, which lets a receiver read that
    /// field before choosing the struct to deserialize into.
    /// </summary>
    public int MessageType;        //type of current message. This will be used by the server to read the received message
    public int AssignedMachineId;   //client performing the request
    public UInt32 SequenceNumber;   //the sequence number to uniquely identify this client
  };
  
  /// <summary>
  /// This the structure for a general request packet sent from client to server
  /// </summary> 
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct ClientRequest
  {
    public int RequestType;        //type of current message. This will be used by the server to read the received message
    public int AssignedMachineId;   //client performing the request
    public UInt32 SequenceNumber;   //the sequence number to uniquely identify this client
    public UInt32 TransactionId;    //to uniquely identify the particular transaction and response type
  };
  
  /// <summary>
  /// This the structure for the HeartbeatResponse packet sent from server to client
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct HeartbeatResponse
  {
    public int ResponseType;        //type of current response 
    public int AssignedMachineId;   //client id to whom this response is to be sent
    public UInt32 SequenceNumber;   //the sequence number. signifying the order for the current packet
    public UInt32 TransactionId;
    public UInt32 ResponseCode;     //success - failure. utilizing 1 - 0
    
  };
  
  /// <summary>
  /// This is a general structure for requests with response like Heartbeat
  /// which is a request with HeartbeatResponse as the response. We can create
  /// structure for communications like SetId, etc
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct HeartbeatWithRequest
  {
    public int RequestType;        //type of request 
    public int AssignedMachineId;   //client performing the request
    public UInt32 SequenceNumber;   //the sequence number. signifying the order for the current packet
    public UInt32 TransactionId;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SignPayloadRequest
	  {
    public int RequestType;         //type of request 
    public int AssignedMachineId;   //client performing the request
    public UInt32 SequenceNumber;   //the sequence number to uniquely identify this client
    public UInt32 TransactionId;    //to uniquely identify the particular transaction and response type
    public UInt32 PlatformTypeID;
    /// <summary>
    /// The sender sets TotalPackets to TotalPayloadSize divided by MaxPayloadFragmentSize, rounded
    /// up. For example, 2500 bytes in 1000-byte fragments gives 3 packets.
    /// </summary>
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    public UInt32 TotalPayloadSize; //the total size of the payload to follow in all the packets combined
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;			// form the total size and max payload size, the number of requied packets
		};
  
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SignPayloadResponse
	  {
    public int ResponseType;         //type of request 
    public int AssignedMachineId;   //client performing the request
    public UInt32 SequenceNumber;   //the sequence number to uniquely identify this client
    public UInt32 TransactionId;    //to uniquely identify the particular transaction and response type
    public UInt32 PlatformTypeID;
    public UInt32 ResponseCode;     //success - fail. utilizing 1 - 0
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    public UInt32 TotalPayloadSize; //the total size of the payload to follow in all the packets combined
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;			// form the total size and max payload size, the number of requied packets
		};

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SignRequest
  {
    public int RequestType;         //type of request 
    public int AssignedMachineId;   //client performing the request
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct SignResponse
  {
    public int ResponseType;        //type of current response 
    public int AssignedMachineId;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    public UInt32 ResponseCode;     //success - failure. utilizing 1 - 0
  }

  /// <summary>
  /// Heartbeat sent by a console client within a session
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMHeartbeat
  {
    public int MessageType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    /// <summary>
    /// Console messages carry a session id in place of a machine id; it is a fixed 40 bytes.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
  }

  /// <summary>
  /// Session request sent by a console client with its credentials
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMSessionRequest
  {
    public int RequestType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    /// <summary>
    /// User and password are fixed 100-byte fields, so shorter values must be padded to full length
    /// before marshalling.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_USER_LENGTH)]
    public byte[] User;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_PASSWORD_LENGTH)]
    public byte[] Password;
  }

  /// <summary>
  /// Session response sent by the server to a console client
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMSessionResponse
  {
    public int ResponseType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    public UInt32 ResponseCode;     //success - failure. utilizing 1 - 0
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMClientDataRequest
  {
    public int RequestType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
    /// <summary>
    /// The integers and session id take 52 bytes before GroupCount, which makes the header 72
    /// bytes.
    /// </summary>
    public UInt32 GroupCount;
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    public UInt32 TotalPayloadSize; //the total size of the payload to follow in all the packets combined
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMClientDataResponse
  {
    public int ResponseType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    public UInt32 ResponseCode;     //success - failure. utilizing 1 - 0
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    public UInt32 TotalPayloadSize; //the total size of the payload to follow in all the packets combined
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMClientLargeDataRequest
  {
    public int ResponseType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    public UInt32 TotalPayloadSize; //the total size of the payload to follow in all the packets combined
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMSignRequest
  {
    public int RequestType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    /// <summary>
    /// Unlike the data messages, sign messages carry no TotalPayloadSize field, so the receiver has
    /// to work out the size from the fragments it gets.
    /// </summary>
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;
  }

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  public struct CMSignResponse
  {
    public int ResponseType;
    public UInt32 SequenceNumber;
    public UInt32 TransactionId;
    public UInt32 ResponseCode;     //success - failure. utilizing 1 - 0
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = SESSION_ID_LENGTH)]
    public byte[] SessionId;
    public UInt32 MaxPayloadFragmentSize; //this is the maximum size of data payload for each packet
    public UInt32 PacketIndex; // index of this packet in the total packets
    public UInt32 TotalPackets;
  }

  #endregion
  
	}

  /// <summary>
  /// This class encapsules a sign monitor network/sign message along with the sender endpoint and the payload
  /// </summary>
  public class SignMonitorPacket<T>
  {
    public byte[] NetworkMessage;
    /// <summary>
    /// NetworkMessage may be a reused receive buffer; only the first NetworkMessageLength bytes are
    /// the datagram.
    /// </summary>
    public int NetworkMessageLength;
    public System.Net.IPEndPoint SenderEndpoint;
    public T SignMessage;
    public byte[] SignMessagePayload;
  }
}
