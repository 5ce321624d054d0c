using System;
using System.Linq;
using System.Xml.Serialization;
using System.Drawing;
using Telrarel.RDAM;


namespace Telrarel.RDAM
{
	/// <summary>
	/// Extracted ion chromatogram as parallel retention-time and intensity arrays, plus the m/z
	/// zone it was drawn from.
	/// </summary>
	public class RDAM_XIC
	{
		private double[] rt;
		private double[] sigInt;
		private MZ_RANGE mz_extract_zone;
		private Size _drawAreaSize;
		private double _dtXmin;
		private double _dtXmax;
		private double _dtYmin;
		private double _dtYmax;
		public int Length { get { return rt.Length; } }
		public double[] RT { get { return rt; } }
		public double[] SigInt { get { return sigInt; } }
		public MZ_RANGE MzZone { get { return mz_extract_zone; } }
		public double MzCenter { get { return (mz_extract_zone.Min + mz_extract_zone.Max) / 2; } }
		/// <summary>
		/// Full width of the zone, not a half-width: for 100.0 to 100.4 the center is 100.2 and the
		/// tolerance 0.4.
		/// </summary>
		public double MzTolerance { get { return mz_extract_zone.Max - mz_extract_zone.Min; } }
		public RDAM_XIC() { rt = null; sigInt = null; mz_extract_zone = null; }
		public RDAM_XIC(int n, MZ_RANGE mzRng) {
			rt = new double[n]; sigInt = new double[n];
			mz_extract_zone = mzRng; 
		}
		public RDAM_XIC(int n) : this(n, null) { }
		public RDAM_XIC(RDAM_MassChro mc, MZ_RANGE mzRng) {
			// sanity check
			if (mc.Type != RDAM_MASSCHRO_TYPE.CHROMATOGRAM)
				throw new ArgumentException("RDAM_MassChro mc is not a CHROMATOGRAM");
			mz_extract_zone = mzRng;
            int num = mc.MassChro.Count;
			rt = new double[num]; sigInt = new double[num];
			for (int i=0; i<num; i++) {
				// Column 1 of each row is read as retention time and column 3 as intensity.
				rt[i] = mc.MassChro[i][1];
				sigInt[i] = mc.MassChro[i][3];
			}
		}
		public RDAM_XIC(RDAM_MassChro mc) : this(mc, null) { }
		public RDAM_XIC(RDAM_XIC src) : this(src.Length, src.mz_extract_zone) {
			for (int i = 0; i < src.Length; i++) {
				this.rt[i] = src.RT[i];
				this.sigInt[i] = src.SigInt[i];
			}
		}
		/// <summary>
		/// Forward moving average of width w over both arrays; the result is w points shorter. For
		/// 10 points and w=3, 7 points result, and point 0 averages inputs 0 to 2.
		/// </summary>
		public RDAM_XIC Smoothing(int smoothWindowWidth){
			if (smoothWindowWidth == 0)
				return new RDAM_XIC(this);

			// When the width reaches or exceeds the length, an unsmoothed copy is returned
			// instead.
			int num = Length - smoothWindowWidth; if (num <= 0)
				return new RDAM_XIC(this);

			RDAM_XIC res = new RDAM_XIC(num);
			for (int i = 0; i < num; i++) {
				double sumRt = 0;
				double sumSig = 0;
				for (int j=0; j<smoothWindowWidth; j++){
					sumRt += RT[i + j]; sumSig += SigInt[i + j];
				}
				res.rt[i] = sumRt / smoothWindowWidth; res.sigInt[i] = sumSig / smoothWindowWidth;
			}
			res.mz_extract_zone = mz_extract_zone;
				
			return res;
		}
		public void Dump() {
			System.Console.WriteLine("Num peaks = {0}", Length);
			for (int i = 0; i < Length; i++)
				Console.Write(" {0:f2}/{1:e1}", RT[i], SigInt[i]);
			Console.WriteLine();
		}
		/// <summary>
		/// keep the drawing area and the data range for the later drawing
		/// </summary>
		public void PrepareGraph(Size sz, double xmin, double xmax, double ymin, double ymax) {
			_drawAreaSize = sz;
			_dtXmin = xmin; _dtXmax = xmax;
			_dtYmin = ymin; _dtYmax = ymax;
		}
		public void DrawGraph(Graphics gr, Color col) {
			using (Pen framePen = new Pen(Color.Black, 1)) {
				// Plot area is inset 5 pixels on every side.
				gr.DrawRectangle(framePen, 5, 5, _drawAreaSize.Width - 10, _drawAreaSize.Height - 10);
				int[] x = convertX(this.RT, 5, _drawAreaSize.Width - 10, _dtXmin, _dtXmax);
				int[] y = convertY(this.SigInt, 5, _drawAreaSize.Height - 10, _dtYmin, _dtYmax);
				Point[] pts = new Point[x.Length];
				for (int i = 0; i < x.Length; i++)
					pts[i] = new Point(x[i], y[i]);
				// A line needs two points; with fewer only the frame is drawn.
				if (pts.Length > 1)
					using (Pen linePen = new Pen(col, 1))
						gr.DrawLines(linePen, pts);
			}
		}
		public void DrawGraph(Graphics gr, Size sz, Color col) {
			using (Pen framePen = new Pen(Color.Black, 1)) {
				gr.DrawRectangle(framePen, 5, 5, sz.Width - 10, sz.Height - 10);
				int[] x = convertX(this.RT, 5, sz.Width - 10, null, null);
				int[] y = convertY(this.SigInt, 5, sz.Height - 10, null, null);
				Point[] pts = new Point[x.Length];
				for (int i = 0; i < x.Length; i++)
					pts[i] = new Point(x[i], y[i]);
				// A line needs two points; with fewer only the frame is drawn.
				if (pts.Length > 1)
					using (Pen linePen = new Pen(col, 1))
						gr.DrawLines(linePen, pts);
			}
		}
		public void DrawVartLine(Graphics gr, double xPos, Color col) {
			// Uses Width-15 as span while convertX uses Width-10 as end, so this line does not map
			// to the same pixel as the curve.
			int x = (int)Math.Floor(5 + (_drawAreaSize.Width - 15) * (xPos - _dtXmin) / (_dtXmax - _dtXmin));
			Point top = new Point(x, 5);
			Point bottom = new Point(x, _drawAreaSize.Height - 10);
			using (Pen linePen = new Pen(col, 1))
				gr.DrawLine(linePen, top, bottom);
		}
		/// <summary>
		/// convert data values into horizontal pixel positions; the data range is taken
		/// from min/max if given, otherwise from the data itself
		/// </summary>
		public int[] convertX(double[] x, int start, int end, double? min, double? max) {
			int num = x.Length;
			int[] res = new int[num];
			if (num == 0)
				return res;
			// Sentinels cover any real data; explicit min or max override the data range. Equal
			// min and max put every point at start.
			double dMin = 9e99, dMax = -9e99;
			for (int i = 0; i < num; i++) {
				if (dMin > x[i]) dMin = x[i];
				if (dMax < x[i]) dMax = x[i];
			}
			dMin = min ?? dMin;
			dMax = max ?? dMax;
			for (int i = 0; i < num; i++)
				res[i] = (int)Math.Floor(start + (end - start) * (dMax > dMin ? (x[i] - dMin) / (dMax - dMin) : 0));
			return res;
		}
		/// <summary>
		/// convert data values into vertical pixel positions (upward for larger values);
		/// the data range is taken from min/max if given, otherwise from the data itself
		/// </summary>
		public int[] convertY(double[] y, int start, int end, double? min, double? max) {
			int num = y.Length;
			int[] res = new int[num];
			if (num == 0)
				return res;
			double dMin = 9e99, dMax = -9e99;
			for (int i = 0; i < num; i++) {
				if (dMin > y[i]) dMin = y[i];
				if (dMax < y[i]) dMax = y[i];
			}
			dMin = min ?? dMin;
			dMax = max ?? dMax;
			for (int i = 0; i < num; i++)
				res[i] = (int)Math.Floor(end - (end - start) * (dMax > dMin ? (y[i] - dMin) / (dMax - dMin) : 0));
			return res;
		}
		public struct RT_INT {
			public double rt;
			public double sigInt;
			public RT_INT(double rt, double sigInt) { this.rt = rt; this.sigInt = sigInt; }
			public void Set(double rt, double sigInt) { this.rt = rt; this.sigInt = sigInt; }
		
		}

	}
}
