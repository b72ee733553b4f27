// Stand-in for Internet Explorer: a short host that loads the three controls into a page,
// asks their IObjectSafety as Internet Explorer does, then runs the page script's calls
// read from standard input, one a line: Upload.Method arg …, Record.Method arg …,
// Screen.Method arg … ("double quotes" keep spaces). Script run in the page is printed
// as "script: <code>". The end of the input closes the host.
using System;
using System.Threading;
using System.Windows.Forms;

namespace ActiveXHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            PageForm page = new PageForm(code => Console.WriteLine("script: " + code));
            page.Shown += (sender, e) =>
            {
                foreach (string answer in page.AskObjectSafety())
                {
                    Console.WriteLine(answer);
                }
                new Thread(() => ReadScript(page)) { IsBackground = true }.Start();
            };
            Application.Run(page);
        }

        private static void ReadScript(PageForm page)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    Console.WriteLine((string)page.Invoke(new Func<string>(() => page.Run(line))));
                }
            }
            page.BeginInvoke(new MethodInvoker(page.Close));
        }
    }
}
