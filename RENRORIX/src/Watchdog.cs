using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RENRORIX
{
  /// <summary>
  /// A watchdog helper that sends UDP messages to a watchdog receiver.
  /// </summary>
  public class Watchdog {

    public int SendToPort {
      get { return _SendToPort; }
      // Setting the port rebuilds the socket at once, so the current address must parse or this
      // setter throws.
      set { _SendToPort = value; ConfigureSocket();}
    }

    public string strIPAddress {
      get { return _IpAddress; }
      set { _IpAddress = value; ConfigureSocket();}
    }

    public string MessageForWatchdog {
      get { return _MessageForWatchdog; }
      set { _MessageForWatchdog = value; }
    }


    /// <summary>
    /// Parameterless constructor.
    /// </summary>
    public Watchdog() {
    }

    public void Exit() {
    }


    public void KickWatchDog() {
    }

    /// <summary>
    /// Internal method to kick the watchdog thread.
    /// </summary>
    protected void InternalKickWatchdog() {
      // The first kick builds the socket for the default port and address where no setter has
      // built it; the setters rebuild it.
      if (_UdpSender == null) {
        ConfigureSocket();
      }
      SendUDP(_MessageForWatchdog);
    }


    /// <summary>
    /// Interal thread.
    /// </summary>
    protected void WatchDogThreadFunc() {
      // Wakes once a second until the exit event is signalled, e.g. about ten passes in ten
      // seconds.
      while (!_ExitWatchdogThread.WaitOne(1000)) {
        if (_EvtKickTheDog.WaitOne(0)) {
          InternalKickWatchdog();
        }
      }
    }


    /// <summary>
    /// Configures the socket to send UDP messages to the watchdog receiver.
    /// </summary>
    private void ConfigureSocket() {
      // 127.0.0.1
      IPAddress ipAddress = IPAddress.Parse(_IpAddress);
      // Replacing the client closes the old one first, so only one socket is open per instance.
      int tempInt = Convert.ToInt32(_SendToPort);
      IPEndPoint remoteEP = new IPEndPoint(ipAddress, tempInt);

      if (_UdpSender == null) {
        _UdpSender = new UdpClient();
      }
      else {
        _UdpSender.Close();
        _UdpSender = new UdpClient();
      }

      _UdpSender.Connect(remoteEP);

    }

    /// <summary>
    /// Sends a UDP message.
    /// </summary>
    /// <param name="s"></param>
    private void SendUDP(string s) {
      // ASCII turns any character outside its range into a question mark.
      Byte[] sendBytes = System.Text.Encoding.ASCII.GetBytes(s);
      _UdpSender.Send(sendBytes, sendBytes.Length);
    }

    protected AutoResetEvent _EvtKickTheDog = new AutoResetEvent(false);
    protected AutoResetEvent _ExitWatchdogThread = new AutoResetEvent(false);

    private int _SendToPort = 15001;
    private string _IpAddress = "127.0.0.1";
    private string _MessageForWatchdog = "KickTheDog";

    private UdpClient _UdpSender;
  } // End class
} // End namespace
