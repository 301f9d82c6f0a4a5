// Stand-in for Lidgren.Network's message encryption classes: a whole message payload is encrypted with a key made
// from the given string (SHA-256 of its UTF-8 bytes, cut to the cipher's key size).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Lidgren.Network
{
    /// <summary>
    /// This interface works on byte arrays. The Lidgren.Network encryption classes instead take a
    /// NetPeer in their constructors, encrypt a NetOutgoingMessage or decrypt a NetIncomingMessage
    /// in place, and return a bool.
    /// </summary>
    public interface INetEncryption
    {
        byte[] Encrypt(byte[] plain);

        /// <summary>Returns null, or throws CryptographicException, when the data does not decrypt.</summary>
        byte[] Decrypt(byte[] cipher);
    }

    internal static class NetKey
    {
        public static byte[] Make(string key, int length)
        {
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
                result[i] = hash[i % hash.Length];
            return result;
        }
    }

    /// <summary>Block cipher in CBC mode with PKCS7 padding; a random IV leads each message.</summary>
    public abstract class NetCryptoProviderBase : INetEncryption
    {
        private readonly SymmetricAlgorithm _Algorithm;

        protected NetCryptoProviderBase(SymmetricAlgorithm algorithm, string key)
        {
            _Algorithm = algorithm;
            _Algorithm.Key = NetKey.Make(key, _Algorithm.KeySize / 8);
            _Algorithm.Mode = CipherMode.CBC;
            _Algorithm.Padding = PaddingMode.PKCS7;
        }

        public byte[] Encrypt(byte[] plain)
        {
            lock (_Algorithm)
            {
                byte[] iv = RandomNumberGenerator.GetBytes(_Algorithm.BlockSize / 8);
                byte[] cipher = _Algorithm.EncryptCbc(plain, iv);
                byte[] result = new byte[iv.Length + cipher.Length];
                Buffer.BlockCopy(iv, 0, result, 0, iv.Length);
                Buffer.BlockCopy(cipher, 0, result, iv.Length, cipher.Length);
                return result;
            }
        }

        public byte[] Decrypt(byte[] cipher)
        {
            lock (_Algorithm)
            {
                int ivLength = _Algorithm.BlockSize / 8;
                if (cipher.Length < ivLength * 2)
                    return null;
                byte[] iv = new byte[ivLength];
                Buffer.BlockCopy(cipher, 0, iv, 0, ivLength);
                return _Algorithm.DecryptCbc(new ReadOnlySpan<byte>(cipher, ivLength, cipher.Length - ivLength), iv);
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }

    public class NetAESEncryption : NetCryptoProviderBase
    {
        public NetAESEncryption(string key) : base(Aes.Create(), key) { }
    }

    public class NetDESEncryption : NetCryptoProviderBase
    {
        public NetDESEncryption(string key) : base(DES.Create(), key) { }
    }

    public class NetTripleDESEncryption : NetCryptoProviderBase
    {
        public NetTripleDESEncryption(string key) : base(TripleDES.Create(), key) { }
    }

    public class NetRC2Encryption : NetCryptoProviderBase
    {
        public NetRC2Encryption(string key) : base(RC2.Create(), key) { }
    }

    /// <summary>XOR of the payload with the key's UTF-8 bytes, repeated.</summary>
    public class NetXorEncryption : INetEncryption
    {
        private readonly byte[] _Key;

        public NetXorEncryption(string key)
        {
            _Key = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(key) ? "\0" : key);
        }

        public byte[] Encrypt(byte[] plain)
        {
            byte[] result = new byte[plain.Length];
            for (int i = 0; i < plain.Length; i++)
                result[i] = (byte)(plain[i] ^ _Key[i % _Key.Length]);
            return result;
        }

        public byte[] Decrypt(byte[] cipher)
        {
            return Encrypt(cipher);
        }
    }

    /// <summary>XTEA (32 cycles, 128-bit key) over 8-byte blocks in ECB mode; the first 4 bytes carry the
    /// plain length.</summary>
    public class NetXtea : INetEncryption
    {
        private const uint Delta = 0x9E3779B9;
        private const int Cycles = 32;
        private readonly uint[] _Key = new uint[4];

        public NetXtea(string key)
        {
            byte[] bytes = NetKey.Make(key, 16);
            for (int i = 0; i < 4; i++)
                _Key[i] = BitConverter.ToUInt32(bytes, i * 4);
        }

        public byte[] Encrypt(byte[] plain)
        {
            int total = 4 + plain.Length;
            byte[] data = new byte[(total + 7) / 8 * 8];
            BitConverter.GetBytes(plain.Length).CopyTo(data, 0);
            Buffer.BlockCopy(plain, 0, data, 4, plain.Length);
            for (int offset = 0; offset < data.Length; offset += 8)
                EncryptBlock(data, offset);
            return data;
        }

        public byte[] Decrypt(byte[] cipher)
        {
            if (cipher.Length < 8 || cipher.Length % 8 != 0)
                return null;
            byte[] data = (byte[])cipher.Clone();
            for (int offset = 0; offset < data.Length; offset += 8)
                DecryptBlock(data, offset);
            int length = BitConverter.ToInt32(data, 0);
            if (length < 0 || length > data.Length - 4)
                return null;
            byte[] result = new byte[length];
            Buffer.BlockCopy(data, 4, result, 0, length);
            return result;
        }

        private void EncryptBlock(byte[] data, int offset)
        {
            uint v0 = BitConverter.ToUInt32(data, offset), v1 = BitConverter.ToUInt32(data, offset + 4), sum = 0;
            for (int i = 0; i < Cycles; i++)
            {
                v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + _Key[sum & 3]);
                sum += Delta;
                v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + _Key[(sum >> 11) & 3]);
            }
            BitConverter.GetBytes(v0).CopyTo(data, offset);
            BitConverter.GetBytes(v1).CopyTo(data, offset + 4);
        }

        private void DecryptBlock(byte[] data, int offset)
        {
            uint v0 = BitConverter.ToUInt32(data, offset), v1 = BitConverter.ToUInt32(data, offset + 4);
            uint sum = unchecked(Delta * Cycles);
            for (int i = 0; i < Cycles; i++)
            {
                v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + _Key[(sum >> 11) & 3]);
                sum -= Delta;
                v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + _Key[sum & 3]);
            }
            BitConverter.GetBytes(v0).CopyTo(data, offset);
            BitConverter.GetBytes(v1).CopyTo(data, offset + 4);
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
