using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.RDAM
{
    /// <summary>
    /// a grouped spectrum data which summarizes 2D or 3D spectra
    /// </summary>
    public class RDAM_SpectrumProc : RDAM_Spectrum
    {
        /// <summary>
        /// Header size for a grouped-spectrum record, which has no peak-count field; the count is
        /// derived from the record length.
        /// </summary>
        private const int ne_imgHdr = 50;
        /// <summary>
        /// Bytes per grouped peak: 8-byte SpotID, three 4-byte floats and a 1-byte type, 8 + 12 + 1
        /// = 21.
        /// </summary>
        private const int ne_imgSpcU = 21;
        private class mzCmpr : IComparer<double[]>
        {
            public int Compare(double[] a, double[] b)
            {
                return a[0].CompareTo(b[0]);
            }
        }
        /// <summary>
        /// the spectrum of a grouped peak
        /// </summary>
        public new RDAM_PEAK_PROC[] Spect { get { return spect; } }
        /// <summary>
        /// lower bound of MZ range
        /// </summary>
        public override double MzLow { get { if (spect == null || spect.Length == 0) return 0.0; return spect[0].Mz; } }
        /// <summary>
        /// upper bound of MZ range
        /// </summary>
        public override double MzHigh { get { if (spect == null || spect.Length == 0) return 0.0; return spect[spect.Length - 1].Mz; } }
        /// <summary>
        /// the number of peaks in spectrum. here it is always spect.Length
        /// </summary>
        public override UInt32 NumPeaks { get { return (UInt32)spect.Length; } }
        /// <summary>
        /// Hides the base array; base-class code that uses its own spect does not see these peaks.
        /// </summary>
        internal RDAM_PEAK_PROC[] spect = null;

        /// <summary>
        /// Static, so spot IDs are shared by every instance in the process and stay unique only
        /// until ResetSpotID.
        /// </summary>
        private static long lastSpotID = -1;
        /// <summary>
        /// update the internal spot ID. Internal use only, mostly.
        /// </summary>
        public long NextSpotID { get { return ++lastSpotID; } }
        /// <summary>
        /// query the last spot ID. Internal use only, mostly.
        /// </summary>
        public long CurrSpotID { get { return lastSpotID; } }
        /// <summary>
        /// clear the internal spot ID. Internal use only, mostly.
        /// </summary>
        public void ResetSpotID()
        {
            lastSpotID = -1;
        }
        internal RDAM_SpectrumProc()
            : base()
        {
        }
        internal RDAM_SpectrumProc(int numPeak)
            : this()
        {
            spect = new RDAM_PEAK_PROC[numPeak];
        }
        internal RDAM_SpectrumProc(int numPeak, int scanNum, int msLevel)
            : this(numPeak)
        {
            ScanNum = (UInt32)scanNum;
            MsLevel = (UInt32)msLevel;
        }
        /// <summary>
        /// create an instance spectrum processed data with the specified number of peaks, scan number, ms level, polarity and retention time
        /// </summary>
        /// <param name="numPeak">set the number of peaks</param>
        /// <param name="scanNum">set the scan number</param>
        /// <param name="msLevel">set the MS level</param>
        /// <param name="polarity">set the polarity. '+' for positive ion mode; '-' for negative ion mode</param>
        /// <param name="rt">set the retention time</param>
        public RDAM_SpectrumProc(int numPeak, int scanNum, int msLevel, char polarity, TimeSpan rt)
            : this(numPeak, scanNum, msLevel)
        {
            Polarity = polarity;
            RT = rt;
        }
        /// <summary>
        /// Legacy input as in the base class: the first two entries are skipped.
        /// </summary>
        internal RDAM_SpectrumProc(List<double[]> spec)
            : base()
        {
            spect = new RDAM_PEAK_PROC[spec.Count - 2];
            MinInt = double.MaxValue;

            for (int i = 2; i < spec.Count; i++)
            {
                spect[i - 2].Mz = (float)spec[i][0];
                spect[i - 2].SigInt = (float)spec[i][1];
                // RT is still zero at this point, so RTmin is refilled by the public constructor
                // once RT is set.
                spect[i - 2].RTmin = (float)RT.TotalMinutes;
                spect[i - 2].SpotID = NextSpotID;
                spect[i - 2].Type = RDAM_PEAK_TYPE.RDAM_PEAK_UNPROCESSED;
                TIC += spec[i][1];
                if (BasePeakInt < spec[i][1])
                {
                    BasePeakInt = spec[i][1];
                    BasePeakMz = spec[i][0];
                }
                if (MinInt > spec[i][1])
                    MinInt = spec[i][1];
            }
        }
        internal RDAM_SpectrumProc(List<double[]> spec, int scanNum, int msLevel)
            : this(spec)
        {
            ScanNum = (UInt32)scanNum;
            MsLevel = (UInt32)msLevel;
        }
        /// <summary>
        /// create instance of spectrum processing. The spectrum is from LC-MS and param spec should be in a RAW format and 
        /// the param. spec represents raw data data.
        /// </summary>
        /// <param name="spec">the raw data. For further information, The spectrum is a RAW format: the 1st element of scan[] array is TIC,
        /// and the 2nd one is BasePeak, the 3rd and subsequent elements of scan array is regular peaks.
        /// See also DLL_MSFileReader.</param>
        /// <param name="scanNum">the scan number</param>
        /// <param name="msLevel">the ms level</param>
        /// <param name="polarity">the polarity. '+' for positive ion mode; '-' for negative ion mode</param>
        /// <param name="rt">the retention time</param>
        public RDAM_SpectrumProc(List<double[]> spec, int scanNum, int msLevel, char polarity, TimeSpan rt)
            : this(spec, scanNum, msLevel)
        {
            Polarity = polarity;
            RT = rt;
            for (int i = 0; i < spect.Length; i++)
                spect[i].RTmin = (float)RTmin;
        }
        internal RDAM_SpectrumProc(VL_Data vd)
            : base()
        {
            int dlen = (int)vd.DatLen;
            // Peak count comes from the length. Example: 50 + 3 * 21 = 113 bytes gives (113 - 50)
            // / 21 = 3 peaks; leftover bytes are ignored.
            int dlenspc = (dlen - ne_imgHdr) / ne_imgSpcU;
            spect = new RDAM_PEAK_PROC[dlenspc];

            // Skips the record header before the field values.
            vd.UnpackData();
            uint v_uint;
            vd.UnpackData(out v_uint);
            ScanNum = v_uint;
            vd.UnpackData(out v_uint);
            MsLevel = v_uint;
            char v_c;
            vd.UnpackData(out v_c);
            Polarity = v_c;
            double v_dbl;
            vd.UnpackData(out v_dbl);
            RTsec = v_dbl;
            vd.UnpackData(out v_dbl);
            BasePeakInt = v_dbl;
            vd.UnpackData(out v_dbl);
            BasePeakMz = v_dbl;
            vd.UnpackData(out v_dbl);
            TIC = v_dbl;
            vd.UnpackData(out v_dbl);
            MinInt = v_dbl;
            for (int i = 0; i < dlenspc; i++)
            {
                long v_lng;
                vd.UnpackData(out v_lng); spect[i].SpotID = v_lng;
                float v_flt;
                vd.UnpackData(out v_flt); spect[i].RTmin = v_flt;
                vd.UnpackData(out v_flt); spect[i].Mz = v_flt;
                vd.UnpackData(out v_flt); spect[i].SigInt = v_flt;
                byte v_byt;
                vd.UnpackData(out v_byt); spect[i].Type = (RDAM_PEAK_TYPE)v_byt;
            }
        }
        /// <summary>
        /// No peak count and no extras are written; the reader derives the count from the size.
        /// </summary>
        internal override VL_Data ToVLImage()
        {
            uint vsize = (uint)(ne_imgHdr + ne_imgSpcU * spect.Length);

            VL_Data vd = new VL_Data(vsize);

            vd.PackData(ScanNum);
            vd.PackData(MsLevel);
            vd.PackData(Polarity);
            vd.PackData(RTsec);
            vd.PackData(BasePeakInt);
            vd.PackData(BasePeakMz);
            vd.PackData(TIC);
            vd.PackData(MinInt);
            for (int i = 0; i < spect.Length; i++)
            {
                vd.PackData(spect[i].SpotID);
                vd.PackData(spect[i].RTmin);
                vd.PackData(spect[i].Mz);
                vd.PackData(spect[i].SigInt);
                vd.PackData((byte)spect[i].Type);
            }
            return vd;
        }
        /// <summary>
        /// create an instane of processing spectrum of a grouped peak
        /// </summary>
        /// <param name="src">the RDAM_CDF_Data instance where the raw spectrum is read from</param>
        /// <param name="type">the type of this instance</param>
        /// <param name="isNoID">if true, no spot IDs are asssigned</param>
        public RDAM_SpectrumProc(RDAM_Spectrum src, RDAM_PEAK_TYPE type, bool isNoID)
            : this((int)src.NumPeaks, (int)src.ScanNum, (int)src.MsLevel, src.Polarity, src.RT)
        {
            // src must hold as many peaks as NumPeaks; peaks are copied in src's order.
            MinInt = double.MaxValue;
            for (int i = 0; i < NumPeaks; i++)
            {
                spect[i].Mz = src.spect[i].Mz;
                spect[i].SigInt = src.spect[i].SigInt;
                spect[i].RTmin = (float)RTmin;
                // With isNoID every peak gets -1 and the shared counter is not advanced.
                spect[i].SpotID = isNoID ? -1 : NextSpotID;
                spect[i].Type = type;
                TIC += src.spect[i].SigInt;
                if (BasePeakInt < src.spect[i].SigInt)
                {
                    BasePeakInt = src.spect[i].SigInt;
                    BasePeakMz = src.spect[i].Mz;
                }
                if (MinInt > src.spect[i].SigInt)
                    MinInt = src.spect[i].SigInt;
            }
        }
        /// <summary>
        /// create an instane of processing spectrum of a grouped peak
        /// </summary>
        /// <param name="src">the RDAM_CDF_Data instance where the raw spectrum is read from</param>
        /// <param name="type">the type of this instance</param>
        public RDAM_SpectrumProc(RDAM_Spectrum src, RDAM_PEAK_TYPE type)
            : this(src, type, false)
        {
        }
        /// <summary>
        /// create a (limited range) instance within the specified range
        /// </summary>
        /// <param name="rng">the MZ range</param>
        /// <param name="minInt">specifies the peaks lower than minInt will be pruned out. if less than 0.0, no pruning.</param>
        /// <returns>the instance of the clas RDAM_SpectrumProc (NOT RDAM_Spectrum) that only hold the peaks limited in the specified range </returns>
        public override RDAM_Spectrum RestrictRange(MZ_RANGE rng, double minInt)
        {
            return RestrictRange(rng, minInt, false);
        }
        /// <summary>
        /// create a (limited range) instance within the specified range
        /// </summary>
        /// <param name="rng">the MZ range</param>
        /// <param name="minInt">specifies the peaks lower than minInt will be pruned out. if less than 0.0, no pruning.</param>
        /// <param name="isRangeExcluded">specifies rng should be excluded</param>
        /// <returns>the instance of the clas RDAM_SpectrumProc (NOT RDAM_Spectrum) that only hold the peaks limited in the specified range </returns>
        public override RDAM_Spectrum RestrictRange(MZ_RANGE rng, double minInt, bool isRangeExcluded)
        {
            if (rng != null)
            {
                // Unlike the base class, an invalid or non-overlapping range gives null instead of
                // an empty spectrum or an exception.
                if (rng.Max <= rng.Min) return null;
                if (isRangeExcluded)
                {
                    if (rng.Min <= MzLow && MzHigh <= rng.Max) // no intersection
                        return null;
                }
                else
                {
                    if (MzHigh < rng.Min || rng.Max < MzLow) // don't intersect
                        return null;
                }
            }

            RDAM_SpectrumProc rs = new RDAM_SpectrumProc();
            List<RDAM_PEAK_PROC> lst = new List<RDAM_PEAK_PROC>();
            rs.ScanNum = ScanNum;
            rs.MsLevel = MsLevel;
            rs.Polarity = Polarity;
            rs.RT = RT;
            rs.MinInt = double.MaxValue;
            for (int i = 0; i < spect.Length; i++)
            {
                if (rng != null)
                {
                    if (isRangeExcluded)
                    {
                        if (rng.Min <= spect[i].Mz && spect[i].Mz <= rng.Max)
                            continue;
                    }
                    else
                    {
                        // Relies on ascending m/z: the first peak past rng.Max ends the scan.
                        if (spect[i].Mz < rng.Min)
                            continue;
                        else if (rng.Max < spect[i].Mz)
                            break;
                    }
                }

                if (0.0 < minInt && spect[i].SigInt < minInt)
                    continue;

                lst.Add(spect[i]);
                rs.TIC += spect[i].SigInt;
                if (rs.BasePeakInt < spect[i].SigInt)
                {
                    rs.BasePeakInt = spect[i].SigInt;
                    rs.BasePeakMz = spect[i].Mz;
                }
                if (rs.MinInt > spect[i].SigInt)
                    rs.MinInt = spect[i].SigInt;
            }
            rs.spect = lst.ToArray();
            return rs;
        }
        /// <summary>
        /// create a (limited range) instance within the specified range
        /// </summary>
        /// <param name="rng">the MZ range</param>
        /// <returns>the instance of the clas RDAM_SpectrumProc (NOT RDAM_Spectrum) that only hold the peaks limited in the specified range </returns>
        public override RDAM_Spectrum RestrictRange(MZ_RANGE rng)
        {
            return RestrictRange(rng, 0.0);
        }
        /// <summary>
        /// assign the raw spectrum. internal use for supporting MSFileReader
        /// </summary>
        /// <param name="dat">the raw spectrum is of List<double[]> type</param>
        public override void AssignRawSpectrum(List<double[]> dat)
        {
            dat.Sort(new mzCmpr());
            BasePeakInt = BasePeakMz = TIC = 0.0;
            MinInt = double.MaxValue;
            spect = new RDAM_PEAK_PROC[dat.Count];
            for (int i = 0; i < dat.Count; i++)
            {
                spect[i].SigInt = (float)dat[i][1];
                spect[i].Mz = (float)dat[i][0];
                // Assigns new spot IDs in sorted m/z order, advancing the shared counter once per
                // peak.
                spect[i].SpotID = NextSpotID;
                spect[i].Type = RDAM_PEAK_TYPE.RDAM_PEAK_UNPROCESSED;
                TIC += dat[i][1];
                if (MinInt > dat[i][1])
                    MinInt = dat[i][1];
                if (BasePeakInt < dat[i][1])
                {
                    BasePeakInt = dat[i][1];
                    BasePeakMz = dat[i][0];
                }
            }
        }
        /// <summary>
        /// dump the spectrum peak list, that are grouped, in verbose mode into the Standard Out
        /// </summary>
        public override void DumpData()
        {
            Console.WriteLine("ScanNum={0} MsLevel={1} NumPeaks={2}", ScanNum, MsLevel, spect.Length);
            for (int i = 0; i < spect.Length; i++)
            {
                Console.Write(" {0}/{1:g3}/{2:f2}/{3:f2}/{4}", spect[i].SpotID, spect[i].SigInt, spect[i].Mz, spect[i].RTmin, spect[i].Type);
            }
            Console.WriteLine();
        }
    }
}
