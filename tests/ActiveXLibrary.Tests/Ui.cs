using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ActiveXHost;
using Xunit;

namespace ActiveXLibrary.Tests
{
    /// <summary>
    /// The UI thread with its message loop, as Internet Explorer runs one; pages of the host opened on it
    /// record the script that the controls run in them.
    /// </summary>
    internal static class Ui
    {
        private static readonly Control marshal = StartThread();
        private static readonly List<string> scripts = new List<string>();

        private static Control StartThread()
        {
            Control control = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                control = new Control();
                control.Handle.ToString();   // 在本线程上创建句柄，Invoke 由此线程执行
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            return control;
        }

        public static T Run<T>(Func<T> function)
        {
            return (T)marshal.Invoke(function);
        }

        public static PageForm OpenPage()
        {
            return Run(() =>
            {
                PageForm page = new PageForm(code => { lock (scripts) scripts.Add(code); });
                page.Show();
                return page;
            });
        }

        /// <summary>
        /// Waits for a script that the page ran, containing every one of the texts.
        /// </summary>
        public static string WaitForScript(params string[] texts)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 30000)
            {
                lock (scripts)
                {
                    string script = scripts.LastOrDefault(s => texts.All(s.Contains));
                    if (script != null) return script;
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException("no script with " + string.Join(", ", texts));
        }

        /// <summary>
        /// Runs xdotool on the X display, as a user at the keyboard and mouse.
        /// </summary>
        public static void XDoTool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                Assert.True(process.WaitForExit(30000), "xdotool " + arguments);
            }
        }
    }
}
