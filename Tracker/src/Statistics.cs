namespace Information
{
	/// <summary>
	/// Statistics of a histogram whose bins cover the 0-255 scale.
	/// </summary>
	public class Statistics
	{
		//
		// Data Members
		//
		private float[] _data						= null;

		//
		// Accessors
		//
		public float[] Data
		{
			get { return _data; }
			set { _data = value; }
		}

		//
		// The mean on the 0-255 scale: each bin counts at its centre, (i + 0.5) * 256 / bins.
		// It is 0 when the data sum to 0.
		//
		public float Mean
		{
			get
			{
				float sum							= 0f;
				float weighted						= 0f;

				for (int i = 0; i < _data.Length; i++)
				{
					sum								+= _data[i];
					weighted						+= (i + 0.5f) * 256f/_data.Length * _data[i];
				}

				return (sum == 0) ? 0f : weighted/sum;
			}
		}
	}
}
