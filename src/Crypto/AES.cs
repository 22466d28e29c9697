using System;
using System.Security.Cryptography;
using System.Text;

namespace Crypto
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) on text. The key bytes are the SHA-256 of the key string; the result
    /// is Base64 of the random IV followed by the cipher text.
    /// </summary>
    public static class AES
    {
        private const int IvLength = 16;

        public static string Encrypt(string plainText, string key)
        {
            if (plainText == null)
            {
                throw new ArgumentNullException(nameof(plainText));
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = DeriveKey(key);
                aes.GenerateIV();
                byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV, PaddingMode.PKCS7);

                byte[] result = new byte[IvLength + cipher.Length];
                Buffer.BlockCopy(aes.IV, 0, result, 0, IvLength);
                Buffer.BlockCopy(cipher, 0, result, IvLength, cipher.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Returns null when the text is not a cipher text made with this key.
        /// </summary>
        public static string Decrypt(string cipherText, string key)
        {
            if (string.IsNullOrWhiteSpace(cipherText))
            {
                return null;
            }

            byte[] data;
            try
            {
                data = Convert.FromBase64String(cipherText.Trim());
            }
            catch (FormatException)
            {
                return null;
            }

            // IV plus at least one whole block.
            if (data.Length < IvLength * 2 || data.Length % IvLength != 0)
            {
                return null;
            }

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = DeriveKey(key);
                    byte[] iv = new byte[IvLength];
                    Buffer.BlockCopy(data, 0, iv, 0, IvLength);
                    byte[] cipher = new byte[data.Length - IvLength];
                    Buffer.BlockCopy(data, IvLength, cipher, 0, cipher.Length);
                    byte[] plain = aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7);
                    return new UTF8Encoding(false, true).GetString(plain);
                }
            }
            catch (CryptographicException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                // Bytes that are not valid UTF-8.
                return null;
            }
        }

        private static byte[] DeriveKey(string key)
        {
            return SHA256.HashData(Encoding.UTF8.GetBytes(key ?? string.Empty));
        }
    }
}
