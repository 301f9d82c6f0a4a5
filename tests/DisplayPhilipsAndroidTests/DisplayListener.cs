using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RENRORIX.Tests.DisplayPhilipsAndroidTests
{
    /// <summary>
    /// A display on 127.0.0.1 for the LED sender: takes one packet per connection and answers it.
    /// </summary>
    public sealed class DisplayListener : IDisposable
    {
        public static readonly byte[] Ack = { 0x06, 0x01, 0x00, 0x00, 0x06, 0x01 };
        public static readonly byte[] Nack = { 0x06, 0x01, 0x00, 0x00, 0x15, 0x12 };

        private readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        private Task<TcpClient> _Accept;
        private readonly List<TcpClient> _Silent = new List<TcpClient>();

        public DisplayListener()
        {
            _Listener.Start();
            Environment.SetEnvironmentVariable("PHILIPS_DISPLAY_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("PHILIPS_DISPLAY_PORT", ((IPEndPoint)_Listener.LocalEndpoint).Port.ToString());
        }

        /// <summary>
        /// The packet of the next connection within the wait, answered with the reply; null when none comes.
        /// A null reply leaves the packet unanswered and the connection open, as a display that hangs.
        /// </summary>
        public byte[] Receive(byte[] reply, int waitMs = 5000)
        {
            // An accept that timed out is kept for the next call.
            _Accept = _Accept ?? _Listener.AcceptTcpClientAsync();
            if (!_Accept.Wait(waitMs))
                return null;

            TcpClient client = _Accept.Result;
            _Accept = null;
            NetworkStream stream = client.GetStream();
            var packet = new byte[9];
            int read = 0;
            while (read < packet.Length)
                read += stream.Read(packet, read, packet.Length - read);
            if (reply == null)
            {
                _Silent.Add(client);
                return packet;
            }
            stream.Write(reply, 0, reply.Length);
            client.Dispose();
            return packet;
        }

        public void Dispose()
        {
            _Silent.ForEach(c => c.Dispose());
            _Listener.Stop();
        }
    }
}
