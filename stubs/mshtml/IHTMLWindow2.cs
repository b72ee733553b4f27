// 替身（stand-in）：代替微软 mshtml 互操作程序集中的 IHTMLWindow2，只保留控件调用的 execScript。
namespace mshtml
{
    /// <summary>
    /// 页面窗口
    /// </summary>
    public interface IHTMLWindow2
    {
        /// <summary>
        /// 在页面中执行脚本
        /// </summary>
        object execScript(string code, string language = "JScript");
    }
}
