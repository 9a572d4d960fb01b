using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ZALTADOR.General.Utils
{
    public static class Encryption
    {
        private static readonly byte[] salt = Encoding.UTF8.GetBytes("ZALTADOR.General.Utils");

        /// <summary>
        /// SHA-256 of the text, as lower-case hex; the same on every run.
        /// </summary>
        public static string Hash(string text)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// AES with a key derived from the password; the result is base64 of the IV and the
        /// cipher text.
        /// </summary>
        public static string EncryptString(string text, string password)
        {
            using (Aes aes = CreateAes(password))
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(aes.IV, 0, aes.IV.Length);
                using (CryptoStream crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    crypto.Write(plain, 0, plain.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        /// <summary>
        /// Reverses EncryptString; throws on text that it cannot decrypt.
        /// </summary>
        public static string DecryptString(string text, string password)
        {
            byte[] data = Convert.FromBase64String(text);
            using (Aes aes = CreateAes(password))
            {
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
                }
            }
        }

        private static Aes CreateAes(string password)
        {
            Aes aes = Aes.Create();
            using (Rfc2898DeriveBytes keyBytes = new Rfc2898DeriveBytes(password, salt, 10000))
            {
                aes.Key = keyBytes.GetBytes(32);
            }
            return aes;
        }
    }
}
