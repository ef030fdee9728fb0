/*
 * Window helpers for a 320 by 240 camera preview. They crop a bitmap to a window and scale a
 * window about its centre. Static routines move, resize or widen a window inside the preview
 * bounds, and two more write text or a model to files under a Model folder. The instance methods
 * share _rectangle: Resize writes it and the scaled Crop reads it back, so an instance holds only
 * the last scaled window.
 */
using System;
using System.Drawing;
using ROI;

namespace Tracker
{
	public partial class Utility
	{
		//
		// Constants
		//
		internal const int	PREVIEW_WINDOW_WIDTH	= 320;
		internal const int	PREVIEW_WINDOW_HEIGHT	= 240;
		private const float	SEARCH_WINDOW_SCALE		= 1.3f;
		
		//
		// Data Members
		//
		private Rectangle _rectangle;
		
		//
		// Constructor
		//
		public Utility() {}
		
		//
		// Crops the bitmap to the roi window
		//
		public Bitmap Crop(Bitmap bmp, Rectangle roiWindow)
		{
			// Any exception in the bounds step or in Clone returns the whole bitmap uncropped, so
			// callers get a frame-sized image rather than an error.
			try
			{		
				//
				// Check the ROI window is within the bounds of the bitmap
				//
				
				ROI.Window window					= new ROI.Window(roiWindow.X, roiWindow.Y, roiWindow.Width, roiWindow.Height);
				
				window.MoveCentreBy(0, 0);
				
				roiWindow							= window.RegionOfInterest;
								
				// Clone copies the region into a new 32-bit ARGB bitmap, so later changes to the
				// crop leave bmp as it was.
				return bmp.Clone(roiWindow, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			}
			catch (Exception)
			{
				return bmp;
			}
		}

		//
		// Crops the bitmap to the roi window scaled by the background window scale.
		//
		public Bitmap Crop(Bitmap bmp, Rectangle roiWindow, float bgWindowScale)
		{
			// Resize leaves _rectangle unchanged when the scale is zero or negative, and the crop
			// then uses whatever window was stored before.
			Resize(roiWindow, bgWindowScale);		

			return Crop(bmp, _rectangle);
		}
		
		//
		// Region of interest
		//
		public Rectangle RegionOfInterest
		{
			get { return _rectangle; }
			set { _rectangle = value; }
		}

		//
		// Scales the window by the scale value specified
		//
		public void Resize(Rectangle roiWindow, float scale)
		{
			if (scale > 0)
			{
				// The centre is read before the size changes so the offset below can restore it.
				// For example, (100,100,40,20) at scale 1.5 has centre (120,110), becomes 60x30
				// with centre (130,115), and moves by (-10,-5) to (90,95,60,30).
				_rectangle				= roiWindow;
				
				int dX					= Centre.X;
				int dY					= Centre.Y;

				_rectangle.Width		= (int) (Width * scale);
				_rectangle.Height		= (int) (Height * scale);
			
				_rectangle.Offset(dX - Centre.X, dY - Centre.Y);
				
				CheckScaledBounds();
			}
		}

		//
		// Clips the scaled window to the camera preview
		//
		private void CheckScaledBounds()
		{
			// Rectangle.Intersect returns Rectangle.Empty when the window lies wholly outside the
			// preview.
			_rectangle				= Rectangle.Intersect(_rectangle, new Rectangle(0, 0, PREVIEW_WINDOW_WIDTH, PREVIEW_WINDOW_HEIGHT));
		}
		
		//
		// Gets the centre of the window
		//
		public Point Centre
		{
			get { return new Point((_rectangle.Left + _rectangle.Right)/2, (_rectangle.Top + _rectangle.Bottom)/2); }
		}
		
		//
		// Window Attributes
		//
		private int Width
		{
			get { return _rectangle.Width; }
		}
		
		private int Height
		{
			get { return _rectangle.Height; }
		}
		
		private int Left
		{
			get { return _rectangle.Left; }
		}
		
		private int Right
		{
			get { return _rectangle.Right; }
		}
		
		private int Top
		{
			get { return _rectangle.Top; }
		}
		
		private int Bottom
		{
			get { return _rectangle.Bottom; }
		}
		
		/// <summary>
		/// The given values act both as the point compared with the window centre and as the size
		/// of the offset: a window centred at (50,25), given (30,40), moves by (-30,40).
		/// </summary>
		internal static Rectangle OffsetWindow(Rectangle window, int centreX, int centreY)
		{
			int roiCentreX						= (window.Left + window.Right)/2;
			int roiCentreY						= (window.Top + window.Bottom)/2;

			if (roiCentreX > centreX)
				centreX							= -centreX;

			if (roiCentreY > centreY)
				centreY							= -centreY;

			window.Offset(centreX, centreY);	
						
			return window;
		}
		
		internal static Rectangle CreateSearchWindow(Rectangle targetWindow)
		{
			// Each edge is scaled from the origin and truncated, and the left and top then have
			// their original values subtracted. For example, (15,25,40,20) gives x 19-15=4, right
			// 71, y 32-25=7 and bottom 58, so (4,7,67,51) before clamping.
			int x								= (int) ( targetWindow.Left * SEARCH_WINDOW_SCALE) - targetWindow.Left;
			int right							=   (int) ( targetWindow.Right * SEARCH_WINDOW_SCALE) ;
			int y								= (int) ( targetWindow.Top * SEARCH_WINDOW_SCALE) - targetWindow.Top;
			int bottom							=  (int)( targetWindow.Bottom * SEARCH_WINDOW_SCALE) ;

			int width							= right - x;
			int height							= bottom - y;
			
			x									= (x < 0) ? 0 : x;
			width								= (width > PREVIEW_WINDOW_WIDTH) ? PREVIEW_WINDOW_WIDTH : width;
			y									= (y < 0) ? 0 : y;
			height								= (height > PREVIEW_WINDOW_HEIGHT) ? PREVIEW_WINDOW_HEIGHT : height;
			
			return new Rectangle(x, y, width, height);
		}

		// move rectangle by a short amount
		// this routine moves the window up/down and left right.
		// it respects the camera preview window boundaries
		internal static Rectangle MoveWindow(Rectangle window, int centreX, int centreY)
		{
			int xCentre							= (window.Left + window.Right)/2;
			int yCentre							= (window.Top + window.Bottom)/2;

			// A zero argument keeps the current centre on that axis, so coordinate 0 itself cannot
			// be requested.
			centreX								= (centreX == 0) ? xCentre : centreX;
			centreY								= (centreY == 0) ? yCentre : centreY;
			
			// Both branches give Left plus the requested shift, which is the left edge that puts
			// the centre at the requested point.
			if (centreX > xCentre)
				centreX							= window.Left + (centreX - xCentre);
			else
				centreX							= window.Left - (xCentre - centreX);
			
			if (centreY > yCentre)
				centreY							= window.Top + (centreY - yCentre);
			else
				centreY							= window.Top - (yCentre - centreY);
			
			centreX								= (centreX < 0) ? 0 : centreX;
			centreY								= (centreY < 0) ? 0 : centreY;

			// A window that touches or crosses the right or bottom edge is pulled back inside:
			// (300,0,40,20), asked to keep its centre of 320, ends at x 280.
			if (centreX + window.Width >= PREVIEW_WINDOW_WIDTH)
				centreX							= PREVIEW_WINDOW_WIDTH - window.Width;
			
			if (centreY + window.Height >= PREVIEW_WINDOW_HEIGHT)
				centreY							= PREVIEW_WINDOW_HEIGHT - window.Height;
				
			return new Rectangle(centreX, centreY, window.Width, window.Height);
		}
		
		internal static Rectangle AdjustWindow(Rectangle window, int width, int height)
		{		
			// A zero width or height returns the window unchanged.
			if (width == 0 || height == 0)
				return window;
			
			int centreX							= (window.Left + window.Right)/2;
			int centreY							= (window.Top + window.Bottom)/2;
			
			// The new size is centred on the old centre: (0,0,40,40) resized to 60x60 gives x and
			// y of -10, which are clamped to 0.
			int x								= centreX - width/2;
			int y								= centreY - height/2;

			x									= (x < 0) ? 0 : x;
			y									= (y < 0) ? 0 : y;

			// Edge clamping uses the new size, as the returned rectangle does.
			if (x + width >= PREVIEW_WINDOW_WIDTH)
				x								= PREVIEW_WINDOW_WIDTH - width;
			
			if (y + height >= PREVIEW_WINDOW_HEIGHT)
				y								= PREVIEW_WINDOW_HEIGHT - height;
			
			return new Rectangle(x, y, width, height);
		}
		
		internal static void PrintWindow(string text)
		{
			if (text != "")
			{
				System.IO.StreamWriter file		= new System.IO.StreamWriter("Model\\window.txt");
									file.WriteLine(text);
									file.Close();
			}
		}
		
		internal static void PrintModel(float[] model, string name)
		{
			string text							= "";
			
			for (int i = 0; i < model.Length; i++)
			{
				text							= text + "," + model[i];
			}
			
			// Remove drops the leading comma; an empty model leaves the text empty, and Remove
			// then throws ArgumentOutOfRangeException.
			text								= text.Remove(0,1);
		
			System.IO.StreamWriter file			= new System.IO.StreamWriter("Model\\" + name + ".txt");
												file.WriteLine(text);
												file.Close();
		}
	}
}
