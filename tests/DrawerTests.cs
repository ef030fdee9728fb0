/*
 * Checks that Drawer.DrawWindow outlines a window on a shown picture box, by sampling the box's
 * on-screen pixels.
 */
using System.Drawing;
using System.Windows.Forms;
using UIGraphic;
using Xunit;

namespace Tests
{
	public class DrawerTests
	{
		[Fact]
		public void DrawWindowDrawsTheWindowOnThePictureBox()
		{
			using (Form form = new Form())
			using (Bitmap screen = new Bitmap(320, 240))
			{
				PictureBox picBox					= new PictureBox();

				picBox.Dock							= DockStyle.Fill;
				picBox.BackColor					= Color.White;
				form.ClientSize						= screen.Size;
				form.Controls.Add(picBox);
				// Showing the form and handling its pending paint first keeps that paint from
				// covering the outline.
				form.Show();
				Application.DoEvents();

				Drawer.DrawWindow(picBox, new ROI.Window(100, 80, 60, 40), Color.Red);

				using (Graphics graphics = Graphics.FromImage(screen))
					graphics.CopyFromScreen(picBox.PointToScreen(Point.Empty), Point.Empty, screen.Size);

				// (100, 100) and (130, 80) lie on the window's left and top edges; (130, 100)
				// inside stays white.
				Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(100, 100).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), screen.GetPixel(130, 80).ToArgb());
				Assert.Equal(Color.White.ToArgb(), screen.GetPixel(130, 100).ToArgb());
			}
		}
	}
}
