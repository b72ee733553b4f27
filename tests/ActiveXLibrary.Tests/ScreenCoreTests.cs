/*
 * Exercises ScreenCore's selection geometry without any window. A core with no owner is given the
 * primary screen and a starting rectangle. ZoonRectangle then receives drag offsets for one
 * handle, and GetRectanglePoint receives candidate top-left positions.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class ScreenCoreTests
    {
        private static ScreenCore NewCore(Rectangle rect)
        {
            ScreenCore core = new ScreenCore(null);
            core.screen = Screen.PrimaryScreen;
            core.CatRect = new ImageRectangle() { Rect = rect };
            return core;
        }

        [Theory]
        [InlineData(ScreenMoveTypes.DownZoonBottomRight, -150, 10, ScreenMoveTypes.DownZoonBottomLeft, 50, 100, 50, 60)]
        [InlineData(ScreenMoveTypes.DownZoonBottomRight, -150, -100, ScreenMoveTypes.DownZoonTopLeft, 50, 50, 50, 50)]
        [InlineData(ScreenMoveTypes.DownZoonTopLeft, 20, 80, ScreenMoveTypes.DownZoonBottomLeft, 120, 150, 80, 30)]
        [InlineData(ScreenMoveTypes.DownZoonMiddleLeft, 130, 0, ScreenMoveTypes.DownZoonMiddleRight, 200, 100, 30, 50)]
        [InlineData(ScreenMoveTypes.DownZoonTopMiddle, 0, 20, ScreenMoveTypes.DownZoonTopMiddle, 100, 120, 100, 30)]
        public void ResizeAcrossTheOppositeEdgeFlipsRectangleAndMoveType(ScreenMoveTypes moveType, int addX, int addY, ScreenMoveTypes expectedType, int x, int y, int width, int height)
        {
            ScreenCore core = NewCore(new Rectangle(100, 100, 100, 50));
            core.ScreenMoveType = moveType;

            core.ZoonRectangle(new Point(0, 0), new Point(addX, addY));

            Assert.Equal(expectedType, core.ScreenMoveType);
            Assert.Equal(new Rectangle(x, y, width, height), core.CatRect.Rect);
        }

        [Fact]
        public void MovedSelectionStaysOnTheScreen()
        {
            Rectangle bounds = Screen.PrimaryScreen.Bounds;
            ScreenCore core = NewCore(new Rectangle(10, 10, 100, 50));

            // 截图框的坐标是截图窗体（即屏幕图片）上的坐标
            Assert.Equal(new Point(0, 0), core.GetRectanglePoint(-5, -5));
            // The top-left is clamped so the whole 100×50 rectangle stays inside the screen's
            // width and height.
            Assert.Equal(new Point(bounds.Width - 100, bounds.Height - 50), core.GetRectanglePoint(bounds.Width, bounds.Height));
            Assert.Equal(new Point(20, 30), core.GetRectanglePoint(20, 30));
        }
    }
}
