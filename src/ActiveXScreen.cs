/*
 * ActiveX control that page script drives to take screenshots. OpenScreen records the name of a
 * page function and starts ScreenCore, which is built with this control; when a capture is done,
 * ScreenForm calls CallBackImage, which runs that function in the page through CallJS. CallJS
 * reaches the page by reflection: an interface named IOleObject yields the client site, whose
 * container is cast to the HTML document. The IObjectSafety methods answer the browser's safety
 * queries from two boolean fields that start true.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ActiveXLibrary
{
    [ToolboxItem(false)]
    [Guid("4B3561EC-A92E-40F7-B960-3A4B33D50A68")]
    public class ActiveXScreen : UserControl, IObjectSafety
    {
        #region IObjectSafety 成员
        private const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        private const string _IID_IDispatchEx = "{A6EF9860-C720-11D0-9337-00A0C90DCAA9}";
        private const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";

        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;//用于脚本安全 
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;//用于初始化安全

        private const int S_OK = 0;
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>        
        /// 获取脚本语言支持情况
        /// </summary>        
        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            int hr = E_FAIL;
            // ToString("B") gives the braced form and ToUpperInvariant makes its hex digits upper
            // case, which is the form the constants above are written in.
            string strGuid = riid.ToString("B").ToUpperInvariant();

            // Both flags are reported as supported for every riid, even one that ends in
            // E_NOINTERFACE.
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;

            switch (strGuid)
            {
                case _IID_IDispatch:
                // For IDispatch with _fSafeForScripting true, the result is S_OK with supported 3
                // and enabled 1; for IPersistStream with _fSafeForInitializing true, it is S_OK
                // with 3 and 2.
                case _IID_IDispatchEx:
                    hr = S_OK;
                    pdwEnabledOptions = 0;
                    if (this._fSafeForScripting == true)
                    {
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                    }
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    hr = S_OK;
                    pdwEnabledOptions = 0;
                    if (this._fSafeForInitializing == true)
                    {
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    }
                    break;
                default:
                    hr = E_NOINTERFACE;
                    break;
            }
            return hr;
        }

        /// <summary>
        /// 设置脚本在和对象交互时的安全选项
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int hr = E_FAIL;
            string strGuid = riid.ToString("B").ToUpperInvariant();

            switch (strGuid)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    // Only a masked request equal to exactly one flag is accepted: mask 3 with
                    // enabled 1 gives 1 and S_OK, while mask 3 with enabled 3 gives 3 and E_FAIL.
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) && (_fSafeForScripting == true))
                    {
                        hr = S_OK;
                    }
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) && (_fSafeForInitializing == true))
                    {
                        hr = S_OK;
                    }
                    break;
                default:
                    hr = E_NOINTERFACE;
                    break;
            }
            return hr;
        }
        #endregion

        private bool _fSafeForScripting = true;//用于脚本安全
        private bool _fSafeForInitializing = true;//用于初始化安全

        Type typeIOleObject = null;
        IOleClientSite oleClientSite = null;
        IOleContainer pObj = null;

        /// <summary>
        /// 截图核心
        /// </summary>
        private ScreenCore screenCore = null;

        /// <summary>
        /// 页面回调函数名称
        /// </summary>
        public string CallBackFunctionName { get; set; }

        public ActiveXScreen()
        {
            screenCore = new ScreenCore(this);
        }

        /// <summary>
        /// 启动截图，截图完成后调用页面的回调函数
        /// </summary>
        public string OpenScreen(string CallBackFunctionName)
        {
            try
            {
                // The name is stored before ScreenCore starts, so a capture finished later calls
                // back this function; if OpenScreen throws, the page receives the exception
                // message instead of ok.
                this.CallBackFunctionName = CallBackFunctionName;
                screenCore.OpenScreen();
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 关闭截图
        /// </summary>
        public string CloseScreen()
        {
            try
            {
                this.CallBackFunctionName = string.Empty;
                screenCore.CloseScreen();
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 把截图（data url）交给页面的回调函数
        /// </summary>
        public void CallBackImage(string ImageDataUrl)
        {
            // With CallBackFunctionName onShot this runs onShot('<data url>'), with the data url
            // placed inside the single quotes unchanged.
            CallJS(string.Format("{0}('{1}')", CallBackFunctionName, ImageDataUrl));
        }

        protected void CallJS(string JscriptContent)
        {
            // The site and container are looked up once and kept in the fields; later calls reuse
            // pObj.
            if (typeIOleObject == null)
            {
                // The interface is found by name, ignoring case, on the runtime type, so this
                // needs a subclass that implements an interface named IOleObject with a public
                // GetClientSite, as the example host's Hosted classes do.
                typeIOleObject = this.GetType().GetInterface("IOleObject", true);
                object o = typeIOleObject.InvokeMember("GetClientSite", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, this, null);
                oleClientSite = o as IOleClientSite;
                oleClientSite.GetContainer(out pObj);
            }

            mshtml.IHTMLDocument2 doc2 = (mshtml.IHTMLDocument2)pObj;
            try
            {
                // In the example host, pObj is a PageDocument whose parentWindow is itself and
                // whose execScript passes the code to the host's print action, ignoring the
                // language. Errors from the call show in a message box instead of reaching the
                // caller.
                doc2.parentWindow.execScript(JscriptContent, "jscript");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + e.StackTrace);
            }
        }
    }
}
