/*
 * Encrypts and decrypts strings with AES using the defaults of Aes.Create, which are CBC mode with
 * PKCS7 padding. Text becomes UTF-8 bytes before encryption, and plaintext is decoded as UTF-8
 * after decryption. The caller supplies the same key and IV to both methods.
 */
using System.Security.Cryptography;
using System.Text;

namespace Obbelix.Helpers.Encrypt
{
    /// <summary>
    /// AES (CBC, PKCS7 padding) over UTF-8 text.
    /// </summary>
    public static class AesEncryptor
    {
        public static byte[] Encrypt(string text, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16-, 24- or 32-byte keys and a 16-byte IV; other lengths make
                // these setters throw.
                aes.Key = key;
                aes.IV = iv;
                byte[] data = Encoding.UTF8.GetBytes(text);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public static string Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }
    }
}
