/*
 * Lets page script pick local files, queue them for upload through UploadCore, and then list,
 * pause, resume, cancel, clear or summarise the queued items kept in UploadCore's static
 * OperationQueueList. Results go back to the page in two ways: string or JSON return values, and
 * ActiveXJS.UploadObject calls run through CallJS. Upload progress arrives as custom window
 * messages sent to this control's Handle; WndProc reads the struct behind LParam and forwards its
 * fields as a script call. The IObjectSafety methods answer the host's queries about scripting and
 * initialization flags. CallJS finds the hosting HTML document on first use, so the control must
 * already be sited in a page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace ActiveXLibrary
{
    [ToolboxItem(false)]
    [Guid("587E4BA6-C0F5-4C97-8C29-62A38DAC50A2")]
    public class ActiveXUpload : UserControl, IObjectSafety
    {
        #region IObjectSafety 成员
        /// <summary>
        /// Kept in braced upper-case form because both IObjectSafety methods switch on
        /// riid.ToString("B").ToUpperInvariant(), and a switch on strings compares exactly, case
        /// included.
        /// </summary>
        private const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        private const string _IID_IDispatchEx = "{A6EF9860-C720-11D0-9337-00A0C90DCAA9}";
        private const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        private const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        private const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";

        /// <summary>
        /// Single-bit flags, so they can be OR-ed into one options mask and tested with AND.
        /// </summary>
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;//用于脚本安全 
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;//用于初始化安全

        private const int S_OK = 0;
        /// <summary>
        /// The hex HRESULT literals exceed int.MaxValue, so unchecked is needed to store their bit
        /// pattern as a negative int.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>        
        /// 获取脚本语言支持情况
        /// </summary>        
        /// <param name="riid">需要脚本语言支持的接口</param> 
        /// <param name="pdwSupportedOptions">可脚本语言支持的接口</param>  
        /// <param name="pdwEnabledOptions">可使用的脚本语言</param>  
        /// <returns>若成功则为0（S_OK），不成功则为一个错误码</returns>
        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            // Every branch of the switch below overwrites this, so E_FAIL is only a starting
            // value.
            int hr = E_FAIL;
            // Format "B" gives lower-case hex wrapped in braces; upper-casing it makes it match
            // the constants.
            string strGuid = riid.ToString("B").ToUpperInvariant();

            // Both flags are reported as supported for any riid, including ones that end in
            // E_NOINTERFACE.
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;

            switch (strGuid)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    hr = S_OK;
                    // Cleared first so the enabled mask reads 0 whenever _fSafeForScripting is
                    // false.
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
                    // Same pattern as the dispatch case, but it reports the data flag and depends
                    // on _fSafeForInitializing.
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
        /// <param name="riid">准备设置的接口</param>
        /// <param name="dwOptionSetMask">启用选项的屏蔽码</param>
        /// <param name="dwEnabledOptions">启用的选项</param>
        /// <returns>成功则为 0（S_OK），不成功则为错误码</returns>

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int hr = E_FAIL;
            string strGuid = riid.ToString("B").ToUpperInvariant();

            switch (strGuid)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    // Succeeds only when the masked request equals the caller flag exactly. For
                    // example, mask 3 with options 3 gives 3, not 1, so hr stays E_FAIL; mask 1
                    // with options 3 gives 1 and returns S_OK. Nothing is stored, so the flag
                    // fields stay as they were.
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) && (_fSafeForScripting == true))
                    {
                        hr = S_OK;
                    }
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    // Same exact-match test as above, against the data flag: mask 2 with options 2
                    // gives S_OK, mask 3 with options 3 gives E_FAIL.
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

        /// <summary>
        /// One UploadCore per control, but OperationQueueList and Server are static on UploadCore,
        /// so every control in the process sees the same queue and server.
        /// </summary>
        private UploadCore UploadCoreObject = new UploadCore();

        /// <summary>
        /// Read by both IObjectSafety methods; nothing in this class assigns them after this.
        /// </summary>
        private bool _fSafeForScripting = true;//用于脚本安全
        private bool _fSafeForInitializing = true;//用于初始化安全

        /// <summary>
        /// Cache for CallJS. A null typeIOleObject means the host document has not been resolved
        /// yet.
        /// </summary>
        Type typeIOleObject = null;
        IOleClientSite oleClientSite = null;
        IOleContainer pObj = null;

        public ActiveXUpload()
        {
        }

        /// <summary>
        /// OpenType must match an OpenTypes name exactly, because Enum.Parse is case-sensitive and
        /// throws on anything else. Each chosen file gets a fresh GUID as its ItemID, its upload is
        /// started, and only then is it added to the page list with progress "0" and status Upload.
        /// Passing Handle lets UploadCore post progress messages back to WndProc.
        /// </summary>
        public void OpenFilesWindow(string OperationID, string OperationName, string OpenType, string FileFilter, string SaveFilePath, int ThreadCount)
        {
            OpenTypes openType = (OpenTypes)Enum.Parse(typeof(OpenTypes), OpenType);

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.Filter = FileFilter;
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.Title = "请选择文件";
            openFileDialog1.FileName = "";
            openFileDialog1.Multiselect = openType == OpenTypes.Multiple;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                foreach (string fileName in openFileDialog1.FileNames)
                {
                    string ItemID = GetGuid();
                    // Reading the length here throws if the file vanished between the dialog
                    // closing and this line.
                    long LocalFileSize = new FileInfo(fileName).Length;

                    // ThreadCount goes through Common.ValidThreadCount before it reaches
                    // UploadCore.
                    UploadCoreObject.Upload(Handle, OperationID, OperationName, ItemID, fileName, SaveFilePath, Common.ValidThreadCount(ThreadCount));

                    // The page-side arguments sit inside single quotes, so every free-text value
                    // goes through EscapeJS. The size string and the enum name are produced by
                    // this code and are not escaped.
                    this.CallJS(string.Format("ActiveXJS.UploadObject.AddItem('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}')",
                         EscapeJS(OperationID),
                         EscapeJS(OperationName),
                         EscapeJS(ItemID),
                         EscapeJS(Path.GetFileName(fileName)),
                         EscapeJS(fileName),
                         Common.GetFileSize(LocalFileSize),
                         "0",
                         UploadStatus.Upload.ToString(),
                         string.Empty));
                }
            }
        }

        /// <summary>
        /// Replays every stored item of one operation to the page with its current progress, status
        /// and message. An unknown OperationID adds nothing. Progress is formatted to two decimals,
        /// for example 37.5 becomes "37.50".
        /// </summary>
        public void LoadUploadList(string OperationID,string OperationName)
        {
            OperationQueue OperationQueueObject = UploadCore.OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
            if (OperationQueueObject != null)
            {
                foreach(ItemQueue ItemQueueObject in OperationQueueObject.ItemQueueList)
                {
                    this.CallJS(string.Format("ActiveXJS.UploadObject.AddItem('{0}','{1}','{2}','{3}','{4}','{5}','{6}','{7}','{8}')",
                         EscapeJS(OperationID),
                         EscapeJS(OperationName),
                         EscapeJS(ItemQueueObject.ItemID),
                         EscapeJS(ItemQueueObject.LocalFileName),
                         EscapeJS(ItemQueueObject.LocalFileFullName),
                         Common.GetFileSize(ItemQueueObject.LocalFileSize),
                         UploadCore.GetProgressValue(ItemQueueObject).ToString("0.00"),
                         ItemQueueObject.Status.ToString(),
                         EscapeJS(ItemQueueObject.Message)));
                }
            }
        }

        /// <summary>
        /// Blanks the stored message of one item. Unknown operation or item ids are ignored without
        /// an error.
        /// </summary>
        public void ClearMessage(string OperationID, string ItemID)
        {
            OperationQueue OperationObject = UploadCore.OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
            if (OperationObject != null)
            {
                ItemQueue ItemQueueObject = OperationObject.ItemQueueList.FirstOrDefault(a => a.ItemID == ItemID);
                if (ItemQueueObject != null)
                {
                    ItemQueueObject.Message = "";
                }
            }
        }

        /// <summary>
        /// Marks the item Cancel before handing it to UploadCoreObject.Cancle. The method returns
        /// "ok" even when no matching operation or item exists; only an exception produces a
        /// different string, its message.
        /// </summary>
        public string Cancle(string OperationID, string ItemID)
        {
            try
            {
                OperationQueue OperationObject = UploadCore.OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
                if (OperationObject != null)
                {
                    ItemQueue ItemQueueObject = OperationObject.ItemQueueList.FirstOrDefault(a => a.ItemID == ItemID);
                    if (ItemQueueObject != null)
                    {
                        if (ItemQueueObject.Status == UploadStatus.Finish)
                        {
                            ItemQueueObject.Status = UploadStatus.Cancel;
                            UploadCoreObject.Cancle(ItemQueueObject);
                        }
                        else
                        {
                            ItemQueueObject.Status = UploadStatus.Cancel;
                            UploadCoreObject.Cancle(ItemQueueObject);
                        }
                    }
                }
                return "ok";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Holds the lock on the shared list while removing the whole operation and writing the
        /// history file, so the saved file reflects the removal. An unknown id still returns "ok".
        /// </summary>
        public string ClearHistory(string OperationID)
        {
            try
            {
                lock (UploadCore.OperationQueueList)
                {
                    OperationQueue OperationObject = UploadCore.OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
                    if (OperationObject != null)
                    {
                        UploadCore.OperationQueueList.Remove(OperationObject);
                        UploadCore.SaveHistoryFile();
                    }
                    return "ok";
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Only the exact string "true" resumes; any other value, including "True" or null,
        /// suspends. Resuming restarts the upload under the same ItemID, using the path, save
        /// folder and thread count stored on the item. Any exception collapses to "error", and its
        /// message is dropped.
        /// </summary>
        public string SuspendContinue(string OperationID, string ItemID,string SCtype)
        {
            try
            {
                OperationQueue OperationObject = UploadCore.OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
                if (OperationObject != null)
                {
                    ItemQueue ItemQueueObject = OperationObject.ItemQueueList.FirstOrDefault(a => a.ItemID == ItemID);
                    if (ItemQueueObject != null)
                    {
                        if (SCtype == "true")
                        {
                            ItemQueueObject.Status = UploadStatus.Upload;
                            UploadCoreObject.Upload(this.Handle, OperationID, OperationObject.OperationName, ItemID, ItemQueueObject.LocalFileFullName, ItemQueueObject.SaveFilePath, ItemQueueObject.ThreadCount);
                        }
                        else
                        {
                            ItemQueueObject.Status = UploadStatus.Suspend;
                        }
                    }
                }
                return "ok";
            }
            catch
            {
                return "error";
            }
        }

        /// <summary>
        /// Returns JSON in every case. Code 100 means success and carries the file list; 500 means
        /// no such operation, 501 an empty list, 502 at least one item not Finish, and 503 an
        /// exception, with its message. Files are listed only when every item has finished.
        /// </summary>
        public string GetFilesInfo(string OperationID)
        {
            OperationFilesResponse OperationFilesResponseObject = new OperationFilesResponse() { code = 100, msg = "" };

            try
            {
                OperationQueue OperationObject = UploadCore.OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
                if (OperationObject == null)
                {
                    OperationFilesResponseObject.code = 500;
                    OperationFilesResponseObject.msg = "没有上传操作";
                }
                else if (OperationObject.ItemQueueList.Count < 1)
                {
                    OperationFilesResponseObject.code = 501;
                    OperationFilesResponseObject.msg = "上传列表为空";
                }
                else if (OperationObject.ItemQueueList.Any(a => a.Status != UploadStatus.Finish))
                {
                    OperationFilesResponseObject.code = 502;
                    OperationFilesResponseObject.msg = "上传未完成";
                }
                else
                {
                    OperationFilesResponseObject.OperationID = OperationObject.OperationID;
                    OperationFilesResponseObject.OperationName = OperationObject.OperationName;
                    OperationFilesResponseObject.OperationDate = OperationObject.OperationDate;
                    OperationFilesResponseObject.ItemFilesResponseList = new List<ItemFilesResponse>();

                    foreach (ItemQueue ItemQueueObject in OperationObject.ItemQueueList)
                    {
                        ItemFilesResponse ItemFilesResponseObject = new ItemFilesResponse();
                        ItemFilesResponseObject.ItemID = ItemQueueObject.ItemID;
                        ItemFilesResponseObject.SaveFilePath = ItemQueueObject.SaveFilePath;
                        // Reported as ItemID, an underscore, then the local file name, for example
                        // "<guid>_report.pdf".
                        ItemFilesResponseObject.SaveFileName = string.Format("{0}_{1}", ItemQueueObject.ItemID, ItemQueueObject.LocalFileName);
                        ItemFilesResponseObject.FileFullName = ItemQueueObject.LocalFileFullName;

                        OperationFilesResponseObject.ItemFilesResponseList.Add(ItemFilesResponseObject);
                    }
                }
                return JsonConvert.SerializeObject(OperationFilesResponseObject);
            }
            catch (Exception ex)
            {
                OperationFilesResponseObject.code = 503;
                OperationFilesResponseObject.msg = ex.Message;
                return JsonConvert.SerializeObject(OperationFilesResponseObject);
            }
        }

        public string SetServerPath(string serverPath)
        {
            try
            {
                // Appends the fixed handler path to whatever base is given, so a base of "/app"
                // yields "/app/Upload/UploadHandler.ashx". A trailing slash on the base would give
                // a double slash.
                UploadCore.Server = serverPath + "/Upload/UploadHandler.ashx";
                return "ok";
            }
            catch(Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Returns a new random GUID in the 36-character hyphenated form. It is also callable from
        /// script.
        /// </summary>
        public string GetGuid()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Handles the custom messages that UploadCore posts to Handle. LParam points to an
        /// unmanaged struct, which is copied into a managed one before use. Running here puts the
        /// script calls on the control's UI thread. Any other message goes on to the base handler.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case UploadCore.Custom_UpdateProgress:
                    {
                        UploadCore.UpdateProgressStruct UpdateProgressStructObject = (UploadCore.UpdateProgressStruct)Marshal.PtrToStructure(m.LParam, typeof(UploadCore.UpdateProgressStruct));
                        CallJS(string.Format("ActiveXJS.UploadObject.UpdateItemProgress('{0}','{1}','{2}')", EscapeJS(UpdateProgressStructObject.OperationID), EscapeJS(UpdateProgressStructObject.ItemID), UpdateProgressStructObject.ProgressValue.ToString("0.00")));
                        break;
                    }
                case UploadCore.Custom_UpdateRemainTime:
                    {
                        UploadCore.UpdateRemainTimeStruct UpdateRemainTimeStructObject = (UploadCore.UpdateRemainTimeStruct)Marshal.PtrToStructure(m.LParam, typeof(UploadCore.UpdateRemainTimeStruct));
                        // RemainTime is passed into the quoted argument without EscapeJS.
                        CallJS(string.Format("ActiveXJS.UploadObject.UpdateItemRemainTime('{0}','{1}','{2}')", EscapeJS(UpdateRemainTimeStructObject.OperationID), EscapeJS(UpdateRemainTimeStructObject.ItemID), UpdateRemainTimeStructObject.RemainTime));
                        break;
                    }
                case UploadCore.Custom_UpdateMessage:
                    {
                        UploadCore.UpdateMessageStruct UpdateMessageStructObject = (UploadCore.UpdateMessageStruct)Marshal.PtrToStructure(m.LParam, typeof(UploadCore.UpdateMessageStruct));
                        CallJS(string.Format("ActiveXJS.UploadObject.UpdateItemMessage('{0}','{1}','{2}')", EscapeJS(UpdateMessageStructObject.OperationID), EscapeJS(UpdateMessageStructObject.ItemID), EscapeJS(UpdateMessageStructObject.Message)));
                        break;
                    }
                case UploadCore.Custom_UpdateFinish:
                    {
                        // Finish reuses the message struct layout, but only the two ids are
                        // forwarded to the page.
                        UploadCore.UpdateMessageStruct UpdateMessageStructObject = (UploadCore.UpdateMessageStruct)Marshal.PtrToStructure(m.LParam, typeof(UploadCore.UpdateMessageStruct));
                        CallJS(string.Format("ActiveXJS.UploadObject.UpdateItemFinish('{0}','{1}')", EscapeJS(UpdateMessageStructObject.OperationID), EscapeJS(UpdateMessageStructObject.ItemID)));
                        break;
                    }
                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        /// <summary>
        /// 转义脚本字符串中的特殊字符
        /// </summary>
        private static string EscapeJS(string value)
        {
            // Null becomes an empty string, so the page receives '' rather than the text "null".
            if (value == null) return string.Empty;
            // Backslashes must be doubled first; otherwise the backslashes added for quotes and
            // newlines would be doubled too. For example, It's becomes It\'s and a\b becomes a\\b.
            return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        /// <summary>
        /// On the first call it finds the IOleObject interface by name (case-insensitive), calls
        /// GetClientSite through reflection, and asks that site for its container. All three
        /// results are cached in fields. Every call then treats the container as an MSHTML document
        /// and runs the text with execScript in its window. Only errors thrown by execScript are
        /// caught, and they are shown in a message box.
        /// </summary>
        protected void CallJS(string JscriptContent)
        {
            if (typeIOleObject == null)
            {
                typeIOleObject = this.GetType().GetInterface("IOleObject", true);
                object o = typeIOleObject.InvokeMember("GetClientSite", System.Reflection.BindingFlags.InvokeMethod | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public, null, this, null);
                oleClientSite = o as IOleClientSite;
                oleClientSite.GetContainer(out pObj);
            }

            // This cast lies outside the try, so a container that is not an HTML document throws
            // back to the caller.
            mshtml.IHTMLDocument2 doc2 = (mshtml.IHTMLDocument2)pObj;
            try
            {
                doc2.parentWindow.execScript(JscriptContent, "jscript");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + e.StackTrace);
            }
        }
    }
}
