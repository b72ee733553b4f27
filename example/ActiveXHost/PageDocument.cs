using System;
using ActiveXLibrary;

namespace ActiveXHost
{
    /// <summary>
    /// The page's document and its window: script that a control runs in the page is handed on.
    /// </summary>
    public class PageDocument : IOleContainer, mshtml.IHTMLDocument2, mshtml.IHTMLWindow2
    {
        private readonly Action<string> runScript;

        public PageDocument(Action<string> runScript)
        {
            this.runScript = runScript;
        }

        public mshtml.IHTMLWindow2 parentWindow
        {
            get { return this; }
        }

        public object execScript(string code, string language = "JScript")
        {
            runScript(code);
            return null;
        }
    }
}
