/*
 * Passes text and blocks through SystemHelper's cipher pairs and pins their edge cases: each pair
 * must invert itself, EncryptString output must not decrypt with another key, and EncypherLowDes
 * output is decrypted here with DES taking the key's first eight characters as both key and IV.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace DalroTo.Common.Tests
{
    public class CipherTests
    {
        [Fact]
        public void TripleDesStringRoundTripsOnlyWithItsKey()
        {
            string cipher = SystemHelper.EncryptString("secret text", "key-1");
            Assert.NotEqual("secret text", cipher);
            Assert.Equal("secret text", SystemHelper.DecryptString(cipher, "key-1"));
            Assert.NotEqual("secret text", SystemHelper.DecryptString(cipher, "key-2"));
            Assert.Equal("Grüße", SystemHelper.DecryptString(SystemHelper.EncryptString("Grüße", "key-1"), "key-1"));
            // Empty text encrypts to the empty string, and text that is not Base64 decrypts to the
            // empty string instead of throwing.
            Assert.Equal(string.Empty, SystemHelper.EncryptString("", "key-1"));
            Assert.Equal(string.Empty, SystemHelper.DecryptString("not base64!", "key-1"));
        }

        [Fact]
        public void TeaBlockDecyphersWhatItEncyphered()
        {
            byte[] key = Encoding.ASCII.GetBytes("0123456789abcdef");
            byte[] plain = { 1, 2, 3, 4, 5, 6, 7, 8 };
            byte[] cipher = new byte[8];
            byte[] back = new byte[8];
            SystemHelper.Encypher(plain, cipher, key);
            SystemHelper.Decypher(cipher, back, key);
            Assert.NotEqual(plain, cipher);
            Assert.Equal(plain, back);
        }

        [Fact]
        public void TeaStringPadsToBlocksAndUsesSixteenKeyCharacters()
        {
            // Decrypting with only the first sixteen key characters must work, so any further
            // characters are ignored; the Base64 output must also decode to whole 8-byte blocks.
            string cipher = SystemHelper.TeaEncypher("Grüße, 11 chars+", "0123456789abcdefIGNORED");
            Assert.Equal(0, Convert.FromBase64String(cipher).Length % 8);
            Assert.Equal("Grüße, 11 chars+", SystemHelper.TeaDecypher(cipher, "0123456789abcdef"));
            // An empty key returns the text unchanged.
            Assert.Equal("plain", SystemHelper.TeaEncypher("plain", ""));
            Assert.Equal(string.Empty, SystemHelper.TeaDecypher("", "key"));
        }

        [Fact]
        public void LowDesUsesTheFirstEightKeyCharactersAsKeyAndIv()
        {
            string cipher = SystemHelper.EncypherLowDes("card 4711", "abcdefghXYZ");
            byte[] key = Encoding.ASCII.GetBytes("abcdefgh");
            // DESCryptoServiceProvider defaults to CBC mode with PKCS7 padding, so those are the
            // modes EncypherLowDes is held to here.
            using (DES des = new DESCryptoServiceProvider())
            using (var reader = new StreamReader(new CryptoStream(new MemoryStream(Convert.FromBase64String(cipher)),
                des.CreateDecryptor(key, key), CryptoStreamMode.Read)))
            {
                Assert.Equal("card 4711", reader.ReadToEnd());
            }
        }
    }
}
