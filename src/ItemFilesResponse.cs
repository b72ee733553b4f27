namespace ActiveXLibrary
{
    /// <summary>
    /// 上传选项文件信息
    /// </summary>
    [System.ComponentModel.Description("上传选项文件信息")]
    public class ItemFilesResponse
    {
        /// <summary>
        /// 选项编号
        /// </summary>
        public string ItemID { get; set; }

        /// <summary>
        /// 存储路径
        /// </summary>
        public string SaveFilePath { get; set; }

        /// <summary>
        /// 存储文件名称
        /// </summary>
        public string SaveFileName { get; set; }

        /// <summary>
        /// 本地文件全称
        /// </summary>
        public string FileFullName { get; set; }
    }
}
