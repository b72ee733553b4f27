namespace ActiveXLibrary
{
    public class ResponseDataTime:RequestResponse
    {
        /// <summary>
        /// 进入控件的数据
        /// </summary>
        public string Data { get ; set; }

        /// <summary>
        /// 区域信息
        /// </summary>
        public string Culture { get; set; }

        /// <summary>
        /// 格式化
        /// </summary>
        public string Format { get; set; }
    }
}
