using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Web.Configuration;
using System.Web.Security;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace ActiveXLibrary
{
    /// <summary>
    /// 上传操作信息
    /// </summary>
    [System.ComponentModel.Description("上传操作信息")]
    public class OperationFilesResponse : RequestResponse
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
        /// 上传选项列表
        /// </summary>
        public List<ItemFilesResponse> ItemFilesResponseList { get; set; }
    }
}
