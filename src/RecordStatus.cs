namespace ActiveXLibrary
{
    /// <summary>
    /// 录音状态
    /// </summary>
    public enum RecordStatus
    {
        Record,
        Pause,
        Close
    }
}
