using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Tracker;
using UIGraphic;

namespace Example
{
	/// <summary>
	/// Runs a tracker over frames on disk: the target model comes from the first frame and the
	/// window, and the other frames are tracked. It prints each step, saves the last frame and the
	/// back-projection, and shows the last frame with the tracked window.
	/// </summary>
	public static class Program
	{
		//
		// Constants
		//
		private const string	USAGE			= "usage: Example.exe camshift|centroid|NORMAL|BGWEIGHTED|KERNEL|BGWEIGHTEDKERNEL X,Y,WIDTH,HEIGHT FRAME FRAME...";
		private const int		NUMBER_OF_BINS	= 16;

		[STAThread]
		public static int Main(string[] args)
		{
			ITracker tracker					= (args.Length > 0) ? CreateTracker(args[0]) : null;
			string[] values						= (args.Length > 1) ? args[1].Split(',') : new string[0];
			int[] window						= new int[4];
			bool parsed							= (values.Length == 4);

			for (int i = 0; parsed && i < 4; i++)
				parsed							= int.TryParse(values[i], out window[i]);

			if (tracker == null || !parsed || args.Length < 4)
			{
				Console.Error.WriteLine(USAGE);
				return 1;
			}

			Bitmap[] frames						= new Bitmap[args.Length - 2];

			for (int i = 0; i < frames.Length; i++)
			{
				try
				{
					frames[i]					= new Bitmap(args[i + 2]);
				}
				catch (Exception)
				{
					Console.Error.WriteLine("cannot read the frame " + args[i + 2]);
					return 1;
				}
			}

			Rectangle roi						= new Rectangle(window[0], window[1], window[2], window[3]);
			CamShift camShift					= tracker as CamShift;

			tracker.CreateTargetModel(frames[0], roi);

			for (int i = 1; i < frames.Length; i++)
			{
				roi								= tracker.Track(frames[i], roi);

				Console.Write("frame {0}: window {1} iterations {2} coefficient {3:F3}", i + 1, roi, tracker.Iterations, tracker.BhattacharyyaCoefficient);

				if (camShift != null)
					Console.Write(" length {0} width {1} roll {2:F1}", camShift.Length, camShift.Width, camShift.ToDegrees(camShift.RollRadians));

				Console.WriteLine();
			}

			Bitmap last							= frames[frames.Length - 1];

			if (camShift != null)
				Drawer.DrawMoment(last, camShift, new Point((roi.Left + roi.Right)/2, (roi.Top + roi.Bottom)/2));

			last.Save("tracked.png", ImageFormat.Png);
			tracker.BackProjectionImage.Save("backprojection.png", ImageFormat.Png);

			Form form							= new Form();
			PictureBox picBox					= new PictureBox();

			picBox.Image						= last;
			picBox.SizeMode						= PictureBoxSizeMode.AutoSize;
			form.ClientSize						= last.Size;
			form.Text							= args[0];
			form.Controls.Add(picBox);
			form.Shown							+= (sender, e) =>
			{
				// The picture box still paints once after Shown, which would wipe the window
				Application.DoEvents();
				Drawer.DrawWindow(picBox, new ROI.Window(roi.X, roi.Y, roi.Width, roi.Height), Color.Yellow);
			};

			Application.Run(form);
			return 0;
		}

		//
		// camshift, centroid, or a MeanShift of the named Model.Class
		//
		private static ITracker CreateTracker(string name)
		{
			if (name == "camshift")
				return new CamShift(NUMBER_OF_BINS, true);

			if (name == "centroid")
				return new Centroid(NUMBER_OF_BINS, true);

			if (Enum.IsDefined(typeof(Model.Class), name))
				return new MeanShift(NUMBER_OF_BINS, true, (Model.Class) Enum.Parse(typeof(Model.Class), name));

			return null;
		}
	}
}
