/*
 * Holds the target, candidate and background colour histograms for one tracker and compares them.
 * CreateTargetModel and CreateCandidateModel both load the current Bitmap and bin count into one
 * Processor and pick a builder by model class and colour scheme. Each builder writes one array per
 * channel, or only the first for Hue. The background-weighted candidate builders read the
 * background models that the target step leaves, so the target must be built first.
 * BhattacharyyaCoefficient scores the current candidate against the target, and GetWeight turns
 * each pixel's stored values into a weight from the two histograms.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using ImageProcessor;

using ROI;

namespace Tracker
{
	
	public class Model
	{
		//
		// Enums
		//
		public enum Class
		{
			/// <summary>
			/// BGWEIGHTED is 0, so a class field left at its default takes the background-weighted
			/// path; KERNEL and NORMAL take the next values, 2 and 3.
			/// </summary>
			BGWEIGHTED = 0,
			BGWEIGHTEDKERNEL = 1,
			KERNEL,
			NORMAL,
		}

		//
		// DataMembers
		//
		private Processor.ColourScheme _cScheme;
		private Class _class;
		
		private Rectangle _roiWindow;
		private Bitmap _bitmap						= null;
		private int _numberOfBins					= 0;
		/// <summary>
		/// One processor serves every model, and each Create method reassigns its Bitmap and bin
		/// count before building.
		/// </summary>
		private Processor _processor                = new Processor();
		
		private float[]	_candidateC1Model			= null;
		private float[]	_candidateC2Model			= null;
		private float[]	_candidateC3Model			= null;
		
		private float[]	_targetC1Model				= null;
		private float[]	_targetC2Model				= null;
		private float[]	_targetC3Model				= null;

		/// <summary>
		/// Background histograms written by the background-weighted builders. The BGWEIGHTED
		/// candidate paths read them, and the BGWEIGHTEDKERNEL paths rebuild them on each call.
		/// </summary>
		private float[]	_bgC1Model					= null;
		private float[]	_bgC2Model					= null;
		private float[]	_bgC3Model					= null;
		
		/// <summary>
		/// Per-pixel channel values of the latest crop in scanline order, read by GetWeight and
		/// replaced on every candidate build.
		/// </summary>
		private int[] _c1Value						= null;
		private int[] _c2Value						= null;
		private int[] _c3Value						= null;
		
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

		public Rectangle RegionOfInterest
		{
			get { return _roiWindow; }
			set { _roiWindow = value; }
		}	
	
		public Processor.ColourScheme ColourScheme
		{
			get { return _cScheme; }
			set { _cScheme = value; }
		}	
		
		public Class ClassType
		{
			get { return _class; }
			set { _class = value; }
		}	
	
		public float[] TargetC1Model
		{
			get { return _targetC1Model; }
		}
		
		public float[] TargetC2Model
		{
			get { return _targetC2Model; }
		}

		public float[] TargetC3Model
		{
			get { return _targetC3Model; }
		}
	
		public float[] CandidateC1Model
		{
			get { return _candidateC1Model; }
		}

		public float[] CandidateC2Model
		{
			get { return _candidateC2Model; }
		}
		
		public float[] CandidateC3Model
		{
			get { return _candidateC3Model; }
		}
		
		public void CreateTargetModel()
		{
			_processor.Bitmap			= _bitmap;
			_processor.NumberOfBins		= _numberOfBins;

			// A scheme that matches none of the three inner cases leaves the target arrays as they
			// were.
			switch (_class)
			{
				case Class.NORMAL:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateHsvModel(out _targetC1Model, out _targetC2Model, out _targetC3Model);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateRgbModel(out _targetC1Model, out _targetC2Model, out _targetC3Model);
							break;
						
						case Processor.ColourScheme.Hue:
							// The Hue paths fill only the first channel; the second and third
							// arrays keep their earlier contents or stay null.
							_targetC1Model		= _processor.CreateHueModel();
							break;
					}
					break;
				
				// The background-weighted builders also take the region and write the background
				// models that later candidate builds need.
				case Class.BGWEIGHTED:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateBgWeightedHsvModel(_roiWindow, out _targetC1Model, out _targetC2Model, out _targetC3Model,
								out _bgC1Model, out _bgC2Model, out _bgC3Model);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateBgWeightedRgbModel(_roiWindow, out _targetC1Model, out _targetC2Model, out _targetC3Model,
								out _bgC1Model, out _bgC2Model, out _bgC3Model);
							break;
						
						case Processor.ColourScheme.Hue:
							_processor.CreateBgWeightedHueModel(_roiWindow, out _targetC1Model, out _bgC1Model);
							break;
					}
					break;
					
				case Class.KERNEL:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateEpanichnekovKernelHsvModel(out _targetC1Model, out _targetC2Model, out _targetC3Model);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateEpanichnekovKernelRgbModel(out _targetC1Model, out _targetC2Model, out _targetC3Model);
							break;
						
						case Processor.ColourScheme.Hue:
							_targetC1Model		= _processor.CreateEpanichnekovKernelHueModel();
							break;
					}
					break;
				
				// The HSV and RGB kernel background-weighted target builders also fill the
				// per-pixel value arrays.
				case Class.BGWEIGHTEDKERNEL:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateEpanichnekovKernelBgWeightedHsvModel(_roiWindow,
								out _targetC1Model, out _targetC2Model, out _targetC3Model,
								out _bgC1Model, out _bgC2Model, out _bgC3Model,
								out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateEpanichnekovKernelBgWeightedRgbModel(_roiWindow,
								out _targetC1Model, out _targetC2Model, out _targetC3Model,
								out _bgC1Model, out _bgC2Model, out _bgC3Model,
								out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.Hue:
							_processor.CreateEpanichnekovKernelBgWeightedHueModel(_roiWindow, out _targetC1Model, out _bgC1Model);
							break;
					}
					break;
			}
		}
		
		/// <summary>
		/// Every candidate path also fills the per-pixel value arrays, and GetWeight indexes these
		/// by pixel.
		/// </summary>
		public void CreateCandidateModel()
		{
			_processor.Bitmap			= _bitmap;
			_processor.NumberOfBins		= _numberOfBins;
			
			switch (_class)
			{
				case Class.NORMAL:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateHsvModel(out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
													out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateRgbModel(out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
													out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.Hue:
							_processor.CreateHueModel(out _candidateC1Model, out _c1Value);
							break;
					}
					break;

				// The background models passed here are the ones left by the last BGWEIGHTED
				// target build.
				case Class.BGWEIGHTED:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateHsvModelWithBgModel(
													_bgC1Model, _bgC2Model, _bgC3Model,
													out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
													out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateRgbModelWithBgModel(
											_bgC1Model, _bgC2Model, _bgC3Model,
											out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
											out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.Hue:
							_processor.CreateHueModelWithBgModel(_bgC1Model, out _candidateC1Model, out _c1Value);
							break;
					}
					break;
					
				case Class.KERNEL:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateEpanichnekovKernelHsvModel(out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
													out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateEpanichnekovKernelRgbModel(out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
													out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.Hue:
							_processor.CreateEpanichnekovKernelHueModel(out _candidateC1Model, out _c1Value);
							break;
					}
					break;
				
				// Unlike BGWEIGHTED, this class builds a fresh background model from the region on
				// each candidate call.
				case Class.BGWEIGHTEDKERNEL:
					switch (_cScheme)
					{
						case Processor.ColourScheme.HSV:
							_processor.CreateEpanichnekovKernelBgWeightedHsvModel(_roiWindow,
								out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
								out _bgC1Model, out _bgC2Model, out _bgC3Model,
								out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.RGB:
							_processor.CreateEpanichnekovKernelBgWeightedRgbModel(_roiWindow,
								out _candidateC1Model, out _candidateC2Model, out _candidateC3Model,
								out _bgC1Model, out _bgC2Model, out _bgC3Model,
								out _c1Value, out _c2Value, out _c3Value);
							break;
						
						case Processor.ColourScheme.Hue:
							_processor.CreateEpanichnekovKernelBgWeightedHueModel(_roiWindow, out _candidateC1Model, out _bgC1Model,
								out _c1Value);
							break;
					}
					break;
			}
		}

		//
		// Compute the Bhattacharyya Coefficient score between the
		// target and the candidate models
		//
		public float BhattacharyyaCoefficient
		{
			get
			{
				// For Hue, each bin adds sqrt(target*candidate); for other schemes, the three
				// channel terms are averaged per bin. Identical histograms of two bins at 0.5 each
				// give 0.5+0.5=1, and disjoint ones, [1,0] and [0,1], give 0.
				float bc				= 0f;
				
				// Every channel used needs at least _numberOfBins entries in both the target and
				// the candidate model.
				for (int i = 0; i < _numberOfBins; i++)
				{
					switch (_cScheme)
					{
						case Processor.ColourScheme.Hue:
							bc			+= (float) Math.Sqrt(_targetC1Model[i] * _candidateC1Model[i]);
							break;
						default:
							bc			+= ((float) Math.Sqrt(_targetC1Model[i] * _candidateC1Model[i]) +
											(float) Math.Sqrt(_targetC2Model[i] * _candidateC2Model[i]) +
											(float) Math.Sqrt(_targetC3Model[i] * _candidateC3Model[i]))/3;
							break;
					}
				}
							
				return bc;
			}
		}

		//
		// Compute the image x,y weight in terms of ratio from the target to
		// the candidate histogram colour bin and square it. The result will
		// be each x,y (scanline) image pixel value.
		//
		public float GetWeight(int xyCount)
		{
			// xyCount is the scanline index that Moment.Calculate counts, y times the crop width
			// plus x, so it lines up with the value arrays from the last candidate build.
			float weight			= 0;
			
			//
			// Get the Hue index by reading the stored value array and dividing by the
			// number of bins to get the model index
			//
			int hIndex				= 0;
			int sIndex				= 0;
			int vIndex				= 0;
			
			float h					= 0;
			float s					= 0;
			float v					= 0;
			
			switch (_cScheme)
			{
				case Processor.ColourScheme.Hue:
					// A pixel's stored value divided by BinRange gives its bin: with 16 bins,
					// BinRange is 16 and a value of 200 falls in bin 12.
					hIndex			= _c1Value[xyCount];
					weight			= CreateValidWeight(
											_targetC1Model[hIndex/BinRange],
											_candidateC1Model[hIndex/BinRange]);
					break;
					
				default:
					// For non-Hue schemes, each channel gets its own weight, and the pixel weight
					// is their mean.
					hIndex			= _c1Value[xyCount];
					h				= CreateValidWeight(
										_targetC1Model[hIndex/BinRange],
										_candidateC1Model[hIndex/BinRange]);

					sIndex			= _c2Value[xyCount];
					s				= CreateValidWeight(
										_targetC2Model[sIndex/BinRange],
										_candidateC2Model[sIndex/BinRange]);
					
					vIndex			= _c3Value[xyCount];
					v				= CreateValidWeight(
										_targetC3Model[vIndex/BinRange],
										_candidateC3Model[vIndex/BinRange]);

					weight			= (h + s + v)/3;
					break;
			}
			
			return weight;
		}
		
		//
		// Creates a valid weight by taking the target model over candidate model
		// for a particular HSV histo bin value then sqrt and drop if infinity
		//
		private float CreateValidWeight(float targetValue, float candidateValue)
		{
			// Float division does not throw: 0/0 gives NaN, which maps to weight 0, and a positive
			// target over a zero candidate gives infinity, which maps to sqrt(target). A target of
			// 0.08 over a candidate of 0.02 gives sqrt(4)=2.
			float weight			= targetValue/candidateValue;
			
			if (Single.IsNaN(weight))
			{
				weight				= 0;
			}
			else if (Single.IsInfinity(weight))
			{
				weight				= (float) Math.Sqrt(targetValue);
			}
			else
			{
				weight				= (float) Math.Sqrt(weight);
			}
			
			return weight;
		}

		//
		// Returns the range of bins
		//
		private int BinRange
		{
			// Integer division, so 16 bins give ranges of 16 values and 64 bins give ranges of 4.
			get { return 256/_numberOfBins; }
		}
	}
}
