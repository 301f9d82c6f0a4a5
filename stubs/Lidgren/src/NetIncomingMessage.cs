// Stand-in for Lidgren.Network's NetIncomingMessage: one received datagram (or a peer report) and a read position.
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Lidgren.Network
{
    /// <summary>
    /// Holds one received payload and a read position that the Read methods advance; Decrypt swaps
    /// in the plain text and rewinds it.
    /// </summary>
    public class NetIncomingMessage
    {
        private byte[] _Data;
        private int _Position;

        internal NetIncomingMessage(NetIncomingMessageType type, byte[] data, IPEndPoint sender)
        {
            MessageType = type;
            _Data = data ?? new byte[0];
            SenderEndPoint = sender;
        }

        public NetIncomingMessageType MessageType { get; private set; }

        public IPEndPoint SenderEndPoint { get; private set; }

        public int LengthBytes
        {
            get { return _Data.Length; }
        }

        public byte ReadByte()
        {
            if (_Position >= _Data.Length)
                throw new IndexOutOfRangeException("Read past the end of the message");
            return _Data[_Position++];
        }

        public void ReadBytes(int numberOfBytes, out byte[] result)
        {
            if (numberOfBytes < 0 || _Position + numberOfBytes > _Data.Length)
                throw new IndexOutOfRangeException("Read past the end of the message");
            result = new byte[numberOfBytes];
            Buffer.BlockCopy(_Data, _Position, result, 0, numberOfBytes);
            _Position += numberOfBytes;
        }

        /// <summary>Reads the rest of the message as UTF-8 (see NetOutgoingMessage.Write).</summary>
        public string ReadString()
        {
            // Lidgren reads a length-prefixed string; this stub reads every remaining byte as
            // UTF-8.
            string text = Encoding.UTF8.GetString(_Data, _Position, _Data.Length - _Position);
            _Position = _Data.Length;
            return text;
        }

        /// <summary>Replaces the payload by its plain text; false when it does not decrypt with this key.</summary>
        public bool Decrypt(INetEncryption encryption)
        {
            try
            {
                byte[] plain = encryption.Decrypt(_Data);
                if (plain == null)
                    return false;
                _Data = plain;
                _Position = 0;
                return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }
}
