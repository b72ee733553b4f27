// Stand-in for the server's Upload/UploadHandler.ashx, which ActiveXUpload and UploadCore talk to.
// It answers every request with Common.AESEncrypt of a JSON RequestResponse (code 100 for success)
// and acts on the form field HandlerType: DateTime, Upload (one burst, multipart), Finish, Cancle.
// Files are kept under <folder>/<SaveFilePath>/<FileName>.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using ActiveXLibrary;
using Newtonsoft.Json;

namespace UploadServer
{
    public class UploadHandler
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";
        private const string DateCulture = "zh-CN";

        private readonly HttpListener listener = new HttpListener();
        private readonly object fileLock = new object();

        /// <summary>
        /// 存放上传文件的目录
        /// </summary>
        public string Folder { get; private set; }

        public UploadHandler(int port, string folder)
        {
            Folder = Path.GetFullPath(folder);
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            Directory.CreateDirectory(Folder);
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            RequestResponse response;
            try
            {
                byte[] file;
                NameValueCollection form = ReadForm(context.Request, out file);
                response = Handle(form, file);
            }
            catch (Exception ex)
            {
                response = new RequestResponse() { code = 500, msg = ex.Message };
            }
            byte[] body = Encoding.UTF8.GetBytes(Common.AESEncrypt(JsonConvert.SerializeObject(response)));
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private RequestResponse Handle(NameValueCollection form, byte[] file)
        {
            switch (form["HandlerType"])
            {
                case "DateTime":
                    return new ResponseDataTime() { code = 100, msg = "", Data = DateTime.Now.ToString(DateFormat, new CultureInfo(DateCulture)), Format = DateFormat, Culture = DateCulture };
                case "Upload":
                    return WriteBurst(form, file);
                case "Finish":
                    {
                        string path = StoredFile(form);
                        if (!File.Exists(path))
                            return Reply(404, "文件不存在");
                        if (Common.GetMd5HashForFile(path) != form["FileMD5"])
                            return Reply(403, "文件MD5校验失败");
                        return Reply(100, "");
                    }
                case "Cancle":
                    {
                        string path = StoredFile(form);
                        if (File.Exists(path))
                            File.Delete(path);
                        return Reply(100, "");
                    }
                default:
                    return Reply(400, "未知的HandlerType");
            }
        }

        private RequestResponse WriteBurst(NameValueCollection form, byte[] file)
        {
            if (file == null)
                return Reply(400, "没有文件块");
            if (Common.GetMd5HashForByte(file) != form["FileBurstMD5"])
                return Reply(401, "文件块MD5校验失败");
            if (file.Length != long.Parse(form["WriteLength"]))
                return Reply(402, "文件块长度不符");
            string path = StoredFile(form);
            lock (fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
                {
                    fs.Position = long.Parse(form["WriteLocation"]);
                    fs.Write(file, 0, file.Length);
                }
            }
            return Reply(100, "");
        }

        private static RequestResponse Reply(int code, string msg)
        {
            return new RequestResponse() { code = code, msg = msg };
        }

        private string StoredFile(NameValueCollection form)
        {
            string saveFilePath = (form["SaveFilePath"] ?? string.Empty).Replace('\\', '/').TrimStart('/');
            return Path.Combine(Folder, saveFilePath, Path.GetFileName(form["FileName"]));
        }

        /// <summary>
        /// 读取表单：application/x-www-form-urlencoded，或带一个文件块的multipart/form-data
        /// </summary>
        private static NameValueCollection ReadForm(HttpListenerRequest request, out byte[] file)
        {
            file = null;
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            {
                request.InputStream.CopyTo(ms);
                body = ms.ToArray();
            }
            string contentType = request.ContentType ?? string.Empty;
            if (!contentType.StartsWith("multipart/form-data"))
            {
                return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body));
            }

            NameValueCollection form = new NameValueCollection();
            byte[] boundary = Encoding.ASCII.GetBytes("--" + contentType.Substring(contentType.IndexOf("boundary=") + 9));
            int start = IndexOf(body, boundary, 0);
            while (start >= 0)
            {
                int headerStart = start + boundary.Length + 2;
                int next = IndexOf(body, boundary, headerStart);
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart);
                if (next < 0 || headerEnd < 0)
                    break;
                string headers = Encoding.UTF8.GetString(body, headerStart, headerEnd - headerStart);
                int dataStart = headerEnd + 4;
                int dataLength = next - 2 - dataStart;
                if (headers.Contains("filename="))
                {
                    file = new byte[dataLength];
                    Buffer.BlockCopy(body, dataStart, file, 0, dataLength);
                }
                else
                {
                    form.Add(Regex.Match(headers, "name=\"([^\"]*)\"").Groups[1].Value, Encoding.UTF8.GetString(body, dataStart, dataLength));
                }
                start = next;
            }
            return form;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
