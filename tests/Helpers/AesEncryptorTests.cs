/*
 * Checks AesEncryptor with a fixed 16-byte key and IV built from ASCII strings. Encrypted output
 * must be whole 16-byte blocks, must differ from the text's UTF-8 bytes and must decrypt back. A
 * key that differs in one character must not give the text back.
 */
using System.Security.Cryptography;
using System.Text;
using Obbelix.Helpers.Encrypt;
using Xunit;

namespace Obbelix.Tests.Helpers
{
    public class AesEncryptorTests
    {
        static readonly byte[] Key = Encoding.ASCII.GetBytes("0123456789abcdef");
        static readonly byte[] Iv = Encoding.ASCII.GetBytes("fedcba9876543210");

        [Theory]
        [InlineData("")]
        [InlineData("12345678")]
        [InlineData("пароль длиннее одного блока AES")]
        public void RoundTrip(string text)
        {
            byte[] data = AesEncryptor.Encrypt(text, Key, Iv);

            // Even the empty string yields a full block, since the NotEqual below rules out an
            // empty result. The Cyrillic text takes more than 16 UTF-8 bytes, so it spans several
            // blocks.
            Assert.Equal(0, data.Length % 16);
            Assert.NotEqual(Encoding.UTF8.GetBytes(text), data);
            Assert.Equal(text, AesEncryptor.Decrypt(data, Key, Iv));
        }

        [Fact]
        public void AnotherKeyDoesNotGiveTheText()
        {
            byte[] data = AesEncryptor.Encrypt("12345678", Key, Iv);
            byte[] otherKey = Encoding.ASCII.GetBytes("0123456789abcdeF");

            try
            {
                // The wrong key either throws on the padding or returns different text, and the
                // test accepts both outcomes.
                Assert.NotEqual("12345678", AesEncryptor.Decrypt(data, otherKey, Iv));
            }
            catch (CryptographicException)
            {
                // bad padding: the usual outcome
            }
        }
    }
}
