using System.Net;
using System.Net.Sockets;
using log4net;

namespace SignMonitorCommon
{
  /// <summary>
  /// ServerMessageHandler should implement this interface. It will have callback functions that one can subscribe to
  /// </summary>
  public interface IServerMessageHandler
  {
    //handle the incoming message and return true if it matches and was handled 
    bool HandleIncomingMessage(byte[] receivedData, int receivedLength, IPEndPoint senderEndpoint);

    //unhook stuff upon stopping the server
    void UnhookAllDelegates();
  }

}
