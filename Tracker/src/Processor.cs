/*
 * Turns the bitmap set on Bitmap into per-channel colour histograms of NumberOfBins bins, in RGB,
 * in HSV or in hue alone, and finds the centroid of its non-black pixels. Every public Create
 * method forwards to CreateModel with a scheme, a kernel flag, a roi window and optional
 * background models, and discards the outputs it does not return through out _. Bitmap and
 * NumberOfBins are shared state read on each call, so both must be set first. The static Hue
 * conversion is also used by Threshold.
 */
using System;
using System.Drawing;

namespace ImageProcessor
{
	/// <summary>
	/// Builds the colour models of a bitmap: one histogram per channel of NumberOfBins bins, each
	/// normalised to sum 1. Channel values run from 0 to 255, and a value falls in bin
	/// value / (256 / NumberOfBins), as Model reads it.
	/// </summary>
	public class Processor
	{
		//
		// Enums
		//
		public enum ColourScheme
		{
			/// <summary>
			/// HSV and Hue both compute hue, saturation and value on 0-255, but Hue keeps only the
			/// first channel.
			/// </summary>
			HSV,
			RGB,
			Hue,
		}

		//
		// Constants
		//
		private const float	SEARCH_WINDOW_SCALE		= 1.3f;

		//
		// Data Members
		//
		private Bitmap _bitmap						= null;
		/// <summary>
		/// Stays 0 until set, and CreateModel divides 256 by it, so a Create call made before
		/// NumberOfBins is set throws DivideByZeroException.
		/// </summary>
		private int _numberOfBins					= 0;

		//
		// Accessors
		//
		public Bitmap Bitmap
		{
			get { return _bitmap; }
			set { _bitmap = value; }
		}

		public int NumberOfBins
		{
			get { return _numberOfBins; }
			set { _numberOfBins = value; }
		}

		//
		// Public Members
		//
		public void CreateHsvModel(out float[] c1Model, out float[] c2Model, out float[] c3Model)
		{
			CreateHsvModel(out c1Model, out c2Model, out c3Model, out _, out _, out _);
		}

		public void CreateHsvModel(out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			CreateModel(ColourScheme.HSV, false, Rectangle.Empty, null, out c1Model, out c2Model, out c3Model,
				out _, out _, out _, out c1Value, out c2Value, out c3Value);
		}

		public void CreateRgbModel(out float[] c1Model, out float[] c2Model, out float[] c3Model)
		{
			CreateRgbModel(out c1Model, out c2Model, out c3Model, out _, out _, out _);
		}

		public void CreateRgbModel(out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			CreateModel(ColourScheme.RGB, false, Rectangle.Empty, null, out c1Model, out c2Model, out c3Model,
				out _, out _, out _, out c1Value, out c2Value, out c3Value);
		}

		public float[] CreateHueModel()
		{
			CreateHueModel(out float[] model, out _);
			return model;
		}

		public void CreateHueModel(out float[] model, out int[] value)
		{
			CreateModel(ColourScheme.Hue, false, Rectangle.Empty, null, out model, out _, out _,
				out _, out _, out _, out value, out _, out _);
		}

		public void CreateHsvModelWithBgModel(float[] bgC1Model, float[] bgC2Model, float[] bgC3Model,
			out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			// Each handed-in array is indexed over NumberOfBins bins, so it must be at least that
			// long; a bin that is 0 there leaves its colour unweighted.
			CreateModel(ColourScheme.HSV, false, Rectangle.Empty, new[] { bgC1Model, bgC2Model, bgC3Model },
				out c1Model, out c2Model, out c3Model, out _, out _, out _, out c1Value, out c2Value, out c3Value);
		}

		public void CreateRgbModelWithBgModel(float[] bgC1Model, float[] bgC2Model, float[] bgC3Model,
			out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			CreateModel(ColourScheme.RGB, false, Rectangle.Empty, new[] { bgC1Model, bgC2Model, bgC3Model },
				out c1Model, out c2Model, out c3Model, out _, out _, out _, out c1Value, out c2Value, out c3Value);
		}

