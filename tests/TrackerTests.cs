/*
 * Runs the trackers, Processor, Model, Threshold, Utility.Crop and Drawer over synthetic 320x240
 * frames, so expected centres, bins and sizes follow from the shapes drawn. Frame paints a scene
 * on the background colour, AssertCentre allows two pixels of slack on a window's centre, and
 * Gradient gives every pixel its own colour so that crop positions can be checked by colour.
 */
using System;
using System.Drawing;
using ImageProcessor;
using Tracker;
using UIGraphic;
using Xunit;

namespace Tests
{
	public class TrackerTests
	{
		//
		// Constants
		//
		private static readonly Color	BLOB		= Color.FromArgb(220, 60, 30);
		private static readonly Color	BACKGROUND	= Color.FromArgb(30, 160, 220);

		//
		// A 320x240 frame of the background with what draw adds in the blob's colour
		//
		private static Bitmap Frame(Action<Graphics, Brush> draw)
		{
			Bitmap frame							= new Bitmap(320, 240);

			using (Graphics graphics = Graphics.FromImage(frame))
			using (Brush brush = new SolidBrush(BLOB))
			{
				graphics.Clear(BACKGROUND);
				draw(graphics, brush);
			}

			return frame;
		}

		private static Bitmap Frame(Rectangle blob)
		{
			return Frame((graphics, brush) => graphics.FillRectangle(brush, blob));
		}

		private static void AssertCentre(int x, int y, Rectangle window)
		{
			Assert.InRange((window.Left + window.Right)/2, x - 2, x + 2);
			Assert.InRange((window.Top + window.Bottom)/2, y - 2, y + 2);
		}

		/// <summary>
		/// Pairs every Model.Class with every colour scheme, so each combination runs the theory
		/// once.
		/// </summary>
		public static TheoryData<Model.Class, Processor.ColourScheme> Models()
		{
			TheoryData<Model.Class, Processor.ColourScheme> models = new TheoryData<Model.Class, Processor.ColourScheme>();

			foreach (Model.Class modelClass in Enum.GetValues(typeof(Model.Class)))
				foreach (Processor.ColourScheme scheme in Enum.GetValues(typeof(Processor.ColourScheme)))
					models.Add(modelClass, scheme);

			return models;
		}

		[Theory]
		[MemberData(nameof(Models))]
		public void ModelScoresItsOwnCropOneAndAnotherColourLess(Model.Class modelClass, Processor.ColourScheme scheme)
		{
			Rectangle window						= new Rectangle(140, 100, 40, 40);
			Utility utility							= new Utility();
			Model model								= new Model();

			model.NumberOfBins						= 16;
			model.ColourScheme						= scheme;
			model.ClassType							= modelClass;
			model.RegionOfInterest					= window;
			// The crop is the 40x40 window with the 20x20 blob at its centre, and the same bitmap
			// serves as target and candidate.
			model.Bitmap							= utility.Crop(Frame(new Rectangle(150, 110, 20, 20)), window);
			model.CreateTargetModel();
			model.CreateCandidateModel();

			// A candidate built from the target's own bitmap matches it bin for bin, so the
			// coefficient is 1.
			Assert.Equal(1f, model.BhattacharyyaCoefficient, 3);
			// The weight of the crop's centre pixel, which reads the candidate's own pixel values
			Assert.Equal(1f, model.GetWeight(20 * 40 + 20), 3);

			// A frame of a third colour becomes the candidate while the target model is kept.
			model.Bitmap							= utility.Crop(Frame((graphics, brush) => graphics.Clear(Color.FromArgb(40, 200, 60))), window);
			model.CreateCandidateModel();

			Assert.True(model.BhattacharyyaCoefficient < 0.9f);
			Assert.Equal(0f, model.GetWeight(20 * 40 + 20));
		}

