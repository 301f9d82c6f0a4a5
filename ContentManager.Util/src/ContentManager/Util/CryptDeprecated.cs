using System;
using System.Security.Cryptography;
using System.Text;

namespace ContentManager.Util
{
    /// <summary>
    /// The older password encryption, still read from existing settings: Triple DES with a key made
    /// from the MD5 of the pass phrase and no salt, so the same text always gives the same Base64
    /// result. New values use <see cref="CryptNew"/>.
    /// </summary>
    public static class CryptDeprecated
    {
        public static string Encrypt(string clearText, string passPhrase)
        {
            using (TripleDES des = CreateDes(passPhrase))
            using (ICryptoTransform encryptor = des.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(clearText ?? String.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException for text not made by Encrypt with the
        /// same pass phrase.
        /// </summary>
        public static string Decrypt(string cipherText, string passPhrase)
        {
            using (TripleDES des = CreateDes(passPhrase))
            using (ICryptoTransform decryptor = des.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static TripleDES CreateDes(string passPhrase)
        {
            byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(passPhrase ?? String.Empty));
            // Two-key Triple DES: the first 8 bytes are used again as the third key.
            byte[] key = new byte[24];
            Buffer.BlockCopy(hash, 0, key, 0, 16);
            Buffer.BlockCopy(hash, 0, key, 16, 8);
            TripleDES des = TripleDES.Create();
            des.Key = key;
            des.Mode = CipherMode.ECB;
            des.Padding = PaddingMode.PKCS7;
            return des;
        }
    }
}
