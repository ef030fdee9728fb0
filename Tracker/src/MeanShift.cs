/*
 * Defines the tracker contract and the mean-shift and CamShift trackers built on the Moment base.
 * CreateTargetModel stores a colour model of the first window and that window's centre. Each Track
 * call crops the frame at the window, weights pixels by the target-to-candidate histogram ratio
 * and moves the window to the weighted mean. While the Bhattacharyya score drops, it steps back
 * toward the last centre, and it repeats until the centre stops moving or 30 passes have run.
 * CamShift runs that search, then resizes the window from the second moments and records the
 * ellipse's axis ends. The previous centre carries the tracking state from one Track call to the
 * next.
 */
using System;
using System.Drawing;
using ImageProcessor;
using ROI;

namespace Tracker
{
	/// <summary>
	/// Centroid and MeanShift return (0,0) for the four points, while CamShift returns the ends of
	/// the ellipse axes.
	/// </summary>
	public interface ITracker
	{
		int Iterations					{ get; }

		float[] TargetModel				{ get; }
		float[] CandidateModel			{ get; }
		
		float BhattacharyyaCoefficient	{ get; }
		
		Bitmap BackProjectionImage		{ get; }

		void CreateTargetModel(Bitmap bmp, Rectangle roi);
		Rectangle Track(Bitmap bmp, Rectangle roi);

		Point Top						{ get; }
		Point Bottom					{ get; }
		Point Left						{ get; }
		Point Right						{ get; }
	}

	public class MeanShift : Moment, ITracker
	{
		//
		// Constants
		//
		private	const int	MEANSHIFT_ITERATIONS	= 30;
		/// <summary>
		/// Caps the step-back halvings for a whole Track call rather than per pass, because
		/// _dIterations is reset only at the start of Track.
		/// </summary>
		private	const int	DISTANCE_ITERATIONS		= 30;

		//
		// Data Members
		//
		private Model.Class TrackerClass;
				
		private int	_msIterations					= 0;
		private int	_dIterations					= 0;
		
		/// <summary>
		/// Centre of the last accepted window, kept between Track calls. The step-back loop halves
		/// toward it, and the convergence test measures distance from it.
		/// </summary>
		private int	_previousTargetCentreX			= 0;
		private int _previousTargetCentreY			= 0;
		
		private Bitmap _backProjImage				= null;

		/// <summary>
		/// One ROI.Window is reused for every move, and its size is taken from the current window
		/// before each MoveCentreTo.
		/// </summary>
		private ROI.Window _roiWindow				= null;

		//
		// Accessors
		//
		public Processor.ColourScheme ColourScheme
		{
			get { return _colourScheme; }
			set { _colourScheme = value; }
		}
		
		public int Iterations
		{
			get { return _msIterations; }
		}		
		
		public float[] TargetModel
		{
			// Only Model's first channel is exposed, so for RGB or HSV this shows one of the three
			// histograms.
			get { return Model.TargetC1Model; }
		}
		
		public float[] CandidateModel
		{
			get { return Model.CandidateC1Model; }
		}
				
		public Bitmap BackProjectionImage
		{
			get { return backProjImage; }
		}

		//
		// Constructors
		//
			
		public MeanShift()
		{
			// NumberOfBins stays 0 and TrackerClass keeps its zero value, BGWEIGHTED. Track
			// divides 256 by NumberOfBins, so it throws DivideByZeroException until the count is
			// set.
			_roiWindow	= new ROI.Window();
		}

		public MeanShift(int numberOfBins, bool createBackProjImage, Model.Class trackerClass)
		{
			this.NumberOfBins				= numberOfBins;
			CreateBackProjectionImage		= createBackProjImage;
			
			_roiWindow						= new ROI.Window();
			TrackerClass					= trackerClass;
		}

		//
		// Public Members
		//
		public virtual Point Top
		{
			get { return new Point(0,0); }
		}
		
		public virtual Point Bottom
		{
			get { return new Point(0,0); }
		}
		
		public virtual Point Left
		{
			get { return new Point(0,0); }
		}

		public virtual Point Right
		{
			get { return new Point(0,0); }
		}
		
		public void CreateTargetModel(Bitmap bmp, Rectangle roiWindow)
		{
			// The target model is built from the crop alone, and the scheme is fixed to RGB rather
			// than taken from the ColourScheme accessor.
			Bitmap targetImage			= Utility.Crop(bmp, roiWindow);

			Model.Bitmap				= targetImage;
			Model.RegionOfInterest		= roiWindow;
			Model.NumberOfBins			= NumberOfBins;
			Model.ColourScheme			= Processor.ColourScheme.RGB;
			Model.ClassType				= TrackerClass;
			
			Model.CreateTargetModel();
			
			// The initial window's centre, found by integer division, seeds the step-back and
			// distance logic of the first Track call.
			_previousTargetCentreX		= (roiWindow.Left + roiWindow.Right)/2;
			_previousTargetCentreY		= (roiWindow.Top + roiWindow.Bottom)/2;
		}

