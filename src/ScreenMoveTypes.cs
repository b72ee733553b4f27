namespace ActiveXLibrary
{
    /// <summary>
    /// 截图框的鼠标操作类型
    /// </summary>
    public enum ScreenMoveTypes
    {
        /// <summary>
        /// 无操作
        /// </summary>
        Normal,
        /// <summary>
        /// 画新的截图框
        /// </summary>
        DownNew,
        /// <summary>
        /// 移动截图框
        /// </summary>
        DownMove,
        DownZoonTopLeft,
        DownZoonTopMiddle,
        DownZoonTopRight,
        DownZoonBottomLeft,
        DownZoonBottomMiddle,
        DownZoonBottomRight,
        DownZoonMiddleLeft,
        DownZoonMiddleRight
    }
}
