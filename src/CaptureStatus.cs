namespace ActiveXLibrary
{
    /// <summary>
    /// 截图状态
    /// </summary>
    public enum CaptureStatus
    {
        Close,
        Open,
        Capture
    }
}
