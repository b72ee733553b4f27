/*
 * Provides static AES helpers: two validators check the lengths of key and IV strings, and paired
 * encrypt and decrypt overloads run AesManaged through a CryptoStream. The Encoding-taking
 * overloads only convert between text and bytes with the caller's Encoding and delegate to the
 * byte-level methods. Those methods turn the key and IV into bytes with UTF-8, apply the chosen
 * mode and padding, and exchange ciphertext as Base64. A round trip succeeds only when encryption
 * and decryption use the same key, IV, mode, padding and Encoding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ActiveXLibrary
{
    /// <summary>
    /// Stateless. Each call creates and disposes its own AesManaged instance, so concurrent calls
    /// share nothing.
    /// </summary>
    public static class AES
    {
        /// <summary>
        /// 检查AES加密过程中的Key
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns>AES加密过程中的Key是否有效</returns>
        public static bool CheckAESKey(string key)
        {
            // 判断AES的Key是否有效
            if (string.IsNullOrWhiteSpace(key))
            {
                // Null, empty or whitespace-only keys are rejected before Length is read, so a
                // null key never reaches key.Length.
                return false;
            }
            // The check counts characters. The encrypt and decrypt methods encode the key with
            // UTF-8, so a 16-character ASCII key gives 16 bytes (AES-128), 24 characters give 192
            // bits and 32 characters give 256 bits.
            if (16.Equals(key.Length) || 24.Equals(key.Length) || 32.Equals(key.Length))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 检查AES加密过程中的初始化向量IV
        /// </summary>
        /// <param name="iv">初始化向量IV</param>
        /// <returns>AES加密过程中的初始化向量IV是否有效</returns>
        public static bool CheckAESIV(string iv)
        {
            // 判断AES的向量IV是否有效
            if (string.IsNullOrWhiteSpace(iv))
            {
                return false;
            }
            // Only 16 characters pass, matching the 16-byte AES block size that the IV must equal
            // once encoded.
            if (16.Equals(iv.Length))
            {
                return true;
            }
            return false;
        }

        /// <summary>   
        /// AES加密
        /// 默认CBC模式，PKCS7填充方式
        /// </summary>   
        /// <param name="data">加密数据</param>
        /// <param name="dataEncoding">数据Encoding类型</param>
        /// <param name="key">Key 字节数为16（128位）、24（192位）、32（256位）</param>
        /// <param name="vector">初始向量,要求为 16 位, 128位,初始化向量IV 必须是与块大小相同的大小(16字节)</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">填充模式，默认PKCS7</param>
        /// <returns>密文</returns>
        public static string AESEncrypt(string data, Encoding dataEncoding, string key, string vector, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            // Encodes the text with the caller's Encoding. The same Encoding must later be given
            // to AESDecrypt to get the original string back.
            return AESEncrypt(dataEncoding.GetBytes(data), key, vector, cipherMode, paddingMode);
        }

        /// <summary>   
        /// AES加密
        /// 默认CBC模式，PKCS7填充方式
        /// </summary>   
        /// <param name="dataBytes">加密数据</param>
        /// <param name="key">Key 字节数为16（128位）、24（192位）、32（256位）</param>
        /// <param name="vector">初始向量,要求为 16 位, 128位,初始化向量IV 必须是与块大小相同的大小(16字节)</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">填充模式，默认PKCS7</param>
        /// <returns>密文</returns>
        public static string AESEncrypt(byte[] dataBytes, string key, string vector, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {
            byte[] encrypted = null;
            try
            {
                using (AesManaged aesManaged = new AesManaged())
                {
                    // Key and IV are taken as the UTF-8 bytes of the strings. AesManaged throws
                    // when the key is not 16, 24 or 32 bytes or the IV is not 16 bytes, and that
                    // exception lands in the catch below.
                    aesManaged.Key = Encoding.UTF8.GetBytes(key);
                    aesManaged.IV = Encoding.UTF8.GetBytes(vector);
                    aesManaged.Mode = cipherMode;//CBC ECB CFB CTS OFB CFB
                    aesManaged.Padding = paddingMode;//PaddingMode.Zeros PaddingMode.ANSIX923 PaddingMode.ISO10126 PaddingMode.PKCS7                                   
                    // 创建MS流
                    using (MemoryStream mStream = new MemoryStream())
                    {
                        // 创建加密解密流
                        using (CryptoStream cryptoStream = new CryptoStream(mStream, aesManaged.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            // Writes the whole plaintext into the encryptor. FlushFinalBlock then
                            // pads and emits the last block, so with PKCS7 a 20-byte input becomes
                            // 32 bytes of ciphertext, and an exact 16-byte input also becomes 32
                            // because a full padding block is added.
                            cryptoStream.Write(dataBytes, 0, dataBytes.Length);
                            cryptoStream.FlushFinalBlock();
                            // ToArray is read after FlushFinalBlock, inside the CryptoStream
                            // block, so the buffer already holds the final padded block.
                            encrypted = mStream.ToArray();
                        }
                    }
                }
            }
            catch
            {
                // Any exception during key setup or encryption is swallowed here, and encrypted is
                // set to null.
                encrypted = null;
            }
            // 转换成Base64
            return Convert.ToBase64String(encrypted);
        }

        /// <summary>   
        /// AES解密
        /// </summary>   
        /// <param name="data">密文</param>
        /// <param name="dataEncoding">数据Encoding类型</param>
        /// <param name="key">Key 字节数为16（128位）、24（192位）、32（256位）</param>
        /// <param name="vector">初始向量,要求为 16 位, 128位,初始化向量IV 必须是与块大小相同的大小(16字节)</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">填充模式，默认PKCS7</param>
        /// <returns>返回解密后的data</returns>
        public static string AESDecrypt(string data, Encoding dataEncoding, string key, string vector, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {                        
            // Decrypts to bytes, then decodes them with the caller's Encoding, which must match
            // the one used when encrypting.
            return dataEncoding.GetString(AESDecrypt(data, key, vector, cipherMode, paddingMode));
        }

        /// <summary>   
        /// AES解密
        /// </summary>   
        /// <param name="data">密文</param>
        /// <param name="key">Key 字节数为16（128位）、24（192位）、32（256位）</param>
        /// <param name="vector">初始向量,要求为 16 位, 128位,初始化向量IV 必须是与块大小相同的大小(16字节)</param>
        /// <param name="cipherMode">加密模式，默认CBC</param>
        /// <param name="paddingMode">填充模式，默认PKCS7</param>
        /// <returns>返回解密后的data</returns>
        public static byte[] AESDecrypt(string data, string key, string vector, CipherMode cipherMode = CipherMode.CBC, PaddingMode paddingMode = PaddingMode.PKCS7)
        {            
            // 密文转byte[]
            byte[] dataBytes = Convert.FromBase64String(data);
            // 创建SymmetricAlgorithmm对象，得到一个解密对象
            byte[] fromdData = null;
            // FromBase64String sits above this try, so malformed Base64 throws to the caller. Key,
            // IV, mode or padding errors from here on are caught and turned into a null return.
            try
            {
                using (AesManaged aesManaged = new AesManaged())
                {
                    // Key, IV, mode and padding must match those used by AESEncrypt. A mismatch
                    // that breaks the padding check throws and is caught below.
                    aesManaged.Key = Encoding.UTF8.GetBytes(key);
                    aesManaged.IV = Encoding.UTF8.GetBytes(vector);
                    aesManaged.Mode = cipherMode;//CBC ECB CFB CTS OFB CFB
                    aesManaged.Padding = paddingMode;//PaddingMode.Zeros PaddingMode.ANSIX923 PaddingMode.ISO10126 PaddingMode.PKCS7
                    // 创建MS流
                    using (MemoryStream mStream = new MemoryStream(dataBytes))
                    {
                        // 创建加密解密流
                        using (CryptoStream cryptoStream = new CryptoStream(mStream, aesManaged.CreateDecryptor(), CryptoStreamMode.Read))
                        {
                            // The plaintext length isn't known in advance because padding is
                            // stripped only at the end, so the decrypted bytes are collected in a
                            // growable MemoryStream.
                            using (System.IO.MemoryStream dStream = new System.IO.MemoryStream())
                            {
                                // 读取数据字节大小
                                int length = 1024;
                                byte[] blockBytes = new byte[length];
                                // 开始读取数据
                                int bytesRead;
                                // Reads at most 1024 bytes per call until Read returns 0. For
                                // example, 2500 plaintext bytes arrive over several reads and the
                                // loop ends on the zero-length read that follows padding removal.
                                while ((bytesRead = cryptoStream.Read(blockBytes, 0, blockBytes.Length)) > 0)
                                {
                                    // 写入内容
                                    dStream.Write(blockBytes, 0, bytesRead);
                                }
                                // 数据Byte
                                fromdData = dStream.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any decryption failure is swallowed and reported as a null array.
                fromdData = null;
            }
            // 解密
            return fromdData;
        }
    }
}
