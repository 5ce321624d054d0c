using System;

namespace Telrarel.RDAM
{
    /// <summary>
    /// The MS1 signal found around an MS/MS precursor: the window searched, the number of peaks
    /// in it, its top point and its intensity-weighted centre.
    /// </summary>
    public class PEAK_DETECTED
    {
        public MZ_RANGE mz_range;
        public RT_RANGE rt_range;
        public uint peaks_included;
        public double top_mz, top_rt, top_sigInt;
        public double integ_mz, integ_rt, integ_sigInt;
        public uint LinkedMS2scan;
        public double PrecursorMz;
    }

    /// <summary>
    /// Finds the MS1 signal of a function around a precursor m/z and retention time. The
    /// widths are full windows centred on the precursor, as the tolerance of Get_XIC is.
    /// </summary>
    public class RawPeakDetect
    {
        private RDAM_FunctionElem func;
        private double mzWidth;
        private double rtWidthMin;

        public RawPeakDetect(RDAM_FunctionElem func, double mzWidth, double rtWidthMin)
        {
            this.func = func;
            this.mzWidth = mzWidth;
            this.rtWidthMin = rtWidthMin;
        }

        public PEAK_DETECTED PeakDetect(double precursorMz, uint ms2ScanNum, double rtMin)
        {
            PEAK_DETECTED pd = new PEAK_DETECTED();
            pd.mz_range = new MZ_RANGE(precursorMz - 0.5 * mzWidth, precursorMz + 0.5 * mzWidth);
            pd.rt_range = new RT_RANGE(rtMin - 0.5 * rtWidthMin, rtMin + 0.5 * rtWidthMin);
            pd.LinkedMS2scan = ms2ScanNum;
            pd.PrecursorMz = precursorMz;

            double sumMz = 0, sumRt = 0;
            RDAM_Scan ms1 = func.RetrieveRange_Raw(pd.rt_range, pd.mz_range, 0, 1, '\0', false);
            foreach (RDAM_Spectrum spec in ms1.Scan)
            {
                foreach (RDAM_PEAK_RAW p in spec.Spect)
                {
                    pd.peaks_included++;
                    pd.integ_sigInt += p.SigInt;
                    sumMz += p.Mz * p.SigInt;
                    sumRt += spec.RTmin * p.SigInt;
                    if (p.SigInt > pd.top_sigInt)
                    {
                        pd.top_sigInt = p.SigInt;
                        pd.top_mz = p.Mz;
                        pd.top_rt = spec.RTmin;
                    }
                }
            }
            if (pd.integ_sigInt > 0)
            {
                pd.integ_mz = sumMz / pd.integ_sigInt;
                pd.integ_rt = sumRt / pd.integ_sigInt;
            }
            return pd;
        }
    }
}
