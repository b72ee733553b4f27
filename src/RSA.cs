/*
 * Wraps RSACryptoServiceProvider for key generation and PKCS#1 v1.5 encryption of short strings.
 * Keys travel as the provider's XML strings. CreateRSAKeys returns the public-only and full key
 * XML, and CreateRSAKeysXml writes them to two files. RSAEncrypt and RSADecrypt load a key from
 * XML, exchange ciphertext as Base64 and convert plaintext through the caller's Encoding.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace ActiveXLibrary
{
    public static class RSA
    {
        /// <summary>
        /// The values are key lengths in bits and are passed straight to the provider constructor.
        /// </summary>
        public enum KeySize
        {
            Key1024 = 1024,
            Key2048 = 2048,
            Key3072 = 3072,
            Key7680 = 7680,
            Key15360 = 15360
        }

        public class RSAKeys
        {
            public string PublicKey;
            public string PrivateKey;
        }

        public static RSAKeys CreateRSAKeys(KeySize keySize)
        {
            RSAKeys keys = new RSAKeys();
            using (var RSAProvider = new RSACryptoServiceProvider((int)keySize))
            {
                //RSA密钥对的构造，包含公钥和私钥
                keys.PublicKey = RSAProvider.ToXmlString(false);
                // ToXmlString(true) includes the private parameters, so PrivateKey can both
                // encrypt and decrypt, while PublicKey can only encrypt.
                keys.PrivateKey = RSAProvider.ToXmlString(true);
                return keys;
            }
        }

        public static void CreateRSAKeysXml(KeySize keySize, string savePrivateFile, string savePublicFile)
        {
            RSAKeys keys = CreateRSAKeys(keySize);
            // 将密钥对写到xml文件中
            using (StreamWriter sw1 = new StreamWriter(savePrivateFile)) {
                // StreamWriter overwrites any existing file at each path.
                sw1.WriteLine(keys.PrivateKey);
            }
            using (StreamWriter sw2 = new StreamWriter(savePublicFile))
            {
                sw2.WriteLine(keys.PublicKey);
            }
        }

        /// <summary>
        /// RSA加密
        /// </summary>
        /// <param name="data">待加密数据</param>
        /// <param name="publickey">公钥</param>
        /// <param name="dataEncoding">数据Encoding类型</param>
        /// <returns>加密后数据</returns>
        public static string RSAEncrypt(string data,string publickey, Encoding dataEncoding)
        {
            using (RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider())
            {
                RSAProvider.FromXmlString(publickey);
                // false selects PKCS#1 v1.5 padding, which caps the encoded input at the key size
                // in bytes minus 11. A 2048-bit key allows 256 - 11 = 245 bytes, and longer data
                // throws.
                byte[] encryptbyte = RSAProvider.Encrypt(dataEncoding.GetBytes(data), false);
                string encryptstr = Convert.ToBase64String(encryptbyte);
                return encryptstr;
            }
        }

        /// <summary>
        /// RSA解密
        /// </summary>
        /// <param name="data">待解密数据</param>
        /// <param name="privatekey">私钥</param>
        /// <param name="dataEncoding">数据Encoding类型</param>
        /// <returns>解密后数据</returns>
        public static string RSADecrypt(string data,string privatekey, Encoding dataEncoding)
        {
            using (RSACryptoServiceProvider RSAProvider = new RSACryptoServiceProvider())
            {
                RSAProvider.FromXmlString(privatekey);
                // Needs the full private-key XML, and the Encoding must match the one used to
                // encrypt.
                byte[] decryptbyte = RSAProvider.Decrypt(Convert.FromBase64String(data), false);
                var decryptstr = dataEncoding.GetString(decryptbyte);
                return decryptstr;
            }
        }
    }
}
