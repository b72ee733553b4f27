namespace ActiveXLibrary
{
    /// <summary>
    /// 文件选择类型
    /// </summary>
    public enum OpenTypes
    {
        Single,
        Multiple
    }
}
