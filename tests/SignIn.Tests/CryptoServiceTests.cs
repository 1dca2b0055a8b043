/*
 * Encrypts one secret twice with CryptoService and checks that the two ciphertexts differ, that
 * each decrypts back to the secret, and that the plaintext does not show in the Base64-decoded
 * bytes when read as UTF-16.
 */
using System;
using System.Text;
using SecureStorage;

namespace SignIn.Tests
{
    public class CryptoServiceTests
    {
        [Fact]
        public void EachEncryptionCarriesItsOwnIvAndReadsBack()
        {
            const string secret = "install-token \u2713";

            var first = CryptoService.Encrypt(secret);
            var second = CryptoService.Encrypt(secret);

            Assert.NotEqual(first, second);
            Assert.Equal(secret, CryptoService.Decrypt(first));
            Assert.Equal(secret, CryptoService.Decrypt(second));
            Assert.DoesNotContain("install", Encoding.Unicode.GetString(Convert.FromBase64String(first)));
        }
    }
}
