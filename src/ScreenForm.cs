/*
 * Borderless topmost overlay on which the user draws, moves and resizes a selection frame for a
 * screenshot. All state lives in the shared ScreenCore: mouse-down picks the operation in
 * ScreenMoveType, mouse-move changes CatRect to match, recomputes its eight handles and
 * invalidates, and OnPaint draws the original screen inside the frame with its border and handles.
 * A right-button release, or a left double-click inside the frame, clears CatRect and calls
 * ScreenCore.OpenScreen again; the double-click first hands the image to the page through
 * ActiveXScreen.CallBackImage.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ActiveXLibrary
{
    [System.ComponentModel.Description("截图窗体")]
    public partial class ScreenForm : Form
    {
        /// <summary>
        /// 截屏组件
        /// </summary>
        ScreenCore screenCore = null;

        /// <summary>
        /// Only the ScreenCore constructor gives a working form: OnPaint and every mouse handler
        /// read screenCore, which this one leaves null.
        /// </summary>
        public ScreenForm()
        {
            InitializeComponent();
        }

        public ScreenForm(ScreenCore _screenCore)
        {
            this.screenCore = _screenCore;
            InitializeComponent();
        }

        /// <summary>
        /// 在遮罩上画出截图区域的原始屏幕、边框和8个小方块
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Nothing beyond the background is drawn unless a capture is under way and the
            // original screen image exists.
            if (!screenCore.IsCapture() || screenCore.OriginalScreen == null)
            {
                return;
            }
            ImageRectangle catRect = screenCore.CatRect;
            Graphics graphics = e.Graphics;
            // Source and destination are the same rectangle, so the original pixels of the region
            // are drawn exactly where they were on screen.
            graphics.DrawImage(screenCore.OriginalScreen, catRect.Rect, catRect.Rect, GraphicsUnit.Pixel);
            using (Pen pen = new Pen(screenCore.CatBorderColor, screenCore.CatBorder))
            {
                graphics.DrawRectangle(pen, catRect.Rect);
            }
            using (SolidBrush brush = new SolidBrush(screenCore.CatBorderColor))
            {
                graphics.FillRectangles(brush, new Rectangle[] { catRect.TopLeftRect, catRect.TopMiddleRect, catRect.TopRightRect, catRect.BottomLeftRect, catRect.BottomMiddleRect, catRect.BottomRightRect, catRect.MiddleLeftRect, catRect.MiddleRightRect });
            }
        }

        /// <summary>
        /// 鼠标按下：在小方块上缩放，在截图框内移动，在框外画新的截图框
        /// </summary>
        private void ScreenForm_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (screenCore.IsCapture())
            {
                // Handles are tested before the frame body, so a press on a handle that overlaps
                // the frame resizes instead of moving.
                screenCore.ScreenMoveType = GetZoonType(e.Location);
                if (screenCore.ScreenMoveType == ScreenMoveTypes.Normal && screenCore.CatRect.Rect.Contains(e.Location))
                {
                    screenCore.ScreenMoveType = ScreenMoveTypes.DownMove;
                }
                if (screenCore.ScreenMoveType != ScreenMoveTypes.Normal)
                {
                    screenCore.MoveStartPoint = e.Location;
                    return;
                }
            }
            // Reached when no capture is under way, or when the press hit neither a handle nor the
            // frame: a new zero-size frame starts at the press point, which MoveDownPoint keeps as
            // the fixed corner.
            screenCore.CatRect = new ImageRectangle();
            screenCore.MoveDownPoint = e.Location;
            screenCore.ScreenMoveType = ScreenMoveTypes.DownNew;
            screenCore.InitializeRectangle(e.Location, e.Location);
            screenCore.InitializeRectangleDot();
        }

        /// <summary>
        /// 鼠标移动：画、移动或缩放截图框
        /// </summary>
        private void ScreenForm_MouseMove(object sender, MouseEventArgs e)
        {
            switch (screenCore.ScreenMoveType)
            {
                case ScreenMoveTypes.Normal:
                    return;
                case ScreenMoveTypes.DownNew:
                    screenCore.InitializeRectangle(screenCore.MoveDownPoint, e.Location);
                    break;
                case ScreenMoveTypes.DownMove:
                    Rectangle rect = screenCore.CatRect.Rect;
                    // Moves by the offset since the last event: a frame at (100,50) with last
                    // point (120,60) and the mouse at (130,65) gives GetRectanglePoint(110,55)
                    // with the size unchanged. MoveStartPoint is then updated so the next offset
                    // starts here.
                    screenCore.CatRect.Rect = new Rectangle(screenCore.GetRectanglePoint(rect.X + e.X - screenCore.MoveStartPoint.X, rect.Y + e.Y - screenCore.MoveStartPoint.Y), rect.Size);
                    screenCore.MoveStartPoint = e.Location;
                    break;
                default:
                    // Every DownZoon value lands here, and ZoonRectangle gets the previous and
                    // current mouse points.
                    screenCore.ZoonRectangle(screenCore.MoveStartPoint, e.Location);
                    screenCore.MoveStartPoint = e.Location;
                    break;
            }
            screenCore.InitializeRectangleDot();
            this.Invalidate();
        }

        /// <summary>
        /// 鼠标抬起：结束操作；右键回到截图启动状态
        /// </summary>
        private void ScreenForm_MouseUp(object sender, MouseEventArgs e)
        {
            // Releasing any button ends the drag; the right button also discards the frame and
            // restarts the capture.
            screenCore.ScreenMoveType = ScreenMoveTypes.Normal;
            if (e.Button == MouseButtons.Right)
            {
                screenCore.CatRect = null;
                screenCore.OpenScreen();
            }
        }

        /// <summary>
        /// 在截图框内双击：把截图交给页面，回到截图启动状态
        /// </summary>
        private void ScreenForm_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && screenCore.IsCapture() && screenCore.CatRect.Rect.Contains(e.Location))
            {
                // The bitmap is disposed once its base64 string has been built and passed on.
                using (Bitmap captureImage = screenCore.GetCaptureImage())
                {
                    screenCore.activeXScreen.CallBackImage(screenCore.GetCaptureImageBase64String(captureImage));
                }
                screenCore.CatRect = null;
                screenCore.OpenScreen();
            }
        }

        /// <summary>
        /// 获取鼠标所在小方块的缩放类型
        /// </summary>
        private ScreenMoveTypes GetZoonType(Point point)
        {
            ImageRectangle catRect = screenCore.CatRect;
            // When handles overlap, as on a very small frame, the earliest test wins, top-left
            // first.
            if (catRect.TopLeftRect.Contains(point)) return ScreenMoveTypes.DownZoonTopLeft;
            if (catRect.TopMiddleRect.Contains(point)) return ScreenMoveTypes.DownZoonTopMiddle;
            if (catRect.TopRightRect.Contains(point)) return ScreenMoveTypes.DownZoonTopRight;
            if (catRect.BottomLeftRect.Contains(point)) return ScreenMoveTypes.DownZoonBottomLeft;
            if (catRect.BottomMiddleRect.Contains(point)) return ScreenMoveTypes.DownZoonBottomMiddle;
            if (catRect.BottomRightRect.Contains(point)) return ScreenMoveTypes.DownZoonBottomRight;
            if (catRect.MiddleLeftRect.Contains(point)) return ScreenMoveTypes.DownZoonMiddleLeft;
            if (catRect.MiddleRightRect.Contains(point)) return ScreenMoveTypes.DownZoonMiddleRight;
            return ScreenMoveTypes.Normal;
        }
    }
}
