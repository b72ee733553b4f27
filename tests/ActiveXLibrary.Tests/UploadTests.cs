/*
 * Runs the upload control against an UploadServer on a free loopback port. Files are picked in the
 * real file dialog by keystrokes from xdotool. Results are read from the scripts the control runs
 * in the page (AddItem, UpdateItemProgress, UpdateItemFinish, UpdateItemMessage) and from
 * GetFilesInfo codes. The server and its folder are static, so every test shares them, and each
 * test uses its own operation id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ActiveXHost;
using Newtonsoft.Json.Linq;
using UploadServer;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class UploadTests
    {
        /// <summary>
        /// File sizes are multiples of this. For example, BurstSize * 3 + 1000 is 1537000 bytes:
        /// three full multiples and a 1000-byte remainder.
        /// </summary>
        private const int BurstSize = 512000;
        private static readonly string ServerFolder = Path.Combine(Path.GetTempPath(), "UploadServerTests", Guid.NewGuid().ToString());
        /// <summary>
        /// Static initialisers run in textual order, so ServerFolder is already set when
        /// StartServer passes it to UploadHandler.
        /// </summary>
        private static readonly string ServerPath = StartServer();

        private static int FreePort()
        {
            // Port 0 lets the system pick an unused port; the listener is stopped right away so
            // the port can be reused.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string StartServer()
        {
            int port = FreePort();
            new UploadHandler(port, ServerFolder).Start();
            return "http://127.0.0.1:" + port;
        }

        private static string NewFile(int size)
        {
            byte[] data = new byte[size];
            // The generator is seeded with the size, so files of the same size hold the same
            // bytes; the Guid name keeps their paths apart.
            new Random(size).NextBytes(data);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(path, data);
            return path;
        }

        private static string ServerFile(string itemId, string path)
        {
            // The server stores each file as itemId_fileName in a subfolder named after the folder
            // argument, "tests" throughout these tests.
            return Path.Combine(ServerFolder, "tests", itemId + "_" + Path.GetFileName(path));
        }

        /// <summary>
        /// The page opens the file window and the user picks the file; then, still in the page's script, next(ItemID).
        /// </summary>
        private static string OpenFile(PageForm page, string operationId, string path, int threadCount, Action<string> next = null)
        {
            // The typing task starts before the UI call and is waited on only after that call
            // returns.
            Task user = Task.Run(() =>
            {
                // 对话框刚出现时键入的头几个字符可能丢失：先键入一个字符再清掉
                Ui.XDoTool("search --sync --onlyvisible --name \"^Files of type:$\" mousemove --window %1 5 5 sleep 0.5");
                Ui.XDoTool("type --delay 20 x");
                Ui.XDoTool("sleep 0.3 key Home shift+End BackSpace sleep 0.3");
                Ui.XDoTool("type --delay 20 " + path);
                Ui.XDoTool("key Return");
            });
            string itemId = Ui.Run(() =>
            {
                page.Upload.SetServerPath(ServerPath);
                page.Upload.OpenFilesWindow(operationId, "测试", "Single", "All files|*.*", "tests", threadCount);
                // The third quoted argument of AddItem is the item id. next runs in the same UI
                // call, straight after the item appears.
                string id = Field(Ui.WaitForScript("AddItem('" + operationId + "'"), 2);
                next?.Invoke(id);
                return id;
            });
            user.Wait();
            return itemId;
        }

        /// <summary>
        /// The n-th quoted argument of a script call.
        /// </summary>
        private static string Field(string script, int n)
        {
            // Splitting on single quotes puts the quoted arguments at odd indexes. For
            // "AddItem('op','x','id')", the pieces are AddItem(, op, ",", x, ",", id, ). So n = 2
            // picks index 5, the id. Arguments must not contain a quote.
            return script.Split('\'')[2 * n + 1];
        }

        private static string ListedItem(PageForm page, string operationId)
        {
            return Ui.Run(() =>
            {
                page.Upload.LoadUploadList(operationId, "测试");
                // LoadUploadList sends AddItem again. WaitForScript returns the latest match, so
                // the fields reflect the current state: 6 is progress, 7 the state, 8 the message.
                return Ui.WaitForScript("AddItem('" + operationId + "'");
            });
        }

        private static int FilesInfoCode(PageForm page, string operationId)
        {
            return (int)JObject.Parse(Ui.Run(() => page.Upload.GetFilesInfo(operationId)))["code"];
        }

        [Fact]
        public void UploadsAFileInBurstsEndToEnd()
        {
            PageForm page = Ui.OpenPage();
            string path = NewFile(BurstSize * 3 + 1000);
            string op = Guid.NewGuid().ToString();

            string itemId = OpenFile(page, op, path, 2);

            Ui.WaitForScript("UpdateItemProgress('" + op + "','" + itemId + "','100.00')");
            Ui.WaitForScript("UpdateItemFinish('" + op + "','" + itemId + "')");
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(ServerFile(itemId, path)));
            Assert.Equal("Finish", Field(ListedItem(page, op), 7));
            JObject info = JObject.Parse(Ui.Run(() => page.Upload.GetFilesInfo(op)));
            Assert.Equal(100, (int)info["code"]);
            Assert.Equal(itemId + "_" + Path.GetFileName(path), (string)info["ItemFilesResponseList"][0]["SaveFileName"]);
            Assert.Equal(path, (string)info["ItemFilesResponseList"][0]["FileFullName"]);

            Assert.Equal("ok", Ui.Run(() => page.Upload.ClearHistory(op)));
            // After ClearHistory the operation has no items, and GetFilesInfo answers 500.
            Assert.Equal(500, FilesInfoCode(page, op));
        }

        [Fact]
        public void SuspendedItemContinuesAfterARestartOnTheNewControl()
        {
            PageForm page = Ui.OpenPage();
            string path = NewFile(BurstSize * 40);
            string op = Guid.NewGuid().ToString();
            // The item is suspended in the same UI call that added it, so only a small part of the
            // 40-multiple file can be sent before the pause.
            string itemId = OpenFile(page, op, path, 2, id => page.Upload.SuspendContinue(op, id, "false"));
            Thread.Sleep(1000);
            Assert.Equal(502, FilesInfoCode(page, op));
            Assert.Equal("Suspend", Field(ListedItem(page, op), 7));

            // 重启：关闭页面，清空内存中的队列，新控件从History.Active加载
            Ui.Run(() =>
            {
                page.Dispose();
                // Replacing the static queue list drops everything in memory, so the new page can
                // only find the item through the saved history.
                UploadCore.OperationQueueList = new List<OperationQueue>();
                return 0;
            });
            PageForm reloaded = Ui.OpenPage();
            string item = ListedItem(reloaded, op);
            Assert.Equal(itemId, Field(item, 2));
            // A progress of 0 to 99 shows that the reloaded item had stopped part-way.
            Assert.InRange(float.Parse(Field(item, 6), CultureInfo.InvariantCulture), 0, 99);

            Assert.Equal("ok", Ui.Run(() => reloaded.Upload.SuspendContinue(op, itemId, "true")));
            Ui.WaitForScript("UpdateItemFinish('" + op + "','" + itemId + "')");
            Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(ServerFile(itemId, path)));
        }

        [Fact]
        public void CancelRemovesTheItemAndTheServersFile()
        {
            PageForm page = Ui.OpenPage();
            string path = NewFile(BurstSize * 40);
            string op = Guid.NewGuid().ToString();
            string answer = null;

            // The cancel runs in the same UI call as AddItem, so answer is set before OpenFile
            // returns.
            string itemId = OpenFile(page, op, path, 2, id => answer = page.Upload.Cancle(op, id));

            Assert.Equal("ok", answer);
            Assert.Equal(501, FilesInfoCode(page, op));
            // 正在上传的块结束后，各线程再次通知服务器取消
            Thread.Sleep(2000);
            Assert.False(File.Exists(ServerFile(itemId, path)));
        }

        [Fact]
        public void FilesAddedWhileTheHistoryIsSavedLeaveItWhole()
        {
            PageForm page = Ui.OpenPage();
            IntPtr handle = Ui.Run(() => { page.Upload.SetServerPath(ServerPath); return page.Upload.Handle; });
            string path = NewFile(1000);
            string op = Guid.NewGuid().ToString();
            UploadCore core = new UploadCore();
            int errors = 0;
            bool adding = true;
            // 上传线程每传完一块就保存历史，同时页面加入新文件（随即暂停，不等它们上传）
            Thread saving = new Thread(() =>
            {
                while (Volatile.Read(ref adding))
                {
                    // errors is written only by this thread and read after Join, which makes the
                    // count visible to the test thread.
                    try { UploadCore.SaveHistoryFile(); }
                    catch (Exception) { errors++; }
                    Thread.Sleep(1);
                }
            });
            saving.Start();
            for (int i = 0; i < 100; i++)
            {
                string itemId = Guid.NewGuid().ToString();
                // Upload is called from the test thread with the page's handle, while the saving
                // thread writes the history at the same time.
                core.Upload(handle, op, "测试", itemId, path, "tests", 1);
                page.Upload.SuspendContinue(op, itemId, "false");
            }
            Volatile.Write(ref adding, false);
            saving.Join();
            Assert.Equal(0, errors);
            Assert.Equal("ok", Ui.Run(() => page.Upload.ClearHistory(op)));
        }

        private static int refusedRequests;

        /// <summary>
        /// A server that answers every request with code 507, counting them in refusedRequests.
        /// </summary>
        private static HttpListener StartRefusingServer(int port)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The body is the JSON with code 507 encrypted by Common.AESEncrypt, sent in answer to
            // every request.
            byte[] answer = Encoding.UTF8.GetBytes(Common.AESEncrypt("{\"code\":507,\"msg\":\"磁盘空间不足\"}"));
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = listener.GetContext();
                        Interlocked.Increment(ref refusedRequests);
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // 关闭后结束
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ServerThatDoesNotAnswerOrRefusesABurstLeavesTheErrorInTheItemsMessage()
        {
            PageForm page = Ui.OpenPage();
            string path = NewFile(BurstSize * 10);
            string op = Guid.NewGuid().ToString();
            string itemId = OpenFile(page, op, path, 1, id => page.Upload.SuspendContinue(op, id, "false"));
            Thread.Sleep(1000);

            // Nothing listens on this fresh port, so the burst request cannot connect and the item
            // gets a message.
            Ui.Run(() => page.Upload.SetServerPath("http://127.0.0.1:" + FreePort()));
            Ui.Run(() => page.Upload.SuspendContinue(op, itemId, "true"));

            // In UpdateItemMessage the third quoted argument is the message text.
            string message = Field(Ui.WaitForScript("UpdateItemMessage('" + op + "','" + itemId + "'"), 2);
            Assert.NotEmpty(message);
            Assert.Equal(message, Field(ListedItem(page, op), 8));
            Ui.Run(() => { page.Upload.ClearMessage(op, itemId); return 0; });
            Assert.Equal("", Field(ListedItem(page, op), 8));

            // 服务器拒收文件块：该项失败，线程不再重发
            int port = FreePort();
            HttpListener refusing = StartRefusingServer(port);
            Ui.Run(() => page.Upload.SetServerPath("http://127.0.0.1:" + port));
            Ui.Run(() => page.Upload.SuspendContinue(op, itemId, "true"));
            Ui.WaitForScript("UpdateItemMessage('" + op + "','" + itemId + "','磁盘空间不足')");
            Thread.Sleep(1000);
            refusing.Close();
            // Exactly one request was counted, so after a 507 the control sent no further bursts
            // for the item.
            Assert.Equal(1, refusedRequests);
            Assert.Equal("Failed", Field(ListedItem(page, op), 7));
        }
    }
}
