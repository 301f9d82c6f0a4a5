// Stand-in for Lidgren.Network's NetOutgoingMessage: a payload built by the sender, sent as one UDP datagram.
using System.IO;
using System.Text;

namespace Lidgren.Network
{
    public class NetOutgoingMessage
    {
        private MemoryStream _Data = new MemoryStream();

        internal NetOutgoingMessage()
        {
        }

        public int LengthBytes
        {
            get { return (int)_Data.Length; }
        }

        /// <summary>A string is carried as plain UTF-8 up to the end of the message (one string per message),
        /// so devices sending plain text packets read the same way.</summary>
        public void Write(string source)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(source ?? string.Empty);
            _Data.Write(bytes, 0, bytes.Length);
        }

        public void Write(byte[] source)
        {
            _Data.Write(source, 0, source.Length);
        }

        public bool Encrypt(INetEncryption encryption)
        {
            byte[] cipher = encryption.Encrypt(_Data.ToArray());
            _Data = new MemoryStream();
            _Data.Write(cipher, 0, cipher.Length);
            return true;
        }

        internal byte[] GetBytes()
        {
            return _Data.ToArray();
        }
    }
}
