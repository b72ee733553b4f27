/*
 * Exposes audio recording to a COM or scripting host as a UserControl whose recording methods each
 * return a JSON string with code and msg. Success gives code 100 with an empty or informational
 * msg, and failure gives 600 with the exception message. Each method forwards to one shared
 * RecordCore and checks its RecordStatus first, so pause runs only while recording, resume only
 * while paused and close only when not already closed. SaveRecord writes a .wav under a RecordTmp
 * folder in the user's documents folder and returns its path, and ClearRecord deletes files only
 * inside that folder. The IObjectSafety methods tell the host which interfaces the control marks
 * as safe for scripting and initialization.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;

namespace ActiveXLibrary
{
    /// <summary>
    /// The fixed Guid is the COM class identity hosts use to create the control, so changing it
    /// requires re-registering under the new identity. ToolboxItem(false) keeps it out of the
    /// designer toolbox.
    /// </summary>
    [Guid("C536CC09-EBB6-47CE-94E3-D9C4290120E3"), //Guid是一个类的唯一ID，在VS中运行“工具-创建GUID”可以获得GUID值
        ToolboxItem(false)]
    public class ActiveXRecord : UserControl, IObjectSafety
    {
        #region COM组件的安全策略
        //设置COM组件的安全策略。
        //COM组件可以带有多个的安全策略，每个组件可以拥有不安全、部分安全和完全安全等状态，
        //调用者可以根据COM自身的安全策略来实施不同程度的限制。

        const string _IID_IDispatch = "{00020400-0000-0000-C000-000000000046}";
        const string _IID_IDispatchEx = "{A6EF9860-C720-11D0-9337-00A0C90DCAA9}";
        const string _IID_IPersistStorage = "{0000010A-0000-0000-C000-000000000046}";
        const string _IID_IPersistStream = "{00000109-0000-0000-C000-000000000046}";
        const string _IID_IPersistPropertyBag = "{37D84F60-42CB-11CE-8135-00AA004BB851}";
        /// <summary>
        /// Bit flags: CALLER (1) marks safe for scripting and DATA (2) marks safe for
        /// initialization. Combined with | they give 3.
        /// </summary>
        const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;
        const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        //设置COM组件是否可以执行脚本。 有些基于脚本的环境，
        //如Active Server Pages(ASP)就只允许调用安全的COM组件，不允许调用它的方法和属性
        private bool _fSafeForScripting = true;
        //设置COM组件是否可以进行初始化。
        private bool _fSafeForInitializing = true;

        private const int S_OK = 0;
        /// <summary>
        /// Stays the result of SetInterfaceSafetyOptions when a known interface is asked for
        /// options it does not accept.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        /// <summary>
        /// Answers the host's query for one interface. Both flags are reported as supported (3)
        /// before the switch, even for unknown interfaces, and the enabled flag depends on which
        /// group riid falls into.
        /// </summary>
        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions)
        {
            int Rslt = E_FAIL;

            // Format "B" yields the braced form, for example
            // {00020400-0000-0000-C000-000000000046}, and ToUpperInvariant matches the uppercase
            // constants, so the switch is an exact string comparison.
            string strGUID = riid.ToString("B").ToUpperInvariant();
            pdwSupportedOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER | INTERFACESAFE_FOR_UNTRUSTED_DATA;
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    // Dispatch interfaces get only the caller flag: pdwEnabledOptions is 1 while
                    // _fSafeForScripting is true, otherwise 0.
                    if (_fSafeForScripting == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_CALLER;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    Rslt = S_OK;
                    pdwEnabledOptions = 0;
                    // Persistence interfaces get only the data flag: 2 while _fSafeForInitializing
                    // is true, otherwise 0.
                    if (_fSafeForInitializing == true)
                        pdwEnabledOptions = INTERFACESAFE_FOR_UNTRUSTED_DATA;
                    break;
                default:
                    // Other interfaces leave pdwEnabledOptions untouched.
                    Rslt = E_NOINTERFACE;
                    break;
            }
            return Rslt;
        }

        /// <summary>
        /// Accepts a request only if the masked options equal exactly the one flag of riid's group
        /// and that flag is allowed. For IDispatch, mask 3 with enabled 1 gives 1 and S_OK, while
        /// enabled 3 gives 3 and leaves E_FAIL.
        /// </summary>
        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions)
        {
            int Rslt = E_FAIL;

            string strGUID = riid.ToString("B").ToUpperInvariant();
            switch (strGUID)
            {
                case _IID_IDispatch:
                case _IID_IDispatchEx:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_CALLER) && (_fSafeForScripting == true))
                        Rslt = S_OK;
                    break;
                case _IID_IPersistStorage:
                case _IID_IPersistStream:
                case _IID_IPersistPropertyBag:
                    if (((dwEnabledOptions & dwOptionSetMask) == INTERFACESAFE_FOR_UNTRUSTED_DATA) && (_fSafeForInitializing == true))
                        Rslt = S_OK;
                    break;
                default:
                    Rslt = E_NOINTERFACE;
                    break;
            }
            return Rslt;
        }
        #endregion

        #region 常量属性

        /// <summary>
        /// 录音文件根路径
        /// </summary>
        private static string BasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "RecordTmp\\");

        #endregion


        #region 结果对象

        /// <summary>
        /// The JSON shape each method returns. Newtonsoft keeps the property names, so the keys are
        /// "code" and "msg".
        /// </summary>
        public class RecordInfo
        {
            public int code { get; set; }

            public string msg { get; set; }
        }

        #endregion

        /// <summary>
        /// A single recorder shared by every method. Its RecordStatus is the state the guards below
        /// consult.
        /// </summary>
        private RecordCore recordCore = null;

        public ActiveXRecord()
        {
            recordCore = new RecordCore();
        }

        /// <summary>
        /// Closes any open recording before teardown so the MCI device is released. The JSON result
        /// is discarded.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            CloseRecord();
            base.Dispose(disposing);
        }


        /// <summary>
        /// 开始录音
        /// </summary>
        public string StartRecord()
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };

            try
            {
                // No status guard here. RecordCore closes its existing device alias before opening
                // a new one, so calling this while recording or paused starts a fresh session in
                // place of the current one.
                recordCore.StartRecord();
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }
        /// <summary>
        /// 暂停录音
        /// </summary>
        public string PauseRecord()
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };

            try
            {
                // Pausing when not recording does nothing and still returns code 100.
                if (recordCore.RecordStatus == RecordStatus.Record)
                {
                    recordCore.PauseRecord();
                }
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }

        /// <summary>
        /// 继续录音
        /// </summary>
        public string ResumeRecord()
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };

            try
            {
                // Resuming when not paused does nothing and still returns code 100.
                if (recordCore.RecordStatus == RecordStatus.Pause)
                {
                    recordCore.ResumeRecord();
                }
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }

        /// <summary>
        /// 保存录音
        /// </summary>
        public string SaveRecord()
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };
            try
            {
                // The folder is created on demand, so the first save works on a fresh profile.
                if (!Directory.Exists(BasePath))
                {
                    Directory.CreateDirectory(BasePath);
                }
                // BasePath already ends with a separator from its Combine with "RecordTmp\\", so
                // the generated name is appended directly.
                string pathFile = $"{BasePath}{GetGuid()}.wav";
                // RecordCore pauses, saves and then closes, so afterwards the status is Close and
                // a new StartRecord is needed. With no open recording, the pause step fails and
                // this returns code 600 with the MCI error number as msg.
                recordCore.SaveRecord(pathFile);
                // On success msg carries the saved path, which the caller can later hand to
                // ClearRecord.
                recordInfo.msg = pathFile;
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }

        /// <summary>
        /// 结束录音
        /// </summary>
        public string CloseRecord()
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };
            try
            {
                // Skips the MCI call when already closed, so repeated closes, including the one
                // from Dispose, return 100.
                if (recordCore.RecordStatus != RecordStatus.Close)
                {
                    recordCore.CloseRecord();
                }
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }

        /// <summary>
        /// 获取录音状态
        /// record 录音中 pause已暂停 close已关闭
        /// </summary>
        /// <returns></returns>
        public string GetRecordStatus()
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };
            try
            {
                // Reports the enum member name, such as "Record", "Pause" or "Close".
                recordInfo.msg = recordCore.RecordStatus.ToString();
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }

        /// <summary>
        /// 删除录音文件
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public string ClearRecord(string filePath)
        {
            RecordInfo recordInfo = new RecordInfo() { code = 100, msg = "" };
            try
            {
                // A path that doesn't exist is treated as already removed and returns code 100.
                if (File.Exists(filePath))
                {
                    // A file outside the recording folder throws here, which the catch turns into
                    // code 600 with this message.
                    if (!IsInBasePath(filePath))
                    {
                        throw new UnauthorizedAccessException("只能删除录音目录中的文件");
                    }
                    File.Delete(filePath);
                }
                return JsonConvert.SerializeObject(recordInfo);
            }
            catch (Exception ex)
            {
                recordInfo.code = 600;
                recordInfo.msg = ex.Message;
                return JsonConvert.SerializeObject(recordInfo);
            }
        }

        #region method 私有方法

        /// <summary>
        /// 判断文件是否位于录音文件根路径下
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private static bool IsInBasePath(string filePath)
        {
            // Both paths are normalized with GetFullPath, which resolves segments like "..", so
            // ...\RecordTmp\..\x.wav is compared by its real location outside the folder.
            string baseFull = Path.GetFullPath(BasePath);
            // The trailing separator stops a sibling folder such as ...\RecordTmpOld\a.wav from
            // passing the prefix test.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            string fileFull = Path.GetFullPath(filePath);
            // The prefix match is ordinal and case-insensitive, so a differently cased spelling of
            // the same folder still matches.
            return fileFull.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 获取唯一标识
        /// </summary>
        /// <returns></returns>
        private string GetGuid()
        {
            // Every digit 0-9 is replaced by a letter a-j, leaving only letters and hyphens. For
            // example, "3f2504e0" becomes "dfcfaeea". Uniqueness rests on the GUID's randomness,
            // since the mapping merges digits with existing letters.
            string guid = Guid.NewGuid().ToString().ToLower();
            guid = guid.Replace("0", "a");
            guid = guid.Replace("1", "b");
            guid = guid.Replace("2", "c");
            guid = guid.Replace("3", "d");
            guid = guid.Replace("4", "e");
            guid = guid.Replace("5", "f");
            guid = guid.Replace("6", "g");
            guid = guid.Replace("7", "h");
            guid = guid.Replace("8", "i");
            guid = guid.Replace("9", "j");
            return guid;
        }

        #endregion

    }
}
