/*
 * Checks the AES helper in both directions: text and byte arrays encrypted under a 32-character
 * key and a 16-character IV decrypt back to the same value, and decrypting with a wrong key gives
 * null instead of throwing. The theories pin down which key and IV strings the two checks accept.
 */
using System.Text;
using ActiveXLibrary;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class AESTests
    {
        private const string Key = "0123456789abcdef0123456789abcdef";
        private const string IV = "fedcba9876543210";

        [Fact]
        public void TextAndBytesRoundTrip()
        {
            string cipher = AES.AESEncrypt("上传队列 history", Encoding.UTF8, Key, IV);
            Assert.NotEqual("上传队列 history", cipher);
            Assert.Equal("上传队列 history", AES.AESDecrypt(cipher, Encoding.UTF8, Key, IV));

            // These 17 bytes are one more than a 16-byte AES block, and they include the values 0
            // and 250 to 255.
            byte[] data = { 0, 1, 2, 250, 251, 252, 253, 254, 255, 16, 17, 18, 19, 20, 21, 22, 23 };
            Assert.Equal(data, AES.AESDecrypt(AES.AESEncrypt(data, Key, IV), Key, IV));
        }

        [Fact]
        public void WrongKeyDoesNotDecrypt()
        {
            string cipher = AES.AESEncrypt("secret", Encoding.UTF8, Key, IV);
            // This key has 16 characters, while encryption used 32, so both its size and its bytes
            // differ.
            Assert.Null(AES.AESDecrypt(cipher, "1123456789abcdef", IV));
        }

        [Theory]
        [InlineData("0123456789abcdef", true)]
        [InlineData("0123456789abcdef01234567", true)]
        [InlineData("0123456789abcdef0123456789abcdef", true)]
        [InlineData("0123456789abcde", false)]
        [InlineData("                ", false)]
        [InlineData(null, false)]
        public void CheckAESKeyAcceptsOnly16_24_32(string key, bool valid)
        {
            Assert.Equal(valid, AES.CheckAESKey(key));
        }

        [Theory]
        [InlineData("fedcba9876543210", true)]
        [InlineData("fedcba9876543210f", false)]
        [InlineData("", false)]
        public void CheckAESIVAcceptsOnly16(string iv, bool valid)
        {
            Assert.Equal(valid, AES.CheckAESIV(iv));
        }
    }
}