		/// <summary>
		/// Only the first background array is read, since the Hue scheme has one channel.
		/// </summary>
		public void CreateHueModelWithBgModel(float[] bgModel, out float[] model, out int[] value)
		{
			CreateModel(ColourScheme.Hue, false, Rectangle.Empty, new[] { bgModel }, out model, out _, out _,
				out _, out _, out _, out value, out _, out _);
		}

		public void CreateBgWeightedHsvModel(Rectangle roiWindow, out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out float[] bgC1Model, out float[] bgC2Model, out float[] bgC3Model)
		{
			// Only roiWindow's size is read: the inner window is centred in the bitmap whatever
			// the roi's position, and the background comes from the bitmap's border rather than
			// from the caller.
			CreateModel(ColourScheme.HSV, false, roiWindow, null, out c1Model, out c2Model, out c3Model,
				out bgC1Model, out bgC2Model, out bgC3Model, out _, out _, out _);
		}

		public void CreateBgWeightedRgbModel(Rectangle roiWindow, out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out float[] bgC1Model, out float[] bgC2Model, out float[] bgC3Model)
		{
			CreateModel(ColourScheme.RGB, false, roiWindow, null, out c1Model, out c2Model, out c3Model,
				out bgC1Model, out bgC2Model, out bgC3Model, out _, out _, out _);
		}

		public void CreateBgWeightedHueModel(Rectangle roiWindow, out float[] model, out float[] bgModel)
		{
			CreateModel(ColourScheme.Hue, false, roiWindow, null, out model, out _, out _,
				out bgModel, out _, out _, out _, out _, out _);
		}

		public void CreateEpanichnekovKernelHsvModel(out float[] c1Model, out float[] c2Model, out float[] c3Model)
		{
			CreateEpanichnekovKernelHsvModel(out c1Model, out c2Model, out c3Model, out _, out _, out _);
		}

		public void CreateEpanichnekovKernelHsvModel(out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			CreateModel(ColourScheme.HSV, true, Rectangle.Empty, null, out c1Model, out c2Model, out c3Model,
				out _, out _, out _, out c1Value, out c2Value, out c3Value);
		}

		public void CreateEpanichnekovKernelRgbModel(out float[] c1Model, out float[] c2Model, out float[] c3Model)
		{
			CreateEpanichnekovKernelRgbModel(out c1Model, out c2Model, out c3Model, out _, out _, out _);
		}

		public void CreateEpanichnekovKernelRgbModel(out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			CreateModel(ColourScheme.RGB, true, Rectangle.Empty, null, out c1Model, out c2Model, out c3Model,
				out _, out _, out _, out c1Value, out c2Value, out c3Value);
		}

		public float[] CreateEpanichnekovKernelHueModel()
		{
			CreateEpanichnekovKernelHueModel(out float[] model, out _);
			return model;
		}

		public void CreateEpanichnekovKernelHueModel(out float[] model, out int[] value)
		{
			CreateModel(ColourScheme.Hue, true, Rectangle.Empty, null, out model, out _, out _,
				out _, out _, out _, out value, out _, out _);
		}

		public void CreateEpanichnekovKernelBgWeightedHsvModel(Rectangle roiWindow,
			out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out float[] bgC1Model, out float[] bgC2Model, out float[] bgC3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			// Background bins still count each border pixel once; only the target models take the
			// kernel weights.
			CreateModel(ColourScheme.HSV, true, roiWindow, null, out c1Model, out c2Model, out c3Model,
				out bgC1Model, out bgC2Model, out bgC3Model, out c1Value, out c2Value, out c3Value);
		}

		public void CreateEpanichnekovKernelBgWeightedRgbModel(Rectangle roiWindow,
			out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out float[] bgC1Model, out float[] bgC2Model, out float[] bgC3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			CreateModel(ColourScheme.RGB, true, roiWindow, null, out c1Model, out c2Model, out c3Model,
				out bgC1Model, out bgC2Model, out bgC3Model, out c1Value, out c2Value, out c3Value);
		}

