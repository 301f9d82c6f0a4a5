using System;
using System.Security.Cryptography;
using System.Text;

namespace CommonShared
{
    /// <summary>
    /// Encrypts the passwords stored in the config files. The AES key and IV both come from the
    /// key text, so the same password and key always give the same Base64 text. Decrypting with
    /// another key or a damaged value throws.
    /// </summary>
    public static class Crypto
    {
        public static string Encrypt(string plainText, string key)
        {
            using (Aes aes = CreateAes(key))
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(aes.EncryptCbc(plain, aes.IV));
            }
        }

        public static string Decrypt(string cipherText, string key)
        {
            using (Aes aes = CreateAes(key))
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher, aes.IV));
            }
        }

        private static Aes CreateAes(string key)
        {
            // 48 bytes of key material: the first 32 are the AES-256 key, the last 16 the IV.
            byte[] material = SHA384.HashData(Encoding.UTF8.GetBytes(key));
            Aes aes = Aes.Create();
            aes.Key = material.AsSpan(0, 32).ToArray();
            aes.IV = material.AsSpan(32, 16).ToArray();
            return aes;
        }
    }
}
