using System;
using System.Drawing;

namespace ImageProcessor
{
	/// <summary>
	/// Thresholds a window of a bitmap into a black and white mask.
	/// </summary>
	public class Threshold
	{
		//
		// Constants
		//
		private const int	HUE_RANGE				= 16;

		//
		// Public Members
		//

		//
		// A bitmap of the window's size, white where the pixel's hue (0-255) lies within 16 of
		// the mean hue round the hue circle, black elsewhere
		//
		public static Bitmap ApplyHue(Bitmap bmp, float meanHue, Rectangle window)
		{
			Bitmap mask								= new Bitmap(window.Width, window.Height);

			for (int y = 0; y < window.Height; y++)
			{
				for (int x = 0; x < window.Width; x++)
				{
					float distance					= Math.Abs(Processor.Hue(bmp.GetPixel(window.X + x, window.Y + y)) - meanHue);

					distance						= Math.Min(distance, 256 - distance);

					mask.SetPixel(x, y, (distance <= HUE_RANGE) ? Color.White : Color.Black);
				}
			}

			return mask;
		}
	}
}
