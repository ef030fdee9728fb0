/*
 * Tracks a target by hue thresholding rather than by iterative search. CreateTargetModel crops the
 * first window, builds a hue histogram, keeps the mean that Statistics gives for it, and runs one
 * Track to learn how many pixels match. Each later Track call thresholds the frame around that
 * mean inside the window and takes the centroid and pixel count of the result. It then returns a
 * window centred on the centroid and sized from the count. CreateTargetModel must run first,
 * because Track reads the mean and the two size scales that it leaves. Iterations,
 * BhattacharyyaCoefficient and the four axis points return zero values.
 */
using System;
using System.Drawing;
using ImageProcessor;
using Information;
using ROI;

namespace Tracker
{
	public class Centroid : ITracker
	{
		//
		// Constants
		//
		private	const float SEARCH_WINDOW_SCALE	= 1.3f;

		//
		// DataMembers
		//
		private	Rectangle _searchWindow;

		/// <summary>
		/// Pixel count that passed the hue threshold in the last Track call; zero means nothing
		/// matched.
		/// </summary>
		private	int _targetArea;

		private float[]	_targetModel				= null;
		private float[]	_targetSatModel				= null;
		private float[]	_targetValModel				= null;

		private float[]	_candidateModel				= null;
		private float[]	_candidateSatModel			= null;
		private float[]	_candidateValModel			= null;

		private int	_numberOfBins					= 0;
		
		//
		// Constructor
		//
		public Centroid(int numberOfBins, bool createBackProjImage)
		{
			// The field initialisers leave these helpers null, and every method below uses them,
			// so they must be created here.
			Processor						= new ImageProcessor.Processor();
			Stats							= new Information.Statistics();
			Utils							= new Utility();
			
			// The processor's bin count has to be set before any hue model is built.
			Processor.NumberOfBins			= numberOfBins;
			_numberOfBins					= numberOfBins;
			_createBackProjectionImage		= createBackProjImage;
		}

		private Bitmap	_backProjImage			= null;
		/// <summary>
		/// Window side per matched pixel, set by CreateTargetModel; both stay 1 until then.
		/// </summary>
		private float	_windowWidthScale		= 1f;
		private	float	_windowHeightScale		= 1f;
		
		/// <summary>
		/// Threshold centre for every Track call, taken from the target hue model.
		/// </summary>
		private float	_modelMean				= 0f;
		
		private bool	_createBackProjectionImage = false;
		
		private	ImageProcessor.Processor Processor	= null;
		private Information.Statistics Stats	= null;
		private	Utility Utils					= null;

		//
		// Accessors
		//
		public int Iterations
		{
			get { return 0; }
		}
		
		public float[] TargetModel
		{
			get { return _targetModel; }
		}
		public float[] CandidateModel
		{
			get { return _candidateModel; }
		}

		public float BhattacharyyaCoefficient
		{
			get { return 0f; }
		}

		public Bitmap BackProjectionImage
		{
			get { return _backProjImage; }
		}
		
		//
		// Public Members
		//
		public Point Top
		{
			get { return new Point(0, 0); }
		}
		
		public Point Bottom
		{
			get { return new Point(0, 0); }
		}
		
		public Point Left
		{
			get { return new Point(0, 0); }
		}

		public Point Right
		{
			get { return new Point(0, 0); }
		}

		public void CreateTargetModel(Bitmap bmp, Rectangle window)
		{
			Bitmap croppedImage				= Utils.Crop(bmp, window);
			
			Processor.Bitmap				= croppedImage;
			
			_targetModel					= Processor.CreateHueModel();
			
			Stats.Data						= _targetModel;
			
			// Statistics reads the array given just above, so Data must be set before Mean is
			// read.
			_modelMean						= Stats.Mean;
			
			//
			// Track the target so that we have its area
			//
			Track(bmp, window);

			// Track's returned window is discarded here; only _targetArea is kept. The scales are
			// window side over area, so later sizes grow linearly with the count: a 45x60 window
			// with area 200 gives 0.225 and 0.3, and a later area of 400 gives sides of 20+90=110
			// and 20+120=140.
			_windowWidthScale				= (float) window.Width/_targetArea;
			_windowHeightScale				= (float) window.Height/_targetArea;
		}

		public Rectangle Track(Bitmap bmp, Rectangle window)
		{
			int centroidX					= 0;
			int centroidY					= 0;
			_targetArea						= 0;

			Bitmap croppedImage				= Utils.Crop(bmp, window);
			
			Processor.Bitmap				= croppedImage;
			// The candidate hue model of the current window feeds only the CandidateModel
			// accessor; the position comes from the threshold below.
			_candidateModel					= Processor.CreateHueModel();
			
			//
			// Threshold the image against the mean hue of the target model
			//
			Bitmap threshImage				= ImageProcessor.Threshold.ApplyHue(bmp, _modelMean, window);
			// FindCentroid reads the thresholded frame through Processor.Bitmap, which replaces
			// the crop set above.
			Processor.Bitmap				= threshImage;
											
			//
			// Now use a mask for the threshold to determine the centroids
			//
			Processor.FindCentroid(out centroidX, out centroidY, out _targetArea);
			
			// The back-projection image is the threshold image itself, replaced on each call.
			if (_createBackProjectionImage)
				_backProjImage				= threshImage;
			
			// FindCentroid's coordinates are shifted by the window's top-left corner to put the
			// centroid in frame coordinates.
			centroidX						= window.Left + centroidX;
			centroidY						= window.Top + centroidY;
			
			// No pixel within the mean hue counts as no detection, and the input window is
			// returned unchanged.
			if (_targetArea == 0)
				return window;
							
			// Each side is 20 pixels plus scale times area, rounded up by Math.Ceiling. The window
			// starts at the old corner and is then centred on the centroid by MoveCentreTo.
			ROI.Window roiWindow			= new ROI.Window(
												window.X,
												window.Y,
												20 + (int) Math.Ceiling(_windowWidthScale*_targetArea),
												20 + (int) Math.Ceiling(_windowHeightScale*_targetArea));
			roiWindow.MoveCentreTo(centroidX, centroidY);
						
			return new Rectangle(roiWindow.Left, roiWindow.Top, roiWindow.Width, roiWindow.Height);
		}
		
		/// <summary>
		/// Returns the target window as given and ignores the frame and the background window.
		/// </summary>
		public virtual Rectangle Track(Bitmap bmp, Rectangle targetWindow, Rectangle backgroundWindow)
		{
			return targetWindow;
		}
		
		//
		// Creates the Search Window for the CamShift routine
		// to track the centroid into
		//
		private void CreateSearchWindow(Rectangle window)
		{
			// The input is scaled by 1.3 with truncation and then shifted so both centres match.
			// For example, (10,10,45,25) becomes 58x32 at (10,10); the centres (39,26) and (32,22)
			// give an offset of (-7,-4), so the result is (3,6,58,32).
			_searchWindow					= new Rectangle();
			_searchWindow.Width				= (int) (window.Width * SEARCH_WINDOW_SCALE);
			_searchWindow.Height			= (int) (window.Height * SEARCH_WINDOW_SCALE);
			_searchWindow.X					= window.X;
			_searchWindow.Y					= window.Y;

			//  Center search window over position to be searched 
			int dX							= (_searchWindow.Right + _searchWindow.Left)/2;
			int dY							= (_searchWindow.Bottom + _searchWindow.Top)/2;
			int tX							= (window.Right + window.Left)/2;
			int tY							= (window.Bottom + window.Top)/2;

			_searchWindow.Offset(tX - dX,tY - dY);
		}
	}
}
