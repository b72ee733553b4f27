/*
 * A small borderless topmost form that paints a gradient with a vertical label and, on a left
 * double-click, ends the screenshot session held by its ScreenCore. The user can drag it with the
 * left button: MouseDown stores the negated grab offset, MouseMove repositions the form from the
 * cursor while keeping it inside the screen's working area, and MouseUp ends the drag.
 * LoadLocation places it at the bottom-right corner of the working area. The double-click handler
 * reads screenCore, which only the second constructor sets.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ActiveXLibrary
{
    [System.ComponentModel.Description("关闭图标")]
    public partial class IcoForm : Form
    {

        /// <summary>
        /// 截屏组件
        /// </summary>
        ScreenCore screenCore = null;

        /// <summary>
        /// 获取或设置，窗体移动坐标点
        /// </summary>
        private Point mousePoint;

        /// <summary>
        /// 获取或设置，窗体移动状态
        /// </summary>
        private bool isMove;

        public IcoForm()
        {
            InitializeComponent();
        }

        public IcoForm(ScreenCore _screenCore)
        {
            // The ScreenCore is stored before InitializeComponent wires the mouse handlers that
            // use it.
            this.screenCore = _screenCore;
            InitializeComponent();
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics graphics = e.Graphics;

            // A horizontal gradient along the top edge, from the left to the right of the client
            // area.
            LinearGradientBrush linearGradientBrush = new LinearGradientBrush(this.ClientRectangle.Location, new PointF(this.ClientRectangle.Right,this.ClientRectangle.Location.Y), Color.FromArgb(180, 195, 155), Color.FromArgb(245, 172, 157));
            // 画背景
            graphics.FillRectangle(linearGradientBrush, this.ClientRectangle);
            // 画文字
            Font font = new Font("宋体", 30, FontStyle.Bold);
            var sbrush = new SolidBrush(Color.White);
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Center;
            // DirectionVertical runs the text top to bottom, and Center alignment centers it along
            // that direction.
            stringFormat.FormatFlags = StringFormatFlags.DirectionVertical;
            graphics.DrawString("关闭截图", font, sbrush, this.ClientRectangle, stringFormat);
            // The brushes, font and format are created on every paint, so each one is disposed
            // before returning.
            linearGradientBrush.Dispose();
            font.Dispose();
            sbrush.Dispose();
            stringFormat.Dispose();

        }

        private void IcoForm_MouseDown(object sender, MouseEventArgs e)
        {
            //获取相对于窗体的，按下鼠标的坐标位置，用于窗体跟随，把原点放在图标的左上角，所以传进去的坐标为负数
            if (e.Button == MouseButtons.Left)
            {
                // The grab point is stored negated: a click at (30,10) gives (-30,-10), and adding
                // it to the cursor's screen position later yields the form's top-left corner.
                mousePoint = new Point(-e.X, -e.Y);
                isMove = true;
            }
        }
        private void IcoForm_MouseUp(object sender, MouseEventArgs e)
        {
            //按键抬起是移动状态设置为false
            if (isMove)
            {
                isMove = false;
            }
        }


        private void IcoForm_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMove)
            {
                //获取当前鼠标在屏幕中的位置
                Point _mousePosition = Control.MousePosition;
                //鼠标位置与按下时鼠标，在窗体上的产的坐标位置的偏移量
                _mousePosition.Offset(mousePoint.X, mousePoint.Y);
                //获取当前屏幕大小
                Rectangle screenArea = Screen.FromControl(this).WorkingArea;
                //判断当前窗体的计算出来的位置是否超出了屏幕，如果超出了就设置正好到屏幕边缘的距离
                int _x = _mousePosition.X, _y = _mousePosition.Y;
                //窗体的坐标加上他的大小，等于右边界的位置和地边界的位置
                if (_mousePosition.X < screenArea.X) _x = screenArea.X;
                // Clamps against the working area. With a 200-wide form and a right edge of 1920,
                // X is held at no more than 1720, and the 70-pixel height limits Y the same way.
                if (_mousePosition.X > screenArea.Right - this.Width) _x = screenArea.Right - this.Width;
                if (_mousePosition.Y < screenArea.Y) _y = screenArea.Y;
                if (_mousePosition.Y > screenArea.Bottom - this.Height) _y = screenArea.Bottom - this.Height;
                this.Location = new Point(_x, _y);
            }
        }

        /// <summary>
        /// 鼠标双击关闭图片对象
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IcoForm_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Only a left double-click acts. It clears the capture background, blanks the callback
            // name and then calls CloseScreen.
            if (e.Button == MouseButtons.Left)
            {
                // 清掉截图背景图片
                screenCore.screenForm.BackgroundImage = null;
                
                // 把回调的名称去掉
                screenCore.activeXScreen.CallBackFunctionName = string.Empty;
                // 关闭截图窗体
                screenCore.CloseScreen();
            }
        }

        /// <summary>
        /// 加载位置
        /// </summary>
        public void LoadLocation()
        {
            Rectangle screenArea = Screen.FromControl(this).WorkingArea;
            // 放到工作区右下角
            this.Location = new Point(screenArea.Right - this.Width, screenArea.Bottom - this.Height) ;
        }


    }
}