		public virtual Rectangle Track(Bitmap bmp, Rectangle window)
		{
			float distance				= 0f;
			float candidateCoefficient	= 0f;
			float targetCoefficient		= 0f;
			int newCentreX 				= _previousTargetCentreX;
			int newCentreY 				= _previousTargetCentreY;
			
			// This sets Moment's BinRange field; Model divides pixel values by its own
			// 256/NumberOfBins.
			BinRange					= 256/NumberOfBins;
			// Every candidate crop reads from FrameImage. Calculate paints backProjImage, a second
			// copy, when back projection is on, so the caller's bitmap is not drawn on.
			FrameImage					= (Bitmap) bmp.Clone();
			backProjImage				= (Bitmap) bmp.Clone();
			
			_msIterations				= 0;
			_dIterations				= 0;
			
			do
			{
				RegionOfInterest		= window;
				CreateCandidateModel();

				// Score of the window before the move, the baseline the moved window is compared
				// against.
				candidateCoefficient	= Model.BhattacharyyaCoefficient;
				
				Calculate();
				
				// Dividing by the total weight turns the summed first moments into the weighted
				// mean x and y inside the crop. With a total of 1 or less, the raw sums are used
				// as they are.
				if (ZerothMoment > 1)
				{
					_firstMomentX		/= _zerothMoment;
					_firstMomentY		/= _zerothMoment;
				}
				
				// Adding the window origin puts the mean into frame coordinates.
				newCentreX 				= window.X + (int) FirstMomentX;
				newCentreY 				= window.Y + (int) FirstMomentY;

				_roiWindow.RegionOfInterest = window;
				_roiWindow.MoveCentreTo(newCentreX, newCentreY);

				RegionOfInterest		= _roiWindow.RegionOfInterest;
				CreateCandidateModel();
				targetCoefficient		= Model.BhattacharyyaCoefficient;
				
				// While the moved window scores lower, the centre is halved toward the previous
				// centre, rounding up. From 50 toward 40 it goes 45, 43, 42, 41 and then stays at
				// 41, so the loop ends on the score or on the shared 30-step cap.
				while ((targetCoefficient < candidateCoefficient) && (_dIterations < DISTANCE_ITERATIONS))
				{
					newCentreX			= (int) Math.Ceiling((newCentreX + _previousTargetCentreX)/2f);
					newCentreY			= (int) Math.Ceiling((newCentreY + _previousTargetCentreY)/2f);

					_roiWindow.MoveCentreTo(newCentreX, newCentreY);

					RegionOfInterest	= _roiWindow.RegionOfInterest;
					CreateCandidateModel();
					targetCoefficient	= Model.BhattacharyyaCoefficient;

					_dIterations++;
				}

				// Centres are integers, so the 0.1 test below ends the search only when a pass
				// leaves the centre exactly where the previous one was.
				distance				= (float) Math.Sqrt(
											Math.Pow(newCentreX - _previousTargetCentreX, 2) +
											Math.Pow(newCentreY - _previousTargetCentreY, 2));

				// The moved centre and window become the start of the next pass and of the next
				// Track call.
				_previousTargetCentreX	= newCentreX;
				_previousTargetCentreY	= newCentreY;
				window					= _roiWindow.RegionOfInterest;
				
				_msIterations++;
			}
			while ((distance >= 0.1) && (_msIterations < MEANSHIFT_ITERATIONS));

			return _roiWindow.RegionOfInterest;
		}
		
		public float BhattacharyyaCoefficient
		{
			get { return Model.BhattacharyyaCoefficient; } 
		}

		protected int PreviousTargetCentreX
		{
			get { return _previousTargetCentreX; }
		}

		protected int PreviousTargetCentreY
		{
			get { return _previousTargetCentreY; }
		}

		protected int NumberOfBins
		{
			get { return _numberOfBins; }
			set { _numberOfBins = value; }
		}
		
		protected float ZerothMoment
		{
			get { return _zerothMoment;		 }
		}

		protected float FirstMomentX
		{
			get { return _firstMomentX;		 }
		}

		protected float FirstMomentY
		{
			get { return _firstMomentY;		 }
		}

		protected float SecondMomentX
		{
			get { return _secondMomentX;		 }
		}

		protected float SecondMomentY
		{
			get { return _secondMomentY;		 }
		}
	}
	
	public partial class CamShift : MeanShift
	{
		//
		// Data Members
		//	
		private Point _bottom;
		private Point _top;
		private Point _left;
		private Point _right;
		
