using System;
using System.Collections.Generic;

namespace ActiveXLibrary
{
    /// <summary>
    /// 上传操作队列信息
    /// </summary>
    [System.ComponentModel.Description("上传操作队列信息")]
    public class OperationQueue
    {
        /// <summary>
        /// 操作编号
        /// </summary>
        public string OperationID { get; set; }

        /// <summary>
        /// 操作名称
        /// </summary>
        public string OperationName { get; set; }

        /// <summary>
        /// 操作日期
        /// </summary>
        public DateTime OperationDate { get; set; }

        /// <summary>
        /// 上传选项队列列表
        /// </summary>
        public List<ItemQueue> ItemQueueList { get; set; }
    }
}
