/*
 * Shows a borderless 200×200 window, red on the left and blue on the right, and opens the
 * screenshot overlay. It drives the keyboard and mouse with xdotool to select an area, move the
 * selection and resize it, then double-clicks. The JPEG the control passes to the page's callback
 * is decoded and compared with the same area copied straight from the screen. MeanDifference
 * measures how closely they match.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ActiveXHost;
using Xunit;

namespace ActiveXLibrary.Tests
{
    public class ScreenCaptureTests
    {
        /// <summary>
        /// A window with something to capture: red on the left, blue on the right.
        /// </summary>
        private static Form ShowPattern()
        {
            // The form is created and shown on the shared UI thread, so its Paint handler runs in
            // that thread's message loop.
            return Ui.Run(() =>
            {
                Form form = new Form() { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(300, 300), Size = new Size(200, 200), ShowInTaskbar = false };
                form.Paint += (sender, e) =>
                {
                    e.Graphics.FillRectangle(Brushes.Red, 0, 0, 100, 200);
                    e.Graphics.FillRectangle(Brushes.Blue, 100, 0, 100, 200);
                };
                form.Show();
                return form;
            });
        }

        private static Bitmap CopyScreen(Rectangle rect)
        {
            Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(rect.Location, Point.Empty, rect.Size);
            }
            return bitmap;
        }

        private static double MeanDifference(Bitmap a, Bitmap b)
        {
            double sum = 0;
            for (int y = 0; y < a.Height; y += 2)
            {
                for (int x = 0; x < a.Width; x += 2)
                {
                    Color ca = a.GetPixel(x, y), cb = b.GetPixel(x, y);
                    sum += Math.Abs(ca.R - cb.R) + Math.Abs(ca.G - cb.G) + Math.Abs(ca.B - cb.B);
                }
            }
            // Samples every second pixel in each direction and divides by three channels times the
            // number of samples. For 200×140 that is 100×70 = 7000 samples, giving a mean channel
            // difference from 0 to 255. b must be at least as large as a.
            return sum / (3.0 * ((a.Width + 1) / 2) * ((a.Height + 1) / 2));
        }

        [Fact]
        public void CKeySelectionMovedAndResizedThenDoubleClickSendsTheSelectedPart()
        {
            PageForm page = Ui.OpenPage();
            Form pattern = ShowPattern();
            // Gives the pattern time to paint before the overlay captures the screen.
            Thread.Sleep(500);
            Assert.Equal("ok", Ui.Run(() => page.Screen.OpenScreen("callback")));
            // This rectangle is where the input below should leave the selection.
            Bitmap expected = CopyScreen(new Rectangle(255, 261, 200, 140));

            Ui.XDoTool("key c sleep 1");
            // Dragging from (250,260) to (410,380) selects 160×120. Five Right presses and one
            // Down then bring it to (255,261), which the expected rectangle takes as one pixel per
            // key. Dragging the corner by (40,20) then makes it 200×140.
            Ui.XDoTool("mousemove 250 260 mousedown 1 sleep 0.1 mousemove 300 300 sleep 0.1 mousemove 410 380 sleep 0.1 mouseup 1 sleep 0.2");
            Ui.XDoTool("key Right sleep 0.1 key Right sleep 0.1 key Right sleep 0.1 key Right sleep 0.1 key Right sleep 0.1 key Down sleep 0.3");
            // 右下角的小方块在 (415, 381)
            Ui.XDoTool("mousemove 415 381 mousedown 1 sleep 0.1 mousemove 435 391 sleep 0.1 mousemove 455 401 sleep 0.1 mouseup 1 sleep 0.2");
            // (350,330) lies inside the final selection, which spans 255–455 by 261–401.
            Ui.XDoTool("mousemove 350 330 click --repeat 2 --delay 80 1");

            string script = Ui.WaitForScript("callback('data:image/jpeg;base64,");
            // The callback argument is a data URL; everything after "base64," is kept, minus the
            // closing quote and parenthesis.
            string base64 = script.Substring(script.IndexOf("base64,") + 7).TrimEnd(')', '\'');
            using (Bitmap sent = new Bitmap(new MemoryStream(Convert.FromBase64String(base64))))
            {
                Assert.Equal(expected.Size, sent.Size);
                // JPEG的误差约为2；截图框偏移5像素时约为6
                Assert.InRange(MeanDifference(expected, sent), 0, 4);
            }

            Assert.Equal("ok", Ui.Run(() => page.Screen.CloseScreen()));
            Ui.Run(() => { pattern.Dispose(); page.Dispose(); return 0; });
        }
    }
}