		public CamShift() {}
		
		public CamShift(int numberOfBins, bool createBackProjImage)
		{
			NumberOfBins				= numberOfBins;
			CreateBackProjectionImage	= createBackProjImage;
		}
		
		//
		// Public Members
		//
		public override Point Top
		{
			get { return _top; }
		}
		
		public override Point Bottom
		{
			get { return _bottom; }
		}
		
		public override Point Left
		{
			get { return _left; }
		}

		public override Point Right
		{
			get { return _right; }
		}
		
		public override Rectangle Track(Bitmap bmp, Rectangle window)
		{
			// Mean-shift places the window first, and the moments left from its last pass then
			// size the ellipse.
			Rectangle roiWindow			= base.Track(bmp, window);
			
			return GetNewRoiWindow(roiWindow);
		}

		//
		// Sizes the window to the ellipse of the moments that mean-shift left, keeping its centre,
		// and sets the axes, the roll and the axes' ends
		//
		private Rectangle GetNewRoiWindow(Rectangle roiWindow)
		{
			// A zero total weight returns the mean-shift window and leaves the previous axes, roll
			// and end points as they were.
			if (ZerothMoment == 0)
				return roiWindow;

			float a, b, c;

			// The moments are summed from the crop's top-left corner
			Findabc(new Rectangle(0, 0, roiWindow.Width, roiWindow.Height), out a, out b, out c);

			// theta is the major axis' angle in screen coordinates, where y grows downward
			double theta				= Math.Atan2(b, a - c)/2;
			// Length and width come from the eigenvalues (a+c±root)/2 of the second-moment matrix,
			// doubled after the square root. For a=16, b=0 and c=4, theta is 0, root is 12, length
			// is 2*sqrt(16)=8 and width is 2*sqrt(4)=4.
			double root					= Math.Sqrt(b * b + (a - c) * (a - c));
			double cos					= Math.Cos(theta);
			double sin					= Math.Sin(theta);

			_rollRadians				= (float) -theta;
			_length						= (int) Math.Ceiling(2 * Math.Sqrt(((a + c) + root)/2));
			_width						= (int) Math.Ceiling(2 * Math.Sqrt(((a + c) - root)/2));

			int centreX					= (roiWindow.Left + roiWindow.Right)/2;
			int centreY					= (roiWindow.Top + roiWindow.Bottom)/2;

			// The window is the bounding box of the rotated axes, twice each projected extent.
			// With length 8, width 4 and theta 0 it is 16 by 8, centred on the mean-shift window's
			// centre.
			ROI.Window newWindow		= new ROI.Window(roiWindow.X, roiWindow.Y,
											(int) Math.Ceiling(2 * Math.Sqrt(_length * _length * cos * cos + _width * _width * sin * sin)),
											(int) Math.Ceiling(2 * Math.Sqrt(_length * _length * sin * sin + _width * _width * cos * cos)));
			newWindow.MoveCentreTo(centreX, centreY);

			// The major axis' ends are Top, the higher, and Bottom; the minor axis' ends are Left,
			// the further left, and Right.
			int majorX					= (int) Math.Round(_length * cos);
			int majorY					= (int) Math.Round(_length * sin);
			int minorX					= (int) Math.Round(-_width * sin);
			int minorY					= (int) Math.Round(_width * cos);
			// The sign flips pick the end with the smaller y, since y grows downward. If majorY is
			// 5, Top is the centre minus (majorX, 5).
			int majorSign				= (majorY > 0) ? -1 : 1;
			int minorSign				= (minorX > 0) ? -1 : 1;

			_top						= new Point(centreX + majorSign * majorX, centreY + majorSign * majorY);
			_bottom						= new Point(centreX - majorSign * majorX, centreY - majorSign * majorY);
			_left						= new Point(centreX + minorSign * minorX, centreY + minorSign * minorY);
			_right						= new Point(centreX - minorSign * minorX, centreY - minorSign * minorY);

			return newWindow.RegionOfInterest;
		}

		//
		// Compute the second moment terms a, b and c of the window
		//
		private	void Findabc(Rectangle window, out float a, out float b, out float c)
		{
			// The squared window centre is subtracted from each moment. The absolute values keep a
			// and c non-negative, while b keeps its sign, which tells the tilt's direction.
			int xCentre					= (window.Left + window.Right)/2;
			int yCentre					= (window.Top + window.Bottom)/2;

			a							= Math.Abs(SecondMomentX/ZerothMoment - (float) Math.Pow(xCentre, 2));
			b							= 2 * (FirstMomentXY/ZerothMoment - xCentre * yCentre);
			c							= Math.Abs(SecondMomentY/ZerothMoment - (float) Math.Pow(yCentre, 2));
		}
	}
}