		public void CreateEpanichnekovKernelBgWeightedHueModel(Rectangle roiWindow, out float[] model, out float[] bgModel)
		{
			CreateEpanichnekovKernelBgWeightedHueModel(roiWindow, out model, out bgModel, out _);
		}

		public void CreateEpanichnekovKernelBgWeightedHueModel(Rectangle roiWindow, out float[] model, out float[] bgModel,
			out int[] value)
		{
			CreateModel(ColourScheme.Hue, true, roiWindow, null, out model, out _, out _,
				out bgModel, out _, out _, out value, out _, out _);
		}

		//
		// Finds the centroid of the pixels of the bitmap that are not black, relative to the
		// bitmap, and their count. All three are 0 where there are none.
		//
		public void FindCentroid(out int centroidX, out int centroidY, out int area)
		{
			long sumX								= 0;
			long sumY								= 0;

			area									= 0;

			for (int y = 0; y < _bitmap.Height; y++)
			{
				for (int x = 0; x < _bitmap.Width; x++)
				{
					Color colour					= _bitmap.GetPixel(x, y);

					// Any non-zero colour channel counts, so dark but not black pixels join the
					// area; alpha is not read.
					if (colour.R != 0 || colour.G != 0 || colour.B != 0)
					{
						sumX						+= x;
						sumY						+= y;
						area++;
					}
				}
			}

			// Integer division truncates: non-black pixels only at x 10 and 11 give centroidX 10.
			centroidX								= (area > 0) ? (int) (sumX/area) : 0;
			centroidY								= (area > 0) ? (int) (sumY/area) : 0;
		}

		//
		// The hue from 0-360 degrees scaled to 0-255
		//
		internal static int Hue(Color colour)
		{
			// GetHue gives degrees, so 180 becomes 180 * 256 / 360 = 128 and 359 becomes 255,
			// keeping the result within the 0-255 bins.
			return (int) (colour.GetHue() * 256f/360f);
		}

