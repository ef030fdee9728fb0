using System;
using System.Drawing;
using Tracker;

namespace ROI
{
	/// <summary>
	/// The region-of-interest window. Every move keeps it inside the 320×240 camera preview,
	/// moved back in with its size kept.
	/// </summary>
	public class Window
	{
		//
		// Data Members
		//
		private Rectangle _rectangle;

		//
		// Constructor
		//
		public Window() {}

		public Window(int x, int y, int width, int height)
		{
			_rectangle								= new Rectangle(x, y, width, height);
		}

		//
		// Accessors
		//
		public Rectangle RegionOfInterest
		{
			get { return _rectangle; }
			set { _rectangle = value; }
		}

		public int Left
		{
			get { return _rectangle.Left; }
		}

		public int Top
		{
			get { return _rectangle.Top; }
		}

		public int Width
		{
			get { return _rectangle.Width; }
		}

		public int Height
		{
			get { return _rectangle.Height; }
		}

		//
		// Public Members
		//
		public void MoveCentreTo(int x, int y)
		{
			_rectangle.X							= x - _rectangle.Width/2;
			_rectangle.Y							= y - _rectangle.Height/2;

			KeepInPreview();
		}

		public void MoveCentreBy(int dx, int dy)
		{
			_rectangle.Offset(dx, dy);

			KeepInPreview();
		}

		private void KeepInPreview()
		{
			_rectangle.X							= Math.Max(0, Math.Min(_rectangle.X, Utility.PREVIEW_WINDOW_WIDTH - _rectangle.Width));
			_rectangle.Y							= Math.Max(0, Math.Min(_rectangle.Y, Utility.PREVIEW_WINDOW_HEIGHT - _rectangle.Height));
		}
	}
}
