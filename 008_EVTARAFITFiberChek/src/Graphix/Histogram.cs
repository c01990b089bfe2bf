/*
 * Builds 256-bin intensity histograms from 8-bit pixel arrays, optionally limited to a FiberCircle
 * region, and derives summary statistics from them. GetBins counts pixels; the constructor takes
 * those counts, fills single-bin gaps with FillHoles, then runs CalculateStats so every statistic
 * property reflects the stored Bins. The statistics are set only during construction.
 */
using System;
using EVTARA.FIT.FiberChek.Automation.Inspection;

namespace EVTARA.FIT.FiberChek.Graphix
{
	public class Histogram : IHistogram
	{
		#region Static Methods and Properties

		/// <summary>
		/// Calculates the bin values (integer number of pixels with each "color" value) for the array of bytes passed in
		/// </summary>
		/// <returns></returns>
		public static uint[] GetBins(byte[] imageData)
		{
			uint[] bins = new uint[256];

			for (int i = 0; i < imageData.Length; i++)
			{
				// Each byte value indexes its own bin, so the 256 bins cover every possible pixel
				// value.
				bins[imageData[i]]++;
			}

			return bins;
		}

		/// <summary>
		/// Calculates the bin values (integer number of pixels with each "color" value) for the array of bytes passed in
		/// </summary>
		/// <returns></returns>
		public static uint[] GetBins(byte[] imageData, int width, int height, FiberCircle roi)
		{
			uint[] bins = new uint[256];

			int loc;
			// The image is row-major, so pixel (i, j) sits at i + j * width; for example, with
			// width 640 the point (3, 2) is index 1283. A null roi counts every pixel.
			for (int i = 0; i < width; ++i)
			{
				for (int j = 0; j < height; j++)
				{
					if (roi != null)
					{
						if (roi.ContainsPoint(new System.Drawing.Point(i, j)))
						{
							loc = i + j * width;
							bins[imageData[loc]] += 1;
						}
					}
					else
					{
						loc = i + j * width;
						bins[imageData[loc]] += 1;
					}

				}
			}

			return bins;
		}

		#endregion

		public Histogram(uint[] bins)
		{
			if (bins.Length != 256)
			{
				throw new ArgumentException("The array must have exactly 256 elements");
			}
			this.Bins = FillHoles(bins);
			CalculateStats();
		}

		private static uint[] FillHoles(uint[] bins)
		{
			uint[] ret = new uint[256];
			ret[0] = bins[0];
			ret[255] = bins[255];
			for (int i = 1; i < 255; ++i)
			{
				// A zero bin between two nonzero bins gets the integer average of its neighbours,
				// so 5, 0, 8 becomes 5, 6, 8. The check reads the input array, so filled values
				// never trigger further fills, and the end bins are copied unchanged.
				if (bins[i] == 0 && bins[i - 1] > 0 && bins[i + 1] > 0)
				{
					ret[i] = (bins[i - 1] + bins[i + 1]) / 2;
				}
				else
				{
					ret[i] = bins[i];
				}
			}
			return ret;
		}

		private void CalculateStats()
		{
			try
			{
				// Initialize Statistics
				this.Mean = 0F;
				this.Stdev = 0F;
				this.Median = 0F;
				this.Mode = 0;
				this.Min = 0;
				this.Max = 0;

				double pixelCount = 0;
				double pixelSum = 0;
				double pixelSum2 = 0;
				long maxPixelCount = 0;
				double medianCountSoFar;

				for (int i = 0; i < this.Bins.Length; i++)
				{
					pixelCount += this.Bins[i];
					pixelSum += i * this.Bins[i];
					pixelSum2 += i * i * this.Bins[i];

					// Strict comparison keeps the lowest value when several bins tie for the
					// largest count.
					if (this.Bins[i] > maxPixelCount)
					{
						maxPixelCount = this.Bins[i];
						this.Mode = (byte)i;
					}

					// Min is set only when bin 0 is empty, and then becomes the first nonzero bin.
					// When bin 0 has pixels, Min stays 0.
					if (this.Bins[i] > 0 && this.Min == 0 && this.Bins[0] == 0)
					{
						this.Min = (byte)i;
					}
				}

				// With no pixels, the statistics stay zero and BinMax and Sum keep their defaults.
				if (pixelCount > 0)
				{
					medianCountSoFar = 0;
					for (int i = 0; i < this.Bins.Length; i++)
					{
						medianCountSoFar += this.Bins[i];
						// The median is the first value where the running count reaches half the
						// total. For example, counts 1, 1, 2 (total 4) give a median of 1.
						if (medianCountSoFar >= pixelCount / 2)
						{
							this.Median = (byte)i;
							break;
						}
					}

					for (int i = this.Bins.Length - 1; i >= 0; i--)
					{
						if (this.Bins[i] > 0)
						{
							this.Max = (byte)i;
							break;
						}
					}

					this.Mean = (float)(pixelSum / pixelCount);
					// The variance is the mean of the squares minus the squared mean.
					double mean2 = pixelSum2 / pixelCount - Mean * Mean;
					this.Stdev = (float)Math.Sqrt(mean2);
					this.BinMax = this.Bins[this.Mode];
					this.Sum = Convert.ToUInt32(pixelCount);
				}
			}
			catch
			{ }
		}

		#region IHistogram Members

		public uint[] Bins { get; private set; }

		public float Mean { get; private set; }

		public float Stdev { get; private set; }

		public float Median { get; private set; }

		public byte Mode { get; private set; }

		public byte Min { get; private set; }

		public byte Max { get; private set; }

		public uint BinMax { get; private set; }

		public uint Sum { get; private set; }

		#endregion
	}
}
