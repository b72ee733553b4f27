namespace ActiveXLibrary
{
    /// <summary>
    /// 文件的多线程上传信息
    /// </summary>
    [System.ComponentModel.Description("文件的多线程上传信息")]
    public class BurstThread
    {
        /// <summary>
        /// 线程起点
        /// </summary>
        public long BurstStart { get; set; }

        /// <summary>
        /// 线程终点
        /// </summary>
        public long BurstEnd { get; set; }

        /// <summary>
        /// 当前读取
        /// </summary>
        public long BurstRead { get; set; }

        /// <summary>
        /// 读取时间
        /// </summary>
        public long BurstTime { get; set; }
    }
}
