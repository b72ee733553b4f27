/*
 * Static helpers used by the controls and by the upload server: AES encryption of text through the
 * AES class with the fixed key and IV below, lowercase hex MD5 of a file or a byte array,
 * form-encoded and multipart HTTP POSTs that return the response text, and two small formatting
 * rules for thread counts and file sizes.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ActiveXLibrary
{
    [System.ComponentModel.Description("公共方法")]
    public static class Common
    {
        /// <summary>
        /// 历史文件和服务器应答的AES密钥
        /// </summary>
        private const string AESKey = "7F5aC6jE6bM4tX9s";

        /// <summary>
        /// 历史文件和服务器应答的AES初始化向量
        /// </summary>
        private const string AESIV = "N6tR1yB5cH0jD3sA";

        /// <summary>
        /// AES加密（UTF-8，CBC，PKCS7）
        /// </summary>
        public static string AESEncrypt(string data)
        {
            return AES.AESEncrypt(data, Encoding.UTF8, AESKey, AESIV);
        }

        /// <summary>
        /// AES解密（UTF-8，CBC，PKCS7）
        /// </summary>
        public static string AESDecrypt(string data)
        {
            return AES.AESDecrypt(data, Encoding.UTF8, AESKey, AESIV);
        }

        /// <summary>
        /// 获取文件的MD5（小写十六进制）
        /// </summary>
        public static string GetMd5HashForFile(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (MD5 md5 = MD5.Create())
            {
                // ComputeHash reads the stream to its end; FileShare.ReadWrite lets the file be
                // hashed while another handle has it open for writing.
                return ToHex(md5.ComputeHash(fs));
            }
        }

        /// <summary>
        /// 获取字节数组的MD5（小写十六进制）
        /// </summary>
        public static string GetMd5HashForByte(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(data));
            }
        }

        private static string ToHex(byte[] hash)
        {
            StringBuilder sb = new StringBuilder();
            // Two lowercase digits per byte keep leading zeros, so a byte 0x0A becomes 0a and a
            // 16-byte MD5 always gives 32 characters.
            foreach (byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 以表单方式POST数据，返回应答文本
        /// </summary>
        public static string HttpPostData(string url, NameValueCollection keyvalues, Encoding encoding)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string key in keyvalues.Keys)
            {
                if (sb.Length > 0) sb.Append('&');
                // Keys and values are percent-encoded as UTF-8 by EscapeDataString, and a null
                // value becomes empty: a = "x y" and b = null give a=x%20y&b=.
                sb.Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(keyvalues[key] ?? string.Empty));
            }
            return HttpPost(url, "application/x-www-form-urlencoded", encoding.GetBytes(sb.ToString()), encoding);
        }

        /// <summary>
        /// 以multipart/form-data方式POST表单字段和一个文件块，返回应答文本
        /// </summary>
        public static string HttpUploadBurstFile(string url, string fileName, byte[] data, NameValueCollection keyvalues, Encoding encoding)
        {
            string boundary = "----ActiveXBoundary" + DateTime.Now.Ticks.ToString("x");
            using (MemoryStream ms = new MemoryStream())
            {
                StringBuilder sb = new StringBuilder();
                foreach (string key in keyvalues.Keys)
                {
                    // Field values are written raw, without escaping, and each part ends in CRLF
                    // before the next boundary; the file part is always named file and comes after
                    // the fields.
                    sb.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}\r\n", boundary, key, keyvalues[key]);
                }
                sb.AppendFormat("--{0}\r\nContent-Disposition: form-data; name=\"file\"; filename=\"{1}\"\r\nContent-Type: application/octet-stream\r\n\r\n", boundary, fileName);
                byte[] head = encoding.GetBytes(sb.ToString());
                byte[] tail = encoding.GetBytes(string.Format("\r\n--{0}--\r\n", boundary));
                ms.Write(head, 0, head.Length);
                ms.Write(data, 0, data.Length);
                // The raw block sits between the file part's header and the closing --boundary--
                // line, and only the text parts pass through encoding.
                ms.Write(tail, 0, tail.Length);
                return HttpPost(url, "multipart/form-data; boundary=" + boundary, ms.ToArray(), encoding);
            }
        }

        private static string HttpPost(string url, string contentType, byte[] body, Encoding encoding)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            // ContentLength must be set before GetRequestStream. GetResponse throws a WebException
            // for an error status, so callers then get an exception rather than the body.
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), encoding))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 校验线程数量，小于1时为1
        /// </summary>
        public static int ValidThreadCount(int threadCount)
        {
            // 0 or -3 gives 1; 4 stays 4.
            return threadCount < 1 ? 1 : threadCount;
        }

        /// <summary>
        /// 获取文件大小的显示文本（B、KB、MB、GB，两位小数）
        /// </summary>
        public static string GetFileSize(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int unit = 0;
            // Divides by 1024 until the value is below 1024 or the unit is GB: 1536 gives 1.50KB,
            // 1023 gives 1023.00B, and 2 TiB stays 2048.00GB. The decimal separator follows the
            // current culture.
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.00") + units[unit];
        }
    }
}
