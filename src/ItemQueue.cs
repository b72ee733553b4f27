using System;
using System.Collections.Generic;

namespace ActiveXLibrary
{
    /// <summary>
    /// 上传选项队列信息
    /// </summary>
    [System.ComponentModel.Description("上传选项队列信息")]
    public class ItemQueue
    {
        /// <summary>
        /// 操作编号
        /// </summary>
        public string OperationID { get; set; }

        /// <summary>
        /// 选项编号
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// 回调Handle
        /// </summary>
        public IntPtr ActiveXHandle { get; set; }

        /// <summary>
        /// 本地文件全称
        /// </summary>
        public string LocalFileFullName { get; set; }

        /// <summary>
        /// 本地文件路径
        /// </summary>
        public string LocalFilePath { get; set; }

        /// <summary>
        /// 本地文件名称
        /// </summary>
        public string LocalFileName { get; set; }

        /// <summary>
        /// 本地文件大小
        /// </summary>
        public long LocalFileSize { get; set; }

        /// <summary>
        /// 本地文件MD5编码
        /// </summary>
        public string LocalFileDataMD5 { get; set; }

        /// <summary>
        /// 存储路径
        /// </summary>
        public string SaveFilePath { get; set; }

        /// <summary>
        /// 上传状态
        /// </summary>
        public UploadStatus Status { get; set; }

        /// <summary>
        /// 异常信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 每个上传块大小
        /// </summary>
        public long BurstSize { get; set; }

        /// <summary>
        /// 上传块数量
        /// </summary>
        public long BurstCount { get; set; }

        /// <summary>
        /// 线程数量
        /// </summary>
        public int ThreadCount { get; set; }

        /// <summary>
        /// 线程队列集合
        /// </summary>
        public List<BurstThread> BurstThreadList { get; set; }
    }
}
