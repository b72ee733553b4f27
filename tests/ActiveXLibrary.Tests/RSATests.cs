/*
 * Writes a 1024-bit RSA key pair as XML into two temporary files. In .NET's RSA XML format the D
 * element holds the private exponent, so only the private file may contain it. The test then
 * encrypts Chinese text with the public key and decrypts it with the private key.
 */
using System.IO;
using System.Text;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class RSATests
    {
        [Fact]
        public void KeysFromXmlFilesRoundTrip()
        {
            string privateFile = Path.GetTempFileName();
            string publicFile = Path.GetTempFileName();
            try
            {
                RSA.CreateRSAKeysXml(RSA.KeySize.Key1024, privateFile, publicFile);
                string privateKey = File.ReadAllText(privateFile);
                string publicKey = File.ReadAllText(publicFile);
                Assert.Contains("<D>", privateKey);
                Assert.DoesNotContain("<D>", publicKey);

                string cipher = RSA.RSAEncrypt("录音文件", publicKey, Encoding.UTF8);
                Assert.Equal("录音文件", RSA.RSADecrypt(cipher, privateKey, Encoding.UTF8));
            }
            finally
            {
                File.Delete(privateFile);
                File.Delete(publicFile);
            }
        }
    }
}
