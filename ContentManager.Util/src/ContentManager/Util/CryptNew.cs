using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ContentManager.Util
{
    /// <summary>
    /// Password-based encryption of short texts, and the file hashes content manifests compare.
    /// </summary>
    public static class CryptNew
    {
        private const int SaltSize = 16;
        private const int KeyIterations = 10000;
        private const int SparseBlockSize = 1024;

        /// <summary>
        /// AES-256 with a key derived from the pass phrase (PBKDF2, SHA-256) and a salt and IV
        /// derived from the pass phrase and the text; gives Base64 of salt, IV and cipher text. The
        /// same text always gives the same result, as the addresses holding it are compared as text.
        /// </summary>
        public static string Encrypt(string clearText, string passPhrase)
        {
            byte[] phrase = Encoding.UTF8.GetBytes(passPhrase ?? String.Empty);
            byte[] salt = SHA256.HashData(phrase).AsSpan(0, SaltSize).ToArray();
            using (Aes aes = CreateAes(passPhrase, salt))
            {
                byte[] plain = Encoding.UTF8.GetBytes(clearText ?? String.Empty);
                aes.IV = HMACSHA256.HashData(phrase, plain).AsSpan(0, 16).ToArray();
                byte[] cipher;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                }

                var result = new byte[salt.Length + aes.IV.Length + cipher.Length];
                Buffer.BlockCopy(salt, 0, result, 0, salt.Length);
                Buffer.BlockCopy(aes.IV, 0, result, salt.Length, aes.IV.Length);
                Buffer.BlockCopy(cipher, 0, result, salt.Length + aes.IV.Length, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Reverses Encrypt. Throws FormatException or CryptographicException when the text was not
        /// made by Encrypt with the same pass phrase.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            const int ivSize = 16;
            if (data.Length < SaltSize + ivSize + 16)
            {
                throw new CryptographicException("Encrypted text is too short.");
            }
            byte[] salt = new byte[SaltSize];
            Buffer.BlockCopy(data, 0, salt, 0, SaltSize);
            using (Aes aes = CreateAes(passPhrase, salt))
            {
                byte[] iv = new byte[ivSize];
                Buffer.BlockCopy(data, SaltSize, iv, 0, ivSize);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, SaltSize + ivSize, data.Length - SaltSize - ivSize);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }

        /// <summary>
        /// MD5 of the stream from its current position to its end.
        /// </summary>
        public static byte[] HashValue(Stream stream)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(stream);
            }
        }

        /// <summary>
        /// MD5 of a sample of the stream, for files too big to hash whole: a stream of at most
        /// maxBytesToHash bytes is hashed whole; a longer one contributes maxBytesToHash bytes in
        /// blocks spread evenly from its start to its end, followed by its length. Both ends of a
        /// transfer get the same value from the same content and maxBytesToHash.
        /// </summary>
        /// <param name="progress">Told the number of bytes hashed so far after each block; may be null.</param>
        public static byte[] SparseHashValue(Stream stream, long maxBytesToHash, Action<long> progress)
        {
            long start = stream.Position;
            long length = stream.Length - start;
            using (MD5 md5 = MD5.Create())
            {
                if (length <= maxBytesToHash)
                {
                    byte[] whole = md5.ComputeHash(stream);
                    progress?.Invoke(length);
                    return whole;
                }

                long blockCount = Math.Max(1, (maxBytesToHash + SparseBlockSize - 1) / SparseBlockSize);
                int blockSize = (int)Math.Min(SparseBlockSize, maxBytesToHash);
                byte[] buffer = new byte[blockSize];
                long hashed = 0;
                for (long i = 0; i < blockCount; i++)
                {
                    // Blocks start at evenly spaced offsets; the last one ends at the stream's end.
                    long offset = blockCount == 1 ? 0 : (length - blockSize) * i / (blockCount - 1);
                    stream.Position = start + offset;
                    int read = ReadFully(stream, buffer, blockSize);
                    md5.TransformBlock(buffer, 0, read, null, 0);
                    hashed += read;
                    progress?.Invoke(hashed);
                }
                byte[] lengthBytes = BitConverter.GetBytes(length);
                md5.TransformFinalBlock(lengthBytes, 0, lengthBytes.Length);
                return md5.Hash;
            }
        }

        private static Aes CreateAes(string passPhrase, byte[] salt)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(passPhrase ?? String.Empty), salt, KeyIterations, HashAlgorithmName.SHA256, 32);
            return aes;
        }

        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            int read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }
            return total;
        }
    }
}