		[Fact]
		public void ProcessorCountsTheCentreMoreByTheKernelAndWeighsDownCommonBorderColours()
		{
			Rectangle window						= new Rectangle(140, 100, 40, 40);
			Processor processor						= new Processor();

			// Hue bins: the blob 0, the green strip 5, the background 8. The border outside the
			// inner 30x30 holds 80 green pixels and 620 of the background.
			processor.NumberOfBins					= 16;
			processor.Bitmap						= new Utility().Crop(Frame((graphics, brush) =>
			{
				graphics.FillRectangle(brush, 150, 110, 20, 20);
				graphics.FillRectangle(Brushes.Green, 140, 100, 40, 2);
			}), window);

			// Without the kernel, the blob's 400 of 1600 pixels give bin 0 a quarter.
			Assert.Equal(400f/1600, processor.CreateHueModel()[0], 3);
			// The kernel counts the central blob near full weight and the outer background less,
			// lifting bin 0 well above 0.25.
			Assert.True(processor.CreateEpanichnekovKernelHueModel()[0] > 0.4f);

			processor.CreateBgWeightedHueModel(window, out float[] model, out float[] background);

			Assert.Equal(620f/700, background[8], 3);
			// Bin 8 is scaled by (80/700) / (620/700) = 80/620 while bins 0 and 5 keep weight 1,
			// and the result is renormalised.
			Assert.Equal(400f/(400 + 80 + 1120 * 80f/620), model[0], 3);
		}

		[Fact]
		public void MeanShiftFollowsABlobThatMovesFurtherThanOneStep()
		{
			MeanShift tracker						= new MeanShift(16, true, Model.Class.NORMAL);

			// The target patch lies inside the blob, so it holds only the blob colour; the blob's
			// centre then moves from (115, 115) to (139, 115) while the search window stays
			// centred on (115, 115).
			tracker.CreateTargetModel(Frame(new Rectangle(100, 100, 30, 30)), new Rectangle(107, 107, 16, 16));
			Rectangle window						= tracker.Track(Frame(new Rectangle(124, 100, 30, 30)), new Rectangle(95, 95, 40, 40));

			AssertCentre(139, 115, window);
			Assert.True(tracker.BackProjectionImage.GetPixel(139, 115).R > 200);
			Assert.True(tracker.BackProjectionImage.GetPixel(window.Left + 1, window.Top + 1).R < 50);
		}

		[Theory]
		[InlineData(30)]
		[InlineData(-30)]
		public void CamShiftTakesTheTiltedBlobsSizeAndRollAndDrawerDrawsItsAxes(int tilt)
		{
			CamShift tracker						= new CamShift(16, true);
			// The blob's centroid lies a hair past pixel (160, 120), where mean shift, which drops
			// the fraction of its step, comes to rest
			Bitmap frame							= Frame((graphics, brush) =>
			{
				graphics.TranslateTransform(160.52f, 120.52f);
				graphics.RotateTransform(-tilt);
				graphics.FillEllipse(brush, -40, -12, 80, 24);
			});

			tracker.CreateTargetModel(frame, new Rectangle(154, 116, 12, 8));
			Rectangle window						= tracker.Track(frame, new Rectangle(110, 80, 100, 80));

			// The bounding box of an ellipse of half axes 40 and 12 turned by 30 degrees
			AssertCentre(160, 120, window);
			// A half width of sqrt(40² cos² 30° + 12² sin² 30°) = 35.2 and a half height of
			// sqrt(40² sin² 30° + 12² cos² 30°) = 22.5 give a box of about 70 by 45.
			Assert.InRange(window.Width, 66, 74);
			Assert.InRange(window.Height, 41, 49);
			Assert.InRange(tracker.Length, 38, 42);
			Assert.InRange(tracker.Width, 10, 14);
			// RotateTransform turns clockwise on screen, where y runs down, so -tilt turns the
			// ellipse counter-clockwise and the roll comes back as tilt.
			Assert.InRange(tracker.ToDegrees(tracker.RollRadians), tilt - 3, tilt + 3);

			Bitmap drawn							= Drawer.DrawMoment(new Bitmap(320, 240), tracker, new Point(160, 120));
			double roll								= tracker.RollRadians;
			// The point 28 pixels along the major axis has its y subtracted because image rows run
			// down; the point 7 pixels along the minor axis lies at right angles to it.
			Color major								= drawn.GetPixel(160 + (int) (28 * Math.Cos(roll)), 120 - (int) (28 * Math.Sin(roll)));
			Color minor								= drawn.GetPixel(160 + (int) (7 * Math.Sin(roll)), 120 + (int) (7 * Math.Cos(roll)));

			Assert.Equal(Color.Red.ToArgb(), major.ToArgb());
			Assert.Equal(Color.Blue.ToArgb(), minor.ToArgb());
		}

