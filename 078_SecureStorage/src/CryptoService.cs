/*
 * Encrypts and decrypts strings with AES under one static key, turning text into UTF-16 bytes and
 * the result into Base64. Encrypt lets the provider generate a fresh IV and writes it in front of
 * the ciphertext; Decrypt reads the first 16 bytes back as the IV and decrypts the rest, so both
 * methods must keep that layout.
 */
namespace SecureStorage
{
    using System;
    using System.Security.Cryptography;
    using System.Text;

    public static class CryptoService
    {
        /// <summary>
        /// Equals the AES block size; both methods use it as the length of the IV prefix.
        /// </summary>
        private const int IvSizeInBytes = 16;
        private static readonly byte[] _key = Encoding.Unicode.GetBytes("KEY_PLACEHOLDER!");

        public static string Encrypt(string textToEncrypt)
        {
            var plainTextBytes = Encoding.Unicode.GetBytes(textToEncrypt);

            byte[] cipherTextAndIvBytes;
            using (var aesCryptoServiceProvider = new AesCryptoServiceProvider())
            {
                aesCryptoServiceProvider.Key = _key;
                using (var encryptor = aesCryptoServiceProvider.CreateEncryptor())
                {
                    plainTextBytes = encryptor.TransformFinalBlock(plainTextBytes, 0, plainTextBytes.Length);
                }

                // Example: 5 characters give 10 UTF-16 bytes, padded to one 16-byte block, so the
                // buffer is 32 bytes.
                cipherTextAndIvBytes = new byte[IvSizeInBytes + plainTextBytes.Length];
                aesCryptoServiceProvider.IV.CopyTo(cipherTextAndIvBytes, 0);
                plainTextBytes.CopyTo(cipherTextAndIvBytes, IvSizeInBytes);
            }

            return Convert.ToBase64String(cipherTextAndIvBytes);
        }

        public static string Decrypt(string textToDecrypt)
        {
            var cipherTextAndIvBytes = Convert.FromBase64String(textToDecrypt);

            var iv = new byte[IvSizeInBytes];
            Array.Copy(cipherTextAndIvBytes, iv, IvSizeInBytes);

            using (var cryptoProvider = new AesCryptoServiceProvider())
            {
                cryptoProvider.IV = iv;
                cryptoProvider.Key = _key;

                using (var decryptor = cryptoProvider.CreateDecryptor())
                {
                    cipherTextAndIvBytes = decryptor.TransformFinalBlock(
                        cipherTextAndIvBytes,
                        IvSizeInBytes,
                        cipherTextAndIvBytes.Length - IvSizeInBytes);
                }
            }

            // Uses the same UTF-16 encoding as Encrypt, so the original text comes back.
            return Encoding.Unicode.GetString(cipherTextAndIvBytes);
        }
    }
}
