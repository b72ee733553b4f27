/*
 * Splits a local file into 512000-byte blocks, divides the block indexes into ranges, uploads each
 * range concurrently through a delegate started with BeginInvoke, and reports progress, remaining
 * time, errors and completion to a window handle through PostMessage. All state lives in the
 * static OperationQueueList (operations, their items, each item's block ranges), which is written
 * encrypted as JSON to History.Active after each change. A later Upload call with the same
 * OperationID and ItemID therefore resumes each range from its saved BurstRead. Server must be set
 * before Upload, since every request and the server date lookup post to it.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Security;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json;
using System.Globalization;
namespace ActiveXLibrary
{
    public class UploadCore
    {
        #region 定义消息类型
        /// <summary>
        /// Custom message numbers passed as Msg to PostMessage; for each one, lParam points to an
        /// unmanaged copy of the matching struct declared below.
        /// </summary>
        public const Int32 Custom_UpdateProgress = 0X0FFFF010;
        public const Int32 Custom_UpdateMessage = 0X0FFFF020;
        public const Int32 Custom_UpdateFinish = 0X0FFFF030;
        public const Int32 Custom_UpdateRemainTime = 0X0FFFF040;
        #endregion
        /// <summary>
        /// Second lock used only by SaveHistoryFile, always taken after the lock on
        /// OperationQueueList.
        /// </summary>
        private static object historyfile_object = new object();
        /// <summary>
        /// 消息发送回调Handle
        /// </summary>
        [DllImport("user32", EntryPoint = "PostMessage", SetLastError = true)]
        internal static extern bool PostMessage(IntPtr hWnd, uint Msg, Int32 wParam, IntPtr lParam);

        /// <summary>
        /// 定义历史文件路径
        /// </summary>
        private static string HistoryFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "History.Active");

        /// <summary>
        /// 定义上传队列信息
        /// </summary>
        public static List<OperationQueue> OperationQueueList = new List<OperationQueue>();

        /// <summary>
        /// 远程服务器
        /// </summary>
        public static string Server = string.Empty;
        /// <summary>
        /// Reloads the static list on every construction, so creating an instance replaces the
        /// queue state seen by all instances.
        /// </summary>
        public UploadCore() 
        {
            LoadHistoryFile();
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        public void Upload(IntPtr Handle, string OperationID, string OperationName, string ItemID, string FileFullName, string SaveFilePath, int ThreadCount)
        {
            // LoadHistoryFile assigns whatever deserialization returns, which can be null (for
            // example the JSON text null), so the list is loaded again before use.
            if (OperationQueueList == null)
            {
                LoadHistoryFile();
            }
            // An existing operation is reused as is; OperationName is only stored when the
            // operation is first created.
            OperationQueue _OperationQueue = OperationQueueList.FirstOrDefault(a => a.OperationID == OperationID);
            if (_OperationQueue == null)
            {
                _OperationQueue = new OperationQueue();
                _OperationQueue.OperationID = OperationID;
                _OperationQueue.OperationName = OperationName;
                // Makes a network request, so the operation date comes from the server clock
                // rather than the local one.
                _OperationQueue.OperationDate = GetServerDateTime();  
                _OperationQueue.ItemQueueList = new List<ItemQueue>();
                // Locking the list itself is the same lock SaveHistoryFile takes, so an add never
                // overlaps serialization.
                lock (OperationQueueList)
                {
                    OperationQueueList.Add(_OperationQueue);
                }
                SaveHistoryFile();
            }
            
            // An existing item is resumed unchanged: the file path, size, MD5, save path and
            // thread count stored on the first call win, and the corresponding arguments are
            // ignored.
            ItemQueue _ItemQueue = _OperationQueue.ItemQueueList.FirstOrDefault(a => a.ItemID == ItemID);
            if (_ItemQueue == null)
            {
                _ItemQueue = new ItemQueue();
                _ItemQueue.OperationID = _OperationQueue.OperationID;
                _ItemQueue.ItemID = ItemID;
                _ItemQueue.LocalFilePath = Path.GetDirectoryName(FileFullName);
                _ItemQueue.LocalFileName = Path.GetFileName(FileFullName);
                _ItemQueue.LocalFileFullName = FileFullName;
                _ItemQueue.LocalFileSize = new FileInfo(FileFullName).Length;
                // Whole-file MD5, computed once here and sent with the Finish request after all
                // blocks are uploaded.
                _ItemQueue.LocalFileDataMD5 = Common.GetMd5HashForFile(FileFullName);
                _ItemQueue.BurstSize = 512000;
                // Ceiling division: a 1,300,000-byte file gives 2 full blocks plus a 276,000-byte
                // remainder, so 3 blocks; an empty file gives 0 blocks.
                _ItemQueue.BurstCount = _ItemQueue.LocalFileSize / _ItemQueue.BurstSize + (_ItemQueue.LocalFileSize % _ItemQueue.BurstSize == 0 ? 0 : 1);
                _ItemQueue.Status = UploadStatus.Upload;
                _ItemQueue.SaveFilePath = SaveFilePath;
                _ItemQueue.ThreadCount = ThreadCount;
                _ItemQueue.BurstThreadList = new List<BurstThread>();
                // Each of ThreadCount ranges gets BurstStep blocks and one extra range takes the
                // remainder. With 10 blocks and 3 threads: step 3, ranges 0-2, 3-5, 6-8, then 9-9.
                // With 2 blocks and 4 threads: step 0, four empty ranges 0 to -1, then the extra
                // range 0-1. A ThreadCount of 0 throws DivideByZeroException here.
                long BurstStep = _ItemQueue.BurstCount / ThreadCount;
                for (int i = 0; i < ThreadCount + (_ItemQueue.BurstCount % ThreadCount == 0 ? 0 : 1); i++)
                {
                    BurstThread _BurstThread = new BurstThread();
                    _BurstThread.BurstStart = i * BurstStep;
                    // -1 marks that no block time has been measured yet; the remaining-time check
                    // below treats it as a first sample.
                    _BurstThread.BurstTime = -1;
                    // Only the extra range, whose index equals ThreadCount, gets the remainder
                    // length instead of BurstStep.
                    if (_ItemQueue.BurstCount % ThreadCount == 0 || i < ThreadCount)
                        _BurstThread.BurstEnd = _BurstThread.BurstStart + BurstStep - 1;
                    else
                        _BurstThread.BurstEnd = _BurstThread.BurstStart + _ItemQueue.BurstCount % ThreadCount - 1;

                    // BurstRead is the next block index to send; a range is complete once
                    // BurstRead is greater than BurstEnd.
                    _BurstThread.BurstRead = _BurstThread.BurstStart;
                    _ItemQueue.BurstThreadList.Add(_BurstThread);
                }
                lock (OperationQueueList)
                {
                    _OperationQueue.ItemQueueList.Add(_ItemQueue);
                }
                // Persisted before any worker starts, so a restart sees the item and its ranges
                // even if no block was sent.
                SaveHistoryFile();
            }
            // Refreshed on every call, including resumes, so messages go to the window of the
            // latest caller.
            _ItemQueue.ActiveXHandle = Handle;
            // Items in these states start no workers; a suspended item only uploads again once
            // something sets its Status back to Upload.
            if (_ItemQueue.Status == UploadStatus.Cancel || _ItemQueue.Status == UploadStatus.Failed || _ItemQueue.Status == UploadStatus.Finish||_ItemQueue.Status==UploadStatus.Suspend)
                return;

            // One worker per range, including ranges already complete: those skip the loop and go
            // straight to the completion check, which lets a resumed item whose blocks are all
            // sent still send Finish.
            for (int _index = 0; _index < _ItemQueue.BurstThreadList.Count; _index++)
            {
                // Runs on a thread-pool thread via BeginInvoke; the item and range index are
                // passed as arguments rather than read from the loop variable.
                Action<ItemQueue, int> _BurstThreadInvoker = new Action<ItemQueue, int>((ItemQueue _paramFileQueue, int _argIndex) =>
                {
                    FileStream _fs = null;
                    try
                    {
                        Stopwatch sw = new Stopwatch();
                        // Each worker opens its own stream, so setting Position in one worker does
                        // not move another's read point.
                        _fs = new FileStream(_paramFileQueue.LocalFileFullName, FileMode.Open, FileAccess.Read);
                        int cutNumber = 0;
                        while (_paramFileQueue.BurstThreadList[_argIndex].BurstRead <= _paramFileQueue.BurstThreadList[_argIndex].BurstEnd)
                        {
                            // Restarted at the top of each block, so ElapsedMilliseconds later
                            // measures one block's read, upload, save and message posting.
                            sw.Restart();
                            // Status is checked before every block; a suspended worker returns
                            // with BurstRead still at the next unsent block, ready to resume.
                            if (_paramFileQueue.Status == UploadStatus.Suspend)
                            {
                                return;
                            }
                            else if (_paramFileQueue.Status == UploadStatus.Cancel)
                            {
                                // Every worker that sees Cancel calls Cancle itself; an exception
                                // from it is caught by the catch below and reported as a message.
                                Cancle(_paramFileQueue);
                                return;
                            }
                            // Block index times block size: block 2 gives offset 1,024,000.
                            long SeekPosition = _paramFileQueue.BurstThreadList[_argIndex].BurstRead * _paramFileQueue.BurstSize;
                            long ReadBytes = _paramFileQueue.BurstSize;
                            //最后一次读取数据
                            if (_paramFileQueue.BurstThreadList[_argIndex].BurstRead >= _paramFileQueue.BurstCount - 1)
                            {
                                // The last block reads only what is left: for a 1,300,000-byte
                                // file, block 2 reads 1,300,000 - 1,024,000 = 276,000 bytes.
                                ReadBytes = _paramFileQueue.LocalFileSize - SeekPosition;
                            }

                            byte[] _BurstByte = new byte[ReadBytes];
                            _fs.Position = SeekPosition;
                            _fs.Read(_BurstByte, 0, (int)ReadBytes);

                            NameValueCollection _keyvalues = new NameValueCollection();
                            _keyvalues.Add("HandlerType", "Upload");
                            // Server-side name is ItemID_LocalFileName; Finish and Cancle build
                            // the same name so the server addresses the same file.
                            _keyvalues.Add("FileName", string.Format("{0}_{1}", _paramFileQueue.ItemID,_paramFileQueue.LocalFileName));
                            _keyvalues.Add("SaveFilePath", _paramFileQueue.SaveFilePath);
                            _keyvalues.Add("FileSize", _paramFileQueue.LocalFileSize.ToString());
                            // Per-block MD5 plus WriteLocation and WriteLength tell the server
                            // where to place this block in the target file.
                            _keyvalues.Add("FileBurstMD5", Common.GetMd5HashForByte(_BurstByte));
                            _keyvalues.Add("WriteLocation", SeekPosition.ToString());
                            _keyvalues.Add("WriteLength", ReadBytes.ToString());

                            // The reply is decrypted, then parsed; code 100 is the only value this
                            // class treats as success.
                            RequestResponse _result = JsonConvert.DeserializeObject<RequestResponse>(Common.AESDecrypt(Common.HttpUploadBurstFile(Server, _paramFileQueue.LocalFileName, _BurstByte, _keyvalues, Encoding.UTF8)));
                            if (_result.code == 100)
                            {
                                // Progress is advanced and persisted after every successful block,
                                // so a resume repeats at most the block in flight.
                                _paramFileQueue.BurstThreadList[_argIndex].BurstRead = _paramFileQueue.BurstThreadList[_argIndex].BurstRead + 1;
                                SaveHistoryFile();

                                UpdateProgressStruct _UpdateProgressStruct = new UpdateProgressStruct();
                                _UpdateProgressStruct.OperationID = _paramFileQueue.OperationID;
                                _UpdateProgressStruct.ItemID = _paramFileQueue.ItemID;
                                _UpdateProgressStruct.ProgressValue = GetProgressValue(_paramFileQueue);
                                // PostMessage returns before the window handles the message, so
                                // the struct is copied into unmanaged memory that outlives this
                                // call.
                                IntPtr structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UpdateProgressStruct)));
                                Marshal.StructureToPtr(_UpdateProgressStruct, structPtr, true);
                                PostMessage(_paramFileQueue.ActiveXHandle, (uint)Custom_UpdateProgress, 0, structPtr);

                                // Counts successful blocks in this worker run; remaining time is
                                // only recomputed on every fifth one.
                                cutNumber++;
                                if (cutNumber % 5 == 0)
                                {
                                    long nowtime = sw.ElapsedMilliseconds;
                                    long cuttime = Math.Abs(nowtime - _paramFileQueue.BurstThreadList[_argIndex].BurstTime);
                                    // A first sample is always reported; later ones only when this
                                    // block's time differs from the stored time by over 100 ms and
                                    // over a third of it. Stored 600 ms and now 850: difference
                                    // 250 exceeds both 100 and 200, so it is reported; now 700:
                                    // difference 100 is not over 100, so it is skipped.
                                    if (_paramFileQueue.BurstThreadList[_argIndex].BurstTime == -1 || (cuttime > 100 && cuttime > _paramFileQueue.BurstThreadList[_argIndex].BurstTime / 3))
                                    {
                                        if (_paramFileQueue.BurstThreadList[_argIndex].BurstTime == -1)
                                        {
                                            _paramFileQueue.BurstThreadList[_argIndex].BurstTime = sw.ElapsedMilliseconds;
                                        }
                                        UpdateRemainTimeStruct _UpdateRemainTimeStruct = new UpdateRemainTimeStruct();
                                        _UpdateRemainTimeStruct.OperationID = _paramFileQueue.OperationID;
                                        _UpdateRemainTimeStruct.ItemID = _paramFileQueue.ItemID;
                                        _UpdateRemainTimeStruct.RemainTime = GetUpdateRemainTime(_paramFileQueue);
                                        IntPtr structRemainTimePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UpdateRemainTimeStruct)));
                                        Marshal.StructureToPtr(_UpdateRemainTimeStruct, structRemainTimePtr, true);
                                        PostMessage(_paramFileQueue.ActiveXHandle, (uint)Custom_UpdateRemainTime, 0, structRemainTimePtr);
                                        // The latest block time becomes this range's per-block
                                        // estimate used by GetUpdateRemainTime.
                                        _paramFileQueue.BurstThreadList[_argIndex].BurstTime = sw.ElapsedMilliseconds;
                                    }
                                }


                            }
                            else
                            {
                                // A rejected block marks the whole item Failed and persists it, so
                                // a later Upload call returns early for this item.
                                _paramFileQueue.Status = UploadStatus.Failed;
                                _paramFileQueue.Message = _result.msg;
                                SaveHistoryFile();
                                CallMessage(_paramFileQueue, _result.msg);
                                return;
                            }
                        }

                        //同一文件的线程依次检查，只有第一个发送完成请求
                        lock (_paramFileQueue)
                        {
                            // Runs under a lock on the item so workers check one at a time; the
                            // first to see every range complete sends Finish, and on success sets
                            // Finish so later workers skip the request.
                            if (_paramFileQueue.Status != UploadStatus.Finish && _paramFileQueue.BurstThreadList.Count(a => a.BurstRead > a.BurstEnd) == _paramFileQueue.BurstThreadList.Count)
                            {
                                NameValueCollection _keyvalues = new NameValueCollection();
                                _keyvalues.Add("HandlerType", "Finish");
                                _keyvalues.Add("ItemID", _paramFileQueue.ItemID);
                                _keyvalues.Add("FileMD5", _paramFileQueue.LocalFileDataMD5);
                                _keyvalues.Add("FileName",string.Format("{0}_{1}", _paramFileQueue.ItemID, _paramFileQueue.LocalFileName));
                                _keyvalues.Add("SaveFilePath", _paramFileQueue.SaveFilePath);
                                // Asks the server to complete the file, sending the whole-file MD5
                                // computed when the item was queued.
                                RequestResponse _result = JsonConvert.DeserializeObject<RequestResponse>(Common.AESDecrypt(Common.HttpPostData(Server, _keyvalues, Encoding.UTF8)));
                                if (_result.code == 100)
                                {
                                    _paramFileQueue.Status = UploadStatus.Finish;
                                    SaveHistoryFile();
                                    UpdateMessageStruct _UpdateMessageStruct = new UpdateMessageStruct();
                                    _UpdateMessageStruct.OperationID = _paramFileQueue.OperationID;
                                    _UpdateMessageStruct.ItemID = _paramFileQueue.ItemID;
                                    _UpdateMessageStruct.Message = _result.msg;
                                    IntPtr FinishStructPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UpdateMessageStruct)));
                                    Marshal.StructureToPtr(_UpdateMessageStruct, FinishStructPtr, true);
                                    PostMessage(_paramFileQueue.ActiveXHandle, (uint)Custom_UpdateFinish, 0, FinishStructPtr);
                                }
                                else
                                {
                                    // Status is left as it was, so another worker reaching the
                                    // lock, or a later Upload call, sends Finish again.
                                    _paramFileQueue.Message = _result.code + " " + _result.msg;
                                    SaveHistoryFile();
                                    CallMessage(_paramFileQueue, _result.code + " " + _result.msg);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any exception (file access, network, decryption, Cancle) is recorded and
                        // reported but leaves Status unchanged, so a later Upload call resumes
                        // from the saved BurstRead values.
                        _paramFileQueue.Message = ex.Message;
                        SaveHistoryFile();
                        CallMessage(_paramFileQueue, ex.Message);
                    }
                    finally
                    {
                        // Runs on every exit path, including the early returns for Suspend, Cancel
                        // and a rejected block.
                        if (_fs != null)
                            _fs.Close();
                    }
                });
                // Pairs each BeginInvoke with EndInvoke; the delegate is passed as AsyncState so
                // the callback can reach it.
                AsyncCallback Cb = new AsyncCallback((result) =>
                    {
                        ((Action<ItemQueue, int>)result.AsyncState).EndInvoke(result);
                    });
                // Upload returns as soon as all workers are queued; results arrive only through
                // the posted messages.
                _BurstThreadInvoker.BeginInvoke(_ItemQueue, _index, Cb, _BurstThreadInvoker);
            }
        }
        /// <summary>
        /// Removes the item from its operation and persists the queue before telling the server, so
        /// the local queue drops the item even when the server request fails; a reply other than
        /// 100 becomes an exception carrying its code and message.
        /// </summary>
        public void Cancle(ItemQueue fileQueue)
        {
            try
            {
                NameValueCollection _keyvalues = new NameValueCollection();
                _keyvalues.Add("HandlerType", "Cancle");
                _keyvalues.Add("ItemID", fileQueue.ItemID);
                _keyvalues.Add("FileName", string.Format("{0}_{1}", fileQueue.ItemID, fileQueue.LocalFileName));
                _keyvalues.Add("SaveFilePath", fileQueue.SaveFilePath);

                lock (OperationQueueList)
                {
                    OperationQueue _OperationQueue = OperationQueueList.FirstOrDefault(a => a.OperationID == fileQueue.OperationID);
                    _OperationQueue.ItemQueueList.Remove(fileQueue);
                    SaveHistoryFile();
                }

                RequestResponse _result = JsonConvert.DeserializeObject<RequestResponse>(Common.AESDecrypt(Common.HttpPostData(Server, _keyvalues, Encoding.UTF8)));
                if (_result.code != 100)
                {
                    throw new Exception(_result.code + " " + _result.msg);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Posts an error or status text for one item as Custom_UpdateMessage, with the same
        /// unmanaged copying as the progress message.
        /// </summary>
        public void CallMessage(ItemQueue fileQueue, string message)
        {
            UpdateMessageStruct _UpdateMessageStruct = new UpdateMessageStruct();
            _UpdateMessageStruct.OperationID = fileQueue.OperationID;
            _UpdateMessageStruct.ItemID = fileQueue.ItemID;
            _UpdateMessageStruct.Message = message;
            IntPtr structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UpdateMessageStruct)));
            Marshal.StructureToPtr(_UpdateMessageStruct, structPtr, true);
            PostMessage(fileQueue.ActiveXHandle, (uint)Custom_UpdateMessage, 0, structPtr);
        }

        /// <summary>
        /// With ByValTStr each string is stored inline in a fixed 256-character buffer and longer
        /// text is truncated; the receiving side must read the same sequential layout.
        /// </summary>
        public struct UpdateProgressStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string OperationID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ItemID;
            public float ProgressValue;
        }

        public struct UpdateMessageStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string OperationID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ItemID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Message;
        }
        public struct UpdateRemainTimeStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string OperationID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ItemID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string RemainTime;
        }
        /// <summary>
        /// Sums blocks done in every range (BurstRead minus BurstStart) over the total block count.
        /// With 10 blocks and 4 done, 4 / 10 * 100 = 40; the result is capped at 100 and rounded to
        /// two decimals.
        /// </summary>
        public static float GetProgressValue(ItemQueue itemQueue)
        {
            if (itemQueue.Status == UploadStatus.Finish)
                return 100;
            float ProgressValue = 0;
            foreach (BurstThread _BurstThread in itemQueue.BurstThreadList)
            {
                ProgressValue += Math.Abs(_BurstThread.BurstRead - _BurstThread.BurstStart);
            }
            ProgressValue = ProgressValue / itemQueue.BurstCount * 100;
            if (ProgressValue >= 100)
                ProgressValue = 100;
            ProgressValue = (float)Math.Round((decimal)ProgressValue, 2);
            return ProgressValue;
        }

        /// <summary>
        /// Each range's estimate is BurstEnd minus BurstRead blocks times its latest block time,
        /// and the largest is kept because ranges run in parallel; a range still at -1 gives a
        /// negative product, which the starting zero outweighs. Range end 9, read 5, 800 ms gives
        /// 3,200 ms.
        /// </summary>
        private static string GetUpdateRemainTime(ItemQueue itemQueue)
        {
            TimeSpan _RemainTime = new TimeSpan();
            foreach (BurstThread _BurstThread in itemQueue.BurstThreadList)
            {
                _RemainTime = TimeSpan.FromMilliseconds(Math.Max(_RemainTime.TotalMilliseconds, Math.Abs(_BurstThread.BurstEnd - _BurstThread.BurstRead) * _BurstThread.BurstTime));
            }
            // Output is days+1 (11 once days reach 10), hours, minutes, seconds joined by
            // underscores: 3,200 ms becomes 1_0_0_3.
            return string.Format("{0}_{1}_{2}_{3}", _RemainTime.Days >= 10 ? 11 : _RemainTime.Days + 1, _RemainTime.Hours, _RemainTime.Minutes, _RemainTime.Seconds);
        }

        /// <summary>
        /// Post获取服务器时间
        /// </summary>
        public static DateTime GetServerDateTime()
        {
            // The server returns the date text together with its format string and culture name,
            // and ParseExact uses exactly those, so the local culture does not affect parsing.
            NameValueCollection _keyvalues = new NameValueCollection();
            _keyvalues.Add("HandlerType", "DateTime");
            ResponseDataTime _ResponseDataTime = JsonConvert.DeserializeObject<ResponseDataTime>(Common.AESDecrypt(Common.HttpPostData(Server, _keyvalues, Encoding.UTF8)));
            return DateTime.ParseExact(_ResponseDataTime.Data, _ResponseDataTime.Format, new CultureInfo(_ResponseDataTime.Culture, true));
        }

        /// <summary>
        /// 保存上传队列信息
        /// </summary>
        public static void SaveHistoryFile()
        {
            // Serializes, encrypts and overwrites the whole queue; workers call this after every
            // block, so each block costs one full write of the history file.
            lock (OperationQueueList)
            lock (historyfile_object)
            {
                File.WriteAllText(HistoryFilePath, Common.AESEncrypt(JsonConvert.SerializeObject(OperationQueueList)), Encoding.UTF8);
            }
        }

        /// <summary>
        /// 加载上传队列信息
        /// </summary>
        private static void LoadHistoryFile()
        {
            // Creates an empty history file when none exists; if reading, decryption or parsing
            // fails, the file is overwritten with empty text and OperationQueueList keeps its
            // previous value.
            try
            {
                if (!File.Exists(HistoryFilePath))
                {
                    File.WriteAllText(HistoryFilePath, "", Encoding.UTF8);
                }
                OperationQueueList = JsonConvert.DeserializeObject<List<OperationQueue>>(Common.AESDecrypt(File.ReadAllText(HistoryFilePath, Encoding.UTF8)));
            }
            catch
            {
                File.WriteAllText(HistoryFilePath, "", Encoding.UTF8);
            }
        }
    }
}
