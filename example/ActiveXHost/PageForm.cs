/*
 * Windows Forms page that holds one HostedUpload, HostedRecord and HostedScreen, all sharing one
 * ClientSite and so one PageDocument whose script goes to the runScript action. AskObjectSafety
 * queries each control's IObjectSafety for two interfaces and yields one text line per query. Run
 * turns a line of page script into a reflection call and answers with the result or the error
 * message. Program calls Run through Invoke, so it executes on the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// The page: one of each control, as the page's object tags would hold them.
    /// </summary>
    public class PageForm : Form
    {
        private static readonly Guid IID_IDispatch = new Guid("00020400-0000-0000-C000-000000000046");
        private static readonly Guid IID_IPersistPropertyBag = new Guid("37D84F60-42CB-11CE-8135-00AA004BB851");

        public readonly HostedUpload Upload;
        public readonly HostedRecord Record;
        public readonly HostedScreen Screen;
        private readonly Dictionary<string, Control> controls;

        public PageForm(Action<string> runScript)
        {
            ClientSite clientSite = new ClientSite(new PageDocument(runScript));
            Upload = new HostedUpload(clientSite);
            Record = new HostedRecord(clientSite);
            Screen = new HostedScreen(clientSite);
            controls = new Dictionary<string, Control>() { { "Upload", Upload }, { "Record", Record }, { "Screen", Screen } };
            Text = "ActiveXHost";
            FlowLayoutPanel panel = new FlowLayoutPanel() { Dock = DockStyle.Fill };
            panel.Controls.AddRange(controls.Values.ToArray());
            Controls.Add(panel);
        }

        /// <summary>
        /// Asks each control's IObjectSafety about IDispatch and IPersistPropertyBag, as Internet Explorer does.
        /// </summary>
        public IEnumerable<string> AskObjectSafety()
        {
            foreach (KeyValuePair<string, Control> control in controls)
            {
                foreach (KeyValuePair<string, Guid> iid in new Dictionary<string, Guid>() { { "IDispatch", IID_IDispatch }, { "IPersistPropertyBag", IID_IPersistPropertyBag } })
                {
                    Guid riid = iid.Value;
                    int supported = 0, enabled = 0;
                    // supported and enabled start at 0, so any value the control does not write is
                    // printed as 0.
                    int hr = ((IObjectSafety)control.Value).GetInterfaceSafetyOptions(ref riid, ref supported, ref enabled);
                    yield return string.Format("{0} IObjectSafety {1}: hr=0x{2:X8} supported={3} enabled={4}", control.Key, iid.Key, hr, supported, enabled);
                }
            }
        }

        /// <summary>
        /// Runs one page-script call, "Control.Method arg …", and answers "Method => return value".
        /// </summary>
        public string Run(string line)
        {
            // Quoted text becomes one word without its quotes, and other words split at
            // whitespace: Screen.OpenScreen "on shot" gives Screen.OpenScreen and on shot. A blank
            // line would leave words empty, so Program skips blank lines.
            List<string> words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToList();
            string[] target = words[0].Split('.');
            Control control;
            if (target.Length != 2 || !controls.TryGetValue(target[0], out control))
            {
                return words[0] + ": no such control (Upload, Record, Screen)";
            }
            object[] args = words.Skip(1).Cast<object>().ToArray();
            // Public methods include inherited ones, so UserControl members can be called too;
            // among same-name methods with the same parameter count, the first one returned wins.
            MethodInfo method = control.GetType().GetMethods().FirstOrDefault(m => m.Name == target[1] && m.GetParameters().Length == args.Length);
            if (method == null)
            {
                return target[1] + ": no such method with " + args.Length + " arguments";
            }
            try
            {
                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < args.Length; i++)
                {
                    // Each argument is a string until it is converted here with the invariant
                    // culture, so 1.5 works for a double whatever the machine's locale; text that
                    // does not convert throws and lands in the catch.
                    args[i] = Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
                }
                return target[1] + " => " + method.Invoke(control, args);
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside the called method arrive wrapped in
                // TargetInvocationException, so its inner message is the one shown.
                return target[1] + " => error: " + (ex is TargetInvocationException ? ex.InnerException.Message : ex.Message);
            }
        }
    }
}
