// 替身（stand-in）：代替微软 mshtml 互操作程序集中的 IHTMLDocument2，只保留控件调用的 parentWindow。
namespace mshtml
{
    /// <summary>
    /// 页面文档
    /// </summary>
    public interface IHTMLDocument2
    {
        /// <summary>
        /// 文档所在的窗口
        /// </summary>
        IHTMLWindow2 parentWindow { get; }
    }
}