		//
		// Builds the models of the bitmap and hands out every pixel's channel values, row by row
		// with x running fastest. With the kernel a pixel counts 1 - r*r, r being its distance
		// from the centre in half widths and half heights. With a roi window the border outside
		// the centred inner window of the roi's size over 1.3 makes the background models. The
		// background models, made or handed in, weight each bin u by min(1, b*/b_u), b* being
		// the smallest non-zero background bin. The Hue scheme leaves the second and third
		// channels null.
		//
		private void CreateModel(ColourScheme scheme, bool kernel, Rectangle roiWindow, float[][] bgModel,
			out float[] c1Model, out float[] c2Model, out float[] c3Model,
			out float[] bgC1Model, out float[] bgC2Model, out float[] bgC3Model,
			out int[] c1Value, out int[] c2Value, out int[] c3Value)
		{
			int width								= _bitmap.Width;
			int height								= _bitmap.Height;
			int channels							= (scheme == ColourScheme.Hue) ? 1 : 3;
			// With 16 bins binRange is 16 and value 255 lands in bin 15; the bin count must divide
			// 256, or binRange is too small to keep 255 within the last bin, and more than 256
			// bins make it 0.
			int binRange							= 256/_numberOfBins;
			// Rectangle.IsEmpty holds only when position and size are all zero, so the
			// Rectangle.Empty passed by the plain overloads means no border and no background
			// models.
			bool withBorder							= !roiWindow.IsEmpty;

			// Sized 3 whatever the scheme, so all nine outs can be read from them at the end.
			float[][] model							= new float[3][];
			float[][] background					= new float[3][];
			int[][] value							= new int[3][];

			for (int c = 0; c < channels; c++)
			{
				model[c]							= new float[_numberOfBins];
				background[c]						= withBorder ? new float[_numberOfBins] : null;
				value[c]							= new int[width * height];
			}

			// A 40-wide roi gives 40 / 1.3 = 30.77, truncated to 30; in a 40x40 bitmap the inner
			// window is then (5, 5, 30, 30) and the border holds 1600 - 900 = 700 pixels.
			int innerWidth							= (int) (roiWindow.Width/SEARCH_WINDOW_SCALE);
			int innerHeight							= (int) (roiWindow.Height/SEARCH_WINDOW_SCALE);
			Rectangle inner							= new Rectangle((width - innerWidth)/2, (height - innerHeight)/2, innerWidth, innerHeight);

			int[] pixel								= new int[3];
			int xy									= 0;

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Color colour					= _bitmap.GetPixel(x, y);

					switch (scheme)
					{
						case ColourScheme.RGB:
							pixel[0]				= colour.R;
							pixel[1]				= colour.G;
							pixel[2]				= colour.B;
							break;

						default:
							int max					= Math.Max(colour.R, Math.Max(colour.G, colour.B));
							int min					= Math.Min(colour.R, Math.Min(colour.G, colour.B));

							pixel[0]				= Hue(colour);
							// Saturation scales the spread of the channels to 0-255 and is 0 for
							// black so as not to divide by zero; for (220, 60, 30) it is 190 * 255
							// / 220 = 220 and the value is 220.
							pixel[1]				= (max == 0) ? 0 : (max - min) * 255/max;
							pixel[2]				= max;
							break;
					}

					float count						= 1f;

					if (kernel)
					{
						// In a 40-wide bitmap the centre is 19.5 and the half width 20, so x 0
						// gives dX -0.975 and x 39 gives 0.975.
						float dX					= (x - (width - 1)/2f)/(width/2f);
						float dY					= (y - (height - 1)/2f)/(height/2f);

						// Clamped at 0 because the corners lie outside the unit ellipse: dX and dY
						// near 0.975 give 1 - 1.9, which would otherwise subtract from the bins.
						count						= Math.Max(0f, 1f - (dX * dX + dY * dY));
					}

					for (int c = 0; c < channels; c++)
					{
						value[c][xy]				= pixel[c];
						model[c][pixel[c]/binRange]	+= count;

						// Border pixels add 1 each, never the kernel weight, and pixels inside the
						// inner window are left out of the background.
						if (withBorder && !inner.Contains(x, y))
							background[c][pixel[c]/binRange]++;
					}

					xy++;
				}
			}

			// A border built here takes the place of any handed-in background; no caller in this
			// class passes both.
			if (withBorder)
				bgModel								= background;

			for (int c = 0; c < channels; c++)
			{
				Normalise(model[c]);

				if (withBorder)
					Normalise(background[c]);

				if (bgModel != null)
				{
					// If every background bin is 0, least stays at float.MaxValue, but then every
					// bin takes weight 1 below, so the model is unchanged.
					float least						= float.MaxValue;

					foreach (float bin in bgModel[c])
						least						= (bin > 0 && bin < least) ? bin : least;

					// In the border example, the background holds 620 of 700 pixels in bin 8 and
					// 80 in bin 5. So least is 80/700, bin 8 is scaled by 80/620, bin 5 keeps 1,
					// and bins with no background at all also keep 1.
					for (int u = 0; u < _numberOfBins; u++)
						model[c][u]					*= (bgModel[c][u] > 0) ? Math.Min(1f, least/bgModel[c][u]) : 1f;

					// The weights are at most 1 and shrink the sum, so the model is scaled back to
					// sum 1.
					Normalise(model[c]);
				}
			}

			c1Model									= model[0];
			c2Model									= model[1];
			c3Model									= model[2];
			bgC1Model								= background[0];
			bgC2Model								= background[1];
			bgC3Model								= background[2];
			c1Value									= value[0];
			c2Value									= value[1];
			c3Value									= value[2];
		}

		//
		// Scales the histogram to sum 1, where it holds anything
		//
		private static void Normalise(float[] histogram)
		{
			float sum								= 0f;

			foreach (float bin in histogram)
				sum									+= bin;

			// An all-zero histogram is left as it is, where dividing by a zero sum would fill it
			// with NaN.
			for (int i = 0; (sum > 0) && (i < histogram.Length); i++)
				histogram[i]						/= sum;
		}
	}
}
