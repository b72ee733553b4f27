/*
 * Runs a screen-capture session as a small state machine over CaptureStatus: Close, then Open,
 * then Capture. OpenScreen shows the icon form and starts the keyboard hook. Pressing C while Open
 * copies the monitor under screenForm into OriginalScreen, shows a darkened copy (MaskScreen) as
 * screenForm's background, and moves to Capture. CatRect is the selection; InitializeRectangle,
 * ZoonRectangle and InitializeRectangleDot reshape it, and the arrow keys nudge it within the
 * monitor. GetCaptureImage crops OriginalScreen to CatRect, GetCaptureImageBase64String turns a
 * bitmap into a JPEG data URL, and CloseScreen frees the bitmaps and the hook and returns to
 * Close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Drawing.Imaging;

namespace ActiveXLibrary
{
    [Description("截图核心")]
    #region 截图核心类
    public class ScreenCore
    {
        public ActiveXScreen activeXScreen = null;

        /// <summary>
        /// 顶端ICO窗体
        /// </summary>
        internal IcoForm icoForm = null;
        /// <summary>
        /// 截图框
        /// </summary>
        internal ScreenForm screenForm = null;
        /// <summary>
        /// 截图状态
        /// </summary>
        public CaptureStatus captureStatus = CaptureStatus.Close;

        public Point MoveDownPoint;
        public Point MoveStartPoint;

        /// <summary>
        /// Hook鼠标键盘操作对象
        /// </summary>
        public HookUtil HookObject = null;

        /// <summary>
        /// 截图所在屏幕
        /// </summary>
        public Screen screen = null;

        /// <summary>
        /// 原始屏幕
        /// </summary>
        public Bitmap OriginalScreen = null;
        /// <summary>
        /// 遮罩屏幕
        /// </summary>
        public Bitmap MaskScreen = null;

        /// <summary>
        /// 边框
        /// </summary>
        public int CatBorder = 1;
        /// <summary>
        /// 边框颜色
        /// </summary>
        public Color CatBorderColor = Color.YellowGreen;
        /// <summary>
        /// 边框四角小方块的直径
        /// </summary>
        public int CatBorderDotMargin = 3;
        /// <summary>
        /// 图像矩形
        /// </summary>
        public ImageRectangle CatRect = null;
        /// <summary>
        /// 屏幕移动类型
        /// </summary>
        public ScreenMoveTypes ScreenMoveType = ScreenMoveTypes.Normal;

        /// <summary>
        /// Both forms and the hook are created once per ScreenCore, and the forms receive this
        /// instance. Hook key-downs go to Screen_KeyDown, but the hook is only started later, by
        /// OpenScreen.
        /// </summary>
        public ScreenCore(ActiveXScreen _activeXScreen)
        {
            this.activeXScreen = _activeXScreen;

            icoForm = new IcoForm(this);
            screenForm = new ScreenForm(this);
            HookObject = new HookUtil();
            HookObject.KeyDownHandler += new KeyEventHandler(Screen_KeyDown);
        }

        /// <summary>
        /// 键盘按下：C键截图，方向键移动截图区域
        /// </summary>
        private void Screen_KeyDown(object sender, KeyEventArgs e)
        {
            // What a key does depends on captureStatus. C acts only while Open. The arrows act
            // only while Capture and only when IsCapture reports a selection of at least 1×1.
            switch (e.KeyCode)
            {
                case Keys.C:
                    {
                        if (captureStatus == CaptureStatus.Open)
                        {
                            CaptureScreen();
                        }
                        break;
                    }
                case Keys.Up:
                    {
                        // Each press moves the selection by one pixel through the
                        // GetRectanglePoint clamp, then recomputes the handles and repaints. For
                        // example, Up at Y=0 asks for -1 and is clamped back to 0, so the
                        // selection stays put.
                        if (captureStatus == CaptureStatus.Capture && IsCapture())
                        {
                            CatRect.Rect = new Rectangle(GetRectanglePoint(CatRect.Rect.X, CatRect.Rect.Y - 1), CatRect.Rect.Size);
                            InitializeRectangleDot();
                            screenForm.Invalidate();
                        }
                        break;
                    }
                case Keys.Down:
                    {
                        if (captureStatus == CaptureStatus.Capture && IsCapture())
                        {
                            CatRect.Rect = new Rectangle(GetRectanglePoint(CatRect.Rect.X, CatRect.Rect.Y + 1), CatRect.Rect.Size);
                            InitializeRectangleDot();
                            screenForm.Invalidate();
                        }
                        break;
                    }
                case Keys.Left:
                    {
                        if (captureStatus == CaptureStatus.Capture && IsCapture())
                        {
                            CatRect.Rect = new Rectangle(GetRectanglePoint(CatRect.Rect.X - 1, CatRect.Rect.Y), CatRect.Rect.Size);
                            InitializeRectangleDot();
                            screenForm.Invalidate();
                        }
                        break;
                    }
                case Keys.Right:
                    {
                        if (captureStatus == CaptureStatus.Capture && IsCapture())
                        {
                            CatRect.Rect = new Rectangle(GetRectanglePoint(CatRect.Rect.X + 1, CatRect.Rect.Y), CatRect.Rect.Size);
                            InitializeRectangleDot();
                            screenForm.Invalidate();
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// 初始化捕获矩形
        /// </summary>
        public void InitializeRectangle(Point moveStartPoint, Point moveEndPoint)
        {
            // Normalises a drag in any direction into a rectangle with non-negative size. A start
            // of (100,80) and an end of (40,200) give top-left (40,80) and size 60×120. CatRect
            // must already be assigned, since only its Rect is replaced.
            Point LeftTopPoint = new Point(Math.Min(moveStartPoint.X, moveEndPoint.X), Math.Min(moveStartPoint.Y, moveEndPoint.Y));
            Size RectSize = new Size(Math.Abs(moveStartPoint.X - moveEndPoint.X), Math.Abs(moveStartPoint.Y - moveEndPoint.Y));
            this.CatRect.Rect = new Rectangle(LeftTopPoint, RectSize);
        }

        /// <summary>
        /// 初始化截图区域的小方块，一共8个
        /// </summary>
        public void InitializeRectangleDot()
        {
            // Each of the eight handles is a square with side 2×CatBorderDotMargin, centred on a
            // corner or an edge midpoint. With margin 3 and Rect at (50,40), the top-left handle
            // is (47,37,6,6). Midpoints use integer division, so an odd width puts the middle
            // handles half a pixel left.
            int doubleDotMargin = CatBorderDotMargin * 2;

            CatRect.TopLeftRect = new Rectangle(CatRect.Rect.X - CatBorderDotMargin, CatRect.Rect.Y - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.TopMiddleRect = new Rectangle(CatRect.Rect.X + CatRect.Rect.Width / 2 - CatBorderDotMargin, CatRect.Rect.Y - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.TopRightRect = new Rectangle(CatRect.Rect.Right - CatBorderDotMargin, CatRect.Rect.Y - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.BottomLeftRect = new Rectangle(CatRect.Rect.X - CatBorderDotMargin, CatRect.Rect.Bottom - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.BottomMiddleRect = new Rectangle(CatRect.Rect.X + CatRect.Rect.Width / 2 - CatBorderDotMargin, CatRect.Rect.Bottom - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.BottomRightRect = new Rectangle(CatRect.Rect.Right - CatBorderDotMargin, CatRect.Rect.Bottom - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.MiddleLeftRect = new Rectangle(CatRect.Rect.X - CatBorderDotMargin, CatRect.Rect.Y + CatRect.Rect.Height / 2 - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
            CatRect.MiddleRightRect = new Rectangle(CatRect.Rect.Right - CatBorderDotMargin, CatRect.Rect.Y + CatRect.Rect.Height / 2 - CatBorderDotMargin, doubleDotMargin, doubleDotMargin);
        }

        /// <summary>
        /// 缩放矩形
        /// </summary>
        public void ZoonRectangle(Point moveStartPoint, Point moveEndPoint)
        {

            // The delta is added to the current Rect, not to a saved original. Each call must
            // therefore pass the movement since the previous call, or the change compounds.
            int addX = moveEndPoint.X - moveStartPoint.X;
            int addY = moveEndPoint.Y - moveStartPoint.Y;

            // Each handle moves only the edges it owns and keeps the opposite ones fixed.
            // DownZoonTopLeft, for example, shifts X and Y by the delta and shrinks Width and
            // Height by the same amount, so the bottom-right corner stays where it is.
            switch (ScreenMoveType)
            {
                case ScreenMoveTypes.DownZoonTopLeft:
                    {
                        CatRect.Rect = new Rectangle(
                            CatRect.Rect.X + addX,
                            CatRect.Rect.Y + addY,
                            CatRect.Rect.Width - addX,
                            CatRect.Rect.Height - addY
                            );

                        // A negative size means the handle was dragged past the opposite edge, so
                        // the mode switches to the mirrored handle and later moves drive the edge
                        // now under the cursor. For example, width 10 dragged right by 15 gives
                        // width -5, and the mode becomes DownZoonTopRight.
                        if (CatRect.Rect.Width < 0 && CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomRight;
                        }
                        else if (CatRect.Rect.Width < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopRight;
                        }
                        else if (CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomLeft;
                        }
                        break;
                    }
                // Edge-midpoint handles change one dimension only, so only the one sign test is
                // needed.
                case ScreenMoveTypes.DownZoonTopMiddle:
                    {
                        CatRect.Rect = new Rectangle(CatRect.Rect.X, CatRect.Rect.Y + addY, CatRect.Rect.Width, CatRect.Rect.Height - addY);

                        if (CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomMiddle;
                        }
                        break;
                    }
                case ScreenMoveTypes.DownZoonTopRight:
                    {
                        CatRect.Rect = new Rectangle(CatRect.Rect.X, CatRect.Rect.Y + addY, CatRect.Rect.Width + addX, CatRect.Rect.Height - addY);

                        if (CatRect.Rect.Width < 0 && CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomLeft;
                        }
                        else if (CatRect.Rect.Width < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopLeft;
                        }
                        else if (CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomRight;
                        }
                        break;
                    }
                case ScreenMoveTypes.DownZoonBottomLeft:
                    {
                        // Moves the left edge by addX and the bottom edge by addY; the right and
                        // top edges stay fixed.
                        CatRect.Rect = new Rectangle(CatRect.Rect.X + addX, CatRect.Rect.Y, CatRect.Rect.Width - addX, CatRect.Rect.Height + addY);

                        if (CatRect.Rect.Width < 0 && CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopRight;
                        }
                        else if (CatRect.Rect.Width < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomRight;
                        }
                        else if (CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopLeft;
                        }
                        break;
                    }
                case ScreenMoveTypes.DownZoonBottomMiddle:
                    {
                        CatRect.Rect = new Rectangle(CatRect.Rect.X, CatRect.Rect.Y, CatRect.Rect.Width, CatRect.Rect.Height + addY);

                        if (CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopMiddle;
                        }
                        break;
                    }
                case ScreenMoveTypes.DownZoonBottomRight:
                    {
                        // Only Width and Height grow, so X and Y, the top-left corner, stay fixed.
                        CatRect.Rect = new Rectangle(CatRect.Rect.X, CatRect.Rect.Y, CatRect.Rect.Width + addX, CatRect.Rect.Height + addY);

                        if (CatRect.Rect.Width < 0 && CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopLeft;
                        }
                        else if (CatRect.Rect.Width < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonBottomLeft;
                        }
                        else if (CatRect.Rect.Height < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonTopRight;
                        }
                        break;
                    }
                case ScreenMoveTypes.DownZoonMiddleLeft:
                    {
                        // Only the left edge moves, so X and Width change by the same amount in
                        // opposite directions.
                        CatRect.Rect = new Rectangle(CatRect.Rect.X + addX, CatRect.Rect.Y, CatRect.Rect.Width - addX, CatRect.Rect.Height);
                        if (CatRect.Rect.Width < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonMiddleRight;
                        }
                        break;
                    }
                case ScreenMoveTypes.DownZoonMiddleRight:
                    {
                        CatRect.Rect = new Rectangle(CatRect.Rect.X, CatRect.Rect.Y, CatRect.Rect.Width + addX, CatRect.Rect.Height);

                        if (CatRect.Rect.Width < 0)
                        {
                            ScreenMoveType = ScreenMoveTypes.DownZoonMiddleLeft;
                        }
                        break;
                    }
            }

            //宽高为负时翻转矩形
            int rectX = CatRect.Rect.X;
            int rectY = CatRect.Rect.Y;
            int rectWidth = CatRect.Rect.Width;
            int rectHeight = CatRect.Rect.Height;
            // After a crossover the rectangle is rewritten with positive size, anchored on the far
            // edge. X=100 with width -20 becomes X=80 with width 20. Together with the mode switch
            // above, the next delta is applied to the right edge.
            if (CatRect.Rect.Width < 0)
            {
                rectWidth = -1 * CatRect.Rect.Width;
                rectX = CatRect.Rect.X - rectWidth;
            }
            if (CatRect.Rect.Height < 0)
            {
                rectHeight = -1 * CatRect.Rect.Height;
                rectY = CatRect.Rect.Y - rectHeight;
            }
            CatRect.Rect = new Rectangle(rectX, rectY, rectWidth, rectHeight);
        }

        /// <summary>
        /// 获取矩形X及Y的值
        /// </summary>
        public Point GetRectanglePoint(int x, int y)
        {
            // Keeps the selection inside the monitor in bitmap coordinates, starting at (0,0).
            // With a 1920-wide screen and a 300-wide rectangle, x=1700 is clamped to 1620. It
            // needs screen, which CaptureScreen sets.
            if (x < 0) x = 0;
            if (x > screen.Bounds.Width - CatRect.Rect.Width) x = screen.Bounds.Width - CatRect.Rect.Width;
            if (y < 0) y = 0;
            if (y > screen.Bounds.Height - CatRect.Rect.Height) y = screen.Bounds.Height - CatRect.Rect.Height;

            return new Point(x, y);
        }

        /// <summary>
        /// 启动截图
        /// </summary>
        public void OpenScreen()
        {
            // Setting Open before the hook starts means the first C press is already acted on.
            captureStatus = CaptureStatus.Open;

            icoForm.Show();
            screenForm.Hide();

            icoForm.LoadLocation();

            HookObject.Hook_Start();
        }

        /// <summary>
        /// 关闭截图
        /// </summary>
        public void CloseScreen()
        {
            // Clearing CatRect makes IsCapture false, and code that reshapes a selection must
            // assign a new CatRect before its next use.
            this.CatRect = null;

            DisposeImage(true, true);

            HookObject.Hook_Clear();

            icoForm.Hide();
            screenForm.Hide();

            captureStatus = CaptureStatus.Close;
        }

        /// <summary>
        /// 捕获当前屏幕
        /// </summary>
        private void CaptureScreen()
        {
            // Both forms are hidden first so their windows are not part of the pixels copied
            // below.
            icoForm.Hide();
            screenForm.Hide();

            // The monitor holding screenForm decides which screen is captured. Its Bounds later
            // size the overlay and clamp the selection.
            screen = Screen.FromControl(screenForm);
            // Detached before DisposeImage so the form never keeps a reference to a disposed
            // MaskScreen.
            screenForm.BackgroundImage = null;

            DisposeImage(true, true);

            OriginalScreen = new Bitmap(screen.Bounds.Width, screen.Bounds.Height);
            Graphics gScreen = Graphics.FromImage(OriginalScreen);
            // Copies from the monitor's desktop origin to bitmap (0,0), so CatRect coordinates are
            // relative to that monitor, not to the whole desktop.
            gScreen.CopyFromScreen(screen.Bounds.Location, new Point(0, 0), screen.Bounds.Size);

            //创建黑色遮罩
            MaskScreen = (Bitmap)OriginalScreen.Clone();
            gScreen.Dispose();
            gScreen = Graphics.FromImage(MaskScreen);
            // A near-black brush with alpha 150 of 255 (about 59% cover) darkens the copy, while
            // OriginalScreen stays unshaded for cropping.
            SolidBrush bs = new SolidBrush(Color.FromArgb(150, 1, 1, 1));
            gScreen.FillRectangle(bs, new Rectangle(new Point(0, 0), screen.Bounds.Size));

            //释放
            bs.Dispose();
            gScreen.Dispose();

            screenForm.BackgroundImage = this.MaskScreen;
            screenForm.Location = screen.Bounds.Location;
            screenForm.Size = screen.Bounds.Size;

            // The overlay is shown before the status changes to Capture, which is what enables the
            // arrow keys.
            screenForm.Show();

            captureStatus = CaptureStatus.Capture;

        }

        /// <summary>
        /// 释放原始屏幕和遮盖屏幕的图片
        /// </summary>
        public void DisposeImage(bool Original, bool Mask)
        {
            // Each bitmap is freed only when its flag is set, and set to null so a second call
            // does nothing.
            if (Original && this.OriginalScreen != null)
            {
                this.OriginalScreen.Dispose();
                this.OriginalScreen = null;

            }

            if (Mask && this.MaskScreen != null)
            {
                this.MaskScreen.Dispose();
                this.MaskScreen = null;
            }
        }

        /// <summary>
        /// 获取截图对象
        /// </summary>
        public Bitmap GetCaptureImage()
        {
            // Needs a non-null CatRect with positive size; a zero width or height makes the Bitmap
            // constructor throw ArgumentException. The source area CatRect.Rect is copied 1:1 to
            // (0,0), and the caller owns the returned bitmap.
            Bitmap CaptureImage = new Bitmap(CatRect.Rect.Width, CatRect.Rect.Height);
            Graphics gImage = Graphics.FromImage(CaptureImage);
            try
            {
                gImage.DrawImage(OriginalScreen, 0, 0, CatRect.Rect, GraphicsUnit.Pixel);
                return CaptureImage;
            }
            finally
            {
                if (gImage != null) gImage.Dispose();
            }
        }

        /// <summary>
        /// 获取截图对象的base64
        /// </summary>
        public string GetCaptureImageBase64String(Bitmap bmp)
        {
            // The prefix makes the result usable as a data URL. The bitmap is always encoded as
            // JPEG and is not disposed here.
            string UrlString = "data:image/jpeg;base64,";

            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Jpeg);
                UrlString += Convert.ToBase64String(ms.ToArray());
            }

            return UrlString;
        }

        /// <summary>
        /// 是否捕获了屏幕
        /// </summary>
        public bool IsCapture()
        {
            // A selection counts only if it exists and is at least one pixel in each direction.
            if (CatRect == null || CatRect.Rect.Width < 1 || CatRect.Rect.Height < 1)
            {
                return false;
            }

            return true;
        }
    }


    #endregion
}
