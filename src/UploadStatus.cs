/*
 * Upload states, numbered 0 (Upload) to 4 (Finish) in declaration order.
 */
namespace ActiveXLibrary
{
    /// <summary>
    /// 上传状态
    /// </summary>
    public enum UploadStatus
    {
        Upload,
        Suspend,
        Cancel,
        Failed,
        Finish
    }
}