		[Fact]
		public void CentroidFollowsABlobFromFrameToFrame()
		{
			Centroid tracker						= new Centroid(16, true);
			Rectangle blob							= new Rectangle(100, 100, 20, 20);
			Rectangle window						= blob;

			tracker.CreateTargetModel(Frame(blob), blob);

			for (int i = 0; i < 5; i++)
			{
				blob.Offset(6, 3);
				// Five steps of (6, 3) carry the blob's centre from (110, 110) to (140, 125), each
				// new blob still overlapping the last window.
				window								= tracker.Track(Frame(blob), window);
			}

			AssertCentre(140, 125, window);
			// A frame without the blob leaves the window where it was
			Assert.Equal(window, tracker.Track(Frame(Rectangle.Empty), window));
		}

		[Fact]
		public void ThresholdMeasuresHueRoundTheCircle()
		{
			Bitmap bmp								= new Bitmap(2, 1);

			bmp.SetPixel(0, 0, Color.FromArgb(255, 0, 10));
			bmp.SetPixel(1, 0, Color.FromArgb(0, 255, 0));

			// (255, 0, 10) has a hue of about 357.6°, mapped to 254; that is 246 from 8, but 10
			// round the circle, so it is white. Pure green maps to 85, 77 away, so it is black.
			Bitmap mask								= Threshold.ApplyHue(bmp, 8f, new Rectangle(0, 0, 2, 1));

			Assert.Equal(Color.White.ToArgb(), mask.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), mask.GetPixel(1, 0).ToArgb());
		}

		[Fact]
		public void CropTakesTheWindowAndMovesItInsideThePreview()
		{
			Bitmap frame							= Gradient();
			Utility utility							= new Utility();

			Bitmap crop								= utility.Crop(frame, new Rectangle(100, 80, 40, 30));

			Assert.Equal(new Size(40, 30), crop.Size);
			Assert.Equal(frame.GetPixel(110, 95), crop.GetPixel(10, 15));

			// A window reaching past 320x240 is moved back to (280, 210) with its size kept.
			crop									= utility.Crop(frame, new Rectangle(300, 220, 40, 30));

			Assert.Equal(new Size(40, 30), crop.Size);
			Assert.Equal(frame.GetPixel(280, 210), crop.GetPixel(0, 0));
		}

		[Fact]
		public void CropWithABackgroundScaleScalesAboutTheCentreAndClipsAtTheEdge()
		{
			Bitmap frame							= Gradient();
			Utility utility							= new Utility();

			Bitmap crop								= utility.Crop(frame, new Rectangle(100, 80, 40, 30), 2f);

			Assert.Equal(new Size(80, 60), crop.Size);
			Assert.Equal(frame.GetPixel(80, 65), crop.GetPixel(0, 0));

			// Doubled about its centre (300, 215), the window spans 260-340 by 185-245, and
			// clipping at 320 by 240 leaves 60 by 55.
			crop									= utility.Crop(frame, new Rectangle(280, 200, 40, 30), 2f);

			Assert.Equal(new Size(60, 55), crop.Size);
			Assert.Equal(frame.GetPixel(260, 185), crop.GetPixel(0, 0));
		}

		//
		// A 320x240 frame whose every pixel has a colour of its own
		//
		private static Bitmap Gradient()
		{
			Bitmap frame							= new Bitmap(320, 240);

			for (int y = 0; y < 240; y++)
				for (int x = 0; x < 320; x++)
					frame.SetPixel(x, y, Color.FromArgb(x % 256, y, x/256 * 128));

			return frame;
		}
	}
}
