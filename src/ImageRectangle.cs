/*
 * Holds the bounds of a screenshot selection together with eight small handle rectangles at its
 * four corners and four edge midpoints, such as a drag-to-resize border would use. The class is
 * plain data with no logic; every member is an auto-property of the value type
 * System.Drawing.Rectangle, so any handle that was never assigned reads as an empty rectangle at
 * the origin.
 */
using System.Drawing;

namespace ActiveXLibrary
{
    /// <summary>
    /// 截图边框信息
    /// </summary>
    [System.ComponentModel.Description("截图边框信息")]
    public class ImageRectangle
    {
        /// <summary>
        /// 截图边框
        /// </summary>
        [System.ComponentModel.Description("截图边框")]
        public Rectangle Rect
        {
            // Rectangle is a struct, so this getter returns a copy: code such as x.Rect.X = 5 does
            // not compile, and a changed value must be assigned back as a whole.
            get;
            set;
        }

        /// <summary>
        /// 截图边框上左点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框上左点")]
        public Rectangle TopLeftRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框上中点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框上中点")]
        public Rectangle TopMiddleRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框上右点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框上右点")]
        public Rectangle TopRightRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框底左点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框底左点")]
        public Rectangle BottomLeftRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框底中点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框底中点")]
        public Rectangle BottomMiddleRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框底右点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框底右点")]
        public Rectangle BottomRightRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框左中点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框左中点")]
        public Rectangle MiddleLeftRect
        {
            get;
            set;
        }

        /// <summary>
        /// 截图边框右中点（当为鼠标拖动时才存在）
        /// </summary>
        [System.ComponentModel.Description("边框右中点")]
        public Rectangle MiddleRightRect
        {
            get;
            set;
        }
    }
}
