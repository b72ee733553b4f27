// Stand-in for the upload server: serves UploadHandler on 127.0.0.1.
// Usage: mono UploadServer.exe <port> <folder>
using System;
using System.Threading;

namespace UploadServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UploadServer.exe <port> <folder>");
                return 2;
            }
            UploadHandler handler = new UploadHandler(int.Parse(args[0]), args[1]);
            handler.Start();
            Console.WriteLine("UploadServer: http://127.0.0.1:{0}/Upload/UploadHandler.ashx, files under {1}", args[0], handler.Folder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
