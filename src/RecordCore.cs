/*
 * Drives the Windows MCI recorder through mciSendString, addressing the device only by the alias
 * "myrecord" and mirroring its state in RecordStatus. Each method sends its commands and throws an
 * Exception whose message is the nonzero MCI error code, updating RecordStatus only after every
 * command succeeds. The expected order is StartRecord, optional pause and resume, then SaveRecord
 * or CloseRecord. SaveRecord pauses, saves to the given path and closes, so it ends in Close.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ActiveXLibrary
{
    [Description("录音核心类")]
    public class RecordCore
    {
        /// <summary>
        /// 录音状态
        /// </summary>
        public RecordStatus RecordStatus= RecordStatus.Close;

        /// <summary>
        /// 发送MCI命令
        /// </summary>
        /// <param name="lpstrCommand"></param>
        /// <param name="lpstrReturnString"></param>
        /// <param name="uReturnLength"></param>
        /// <param name="hwndCallback"></param>
        /// <returns></returns>
        [DllImport("winmm.dll", EntryPoint = "mciSendString", CharSet = CharSet.Auto)]
        public static extern int mciSendString(
            string lpstrCommand,
            string lpstrReturnString,
            int uReturnLength,
            int hwndCallback
        );

        /// <summary>
        /// 开始录音
        /// </summary>
        public void StartRecord()
        {
            // This result is ignored: the close releases any alias left open by an earlier
            // session, and its error when none exists doesn't stop the start.
            mciSendString("close myrecord", "", 0, 0);
            // Opens a new waveaudio device under the alias. Later commands reach it only through
            // that alias.
            int error = mciSendString("open new type WAVEAudio alias myrecord", "", 0, 0);
            if (error != 0)
            {
                // The message holds only the decimal MCI error code.
                throw new Exception(error.ToString());
            }
            error = mciSendString("record myrecord", "", 0, 0);
            if (error != 0)
            {
                throw new Exception(error.ToString());
            }
            RecordStatus = RecordStatus.Record;
            
        }

        

        /// <summary>
        /// 暂停录音
        /// </summary>
        public void PauseRecord()
        {
            int error = mciSendString("pause myrecord", "", 0, 0);
            if (error != 0)
            {
                throw new Exception(error.ToString());
            }
            // Status changes only after MCI accepts the command, so a failed pause leaves it as it
            // was.
            RecordStatus = RecordStatus.Pause;
        }

        /// <summary>
        /// 继续录音
        /// </summary>
        public void ResumeRecord()
        {
            int error = mciSendString("resume  myrecord", "", 0, 0);
            if (error != 0)
            {
                throw new Exception(error.ToString());
            }
            RecordStatus = RecordStatus.Record;
        }

        /// <summary>
        /// 保存录音文件
        /// </summary>
        /// <param name="pathFile"></param>
        public void SaveRecord(string pathFile)
        {
            // Pausing first stops capture before the save. If no device is open, the pause throws
            // and the save is never attempted.
            PauseRecord();
            // The quotes around the path let MCI accept file paths that contain spaces.
            int error = mciSendString($"save myrecord \"{pathFile}\" ", "", 0, 0);
            if (error != 0)
            {
                throw new Exception(error.ToString());
            }
            // 关闭录音
            CloseRecord();
        }

        /// <summary>
        /// 关闭录音
        /// </summary>
        public void CloseRecord()
        {
            int error = mciSendString("close myrecord", "", 0, 0);
            if (error != 0)
            {
                throw new Exception(error.ToString());
            }
            // Set only after a successful close, so a failing close leaves the previous status in
            // place.
            RecordStatus = RecordStatus.Close;
        }
    }
}
