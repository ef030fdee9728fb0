/*
 * Base for the mean-shift trackers. It crops the current frame to the region of interest, has
 * Model build a candidate histogram for it, and sums weighted image moments over the crop.
 * CreateCandidateModel must run before Calculate, because Calculate walks the crop it stores and
 * asks Model for weights in the same scanline order. Moment sums, axis sizes and roll stay in
 * protected fields for subclasses to read.
 */
using System;
using System.Drawing;
using ImageProcessor;
using ROI;

namespace Tracker
{
	public class Moment
	{
		//
		// Data Members
		//
		protected Rectangle RegionOfInterest;
		
		protected Processor.ColourScheme _colourScheme;
		protected int _numberOfBins					= 0;
		protected int BinRange						= 0;
		protected float ImageScale					= 0f;
		protected bool CreateBackProjectionImage	= false;
		
		/// <summary>
		/// Raw sums from the last Calculate; MeanShift divides the first moments by the zeroth one
		/// in place.
		/// </summary>
		protected float _zerothMoment				= 0f;
		protected float _firstMomentX				= 0f;
		protected float _firstMomentY				= 0f;
		protected float _secondMomentX				= 0f;
		protected float _secondMomentY				= 0f;

		protected float FirstMomentXY			 	= 0f;

		protected int _length						= 0;
		protected int _width						= 0;
		protected float _rollRadians				= 0f;
		
		protected Bitmap backProjImage				= null;
		protected Bitmap FrameImage					= null;
		private	  Bitmap _croppedBmp				= null;		

		protected Utility Utility					= null;
		protected Model Model 						= null;

		//
		// Constructor
		//
		public Moment()
		{
			Utility						= new Utility();
			Model						= new Model();
		}

		//
		// Accessors
		//

		// Half lengths of the major and minor axes
		public int Length
		{
			get { return _length; }
		}

		public int Width
		{
			get { return _width; }
		}

		// Positive where the major axis tilts up to the right, negative where it tilts down
		public float RollRadians
		{
			get { return _rollRadians; }
		}

		//
		// Public Members
		//
		public float ToDegrees(float radians)
		{
			// For example, Math.PI/2 gives 90.
			return (float) (radians * 180/Math.PI);
		}

		public float ToRadians(float degrees)
		{
			return (float) (degrees * Math.PI/180);
		}

		protected void CreateCandidateModel()
		{
			_croppedBmp 					= Utility.Crop(FrameImage, RegionOfInterest);
							
			Model.Bitmap					= _croppedBmp;
			Model.RegionOfInterest			= RegionOfInterest;
			// Frame width over crop width; it is 1 when Crop falls back to the whole frame.
			ImageScale 						= (float) FrameImage.Width/_croppedBmp.Width;
			
			Model.CreateCandidateModel();			
		}

		//
		// Calculate
		// Calculates the First Moment for X and Y directions,
		// and Second Moment for X and Y directions.
		//
		protected void	Calculate()
		{
			// Every sum is reset, so each call reflects only the current crop.
			_firstMomentX 	= 0f;
			_firstMomentY	= 0f;
			_secondMomentX 	= 0f;
			_secondMomentY	= 0f;
			_zerothMoment	= 0f;
			
			FirstMomentXY	= 0f;
			
			float p 		= 0f;
			int xy			= 0;
			
			for (int y = 0; y < _croppedBmp.Height; y++)
			{
				for (int x = 0; x < _croppedBmp.Width; x++)
				{
					// xy counts pixels row by row, matching the per-pixel value arrays Model
					// filled for this crop.
					p = Model.GetWeight(xy++);
					
					_firstMomentX 	+= (x * p);
					_firstMomentY 	+= (y * p);
					_secondMomentX 	+= (x * x * p);
					_secondMomentY	+= (y * y * p);
					
					FirstMomentXY	+= (x * y * p);
					
					_zerothMoment	+= p;
					
					// The weight is scaled to a grey level capped at 255 and truncated by the
					// cast, so 0.5 gives 127.
					p = Math.Min((p * 255), 255);
										
					// Crop coordinates are shifted by the region's corner to paint the frame-sized
					// backProjImage, which must exist whenever the flag is set.
					if (CreateBackProjectionImage)
						backProjImage.SetPixel(RegionOfInterest.X + x, RegionOfInterest.Y + y,
							Color.FromArgb((int) p, (int) p, (int) p));
				}
			}
		}
	}
}
