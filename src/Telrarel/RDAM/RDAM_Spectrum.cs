using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.RDAM
{
    /// <summary>
    /// a spectrum data. See also RDAM_SpecrtumProc that inherits this class.
    /// </summary>
    public class RDAM_Spectrum
    {
        /// <summary>
        /// Fixed header size in bytes of a packed spectrum record: 4+4 for ScanNum and MsLevel, 6
        /// doubles (48) and the 4-byte peak count come to more than 54 unless Polarity packs
        /// smaller, so keep this in step with the PackData order in ToVLImage.
        /// </summary>
        private const int ne_imgHdr = 54;
        /// <summary>
        /// Bytes per packed peak: one float m/z plus one float intensity, 4 + 4 = 8.
        /// </summary>
        private const int ne_imgSpcU = 8;
        /// <summary>
        /// Orders legacy [m/z, intensity] pairs by m/z only; intensity never takes part in the
        /// order.
        /// </summary>
        private class mzCmpr : IComparer<double[]>
        {
            public int Compare(double[] a, double[] b)
            {
                return a[0].CompareTo(b[0]);
            }
        }
        /// <summary>
        /// scan number
        /// </summary>
        public UInt32 ScanNum { get; internal set; }
        /// <summary>
        /// ms level. 1 for MS1, 2 for MS2
        /// </summary>
        public UInt32 MsLevel { get; internal set; }
        /// <summary>
        /// polarity. '+' for positive ion mode; '-' for negative ion mode
        /// </summary>
        public char Polarity { get; internal set; }
        /// <summary>
        /// retention time
        /// </summary>
        public TimeSpan RT { get; internal set; }
        /// <summary>
        /// RT in minutes
        /// </summary>
        public double RTmin { get { return RT.TotalMinutes; } set { RT = TimeSpan.FromMinutes(value); } }
        /// <summary>
        /// RT in seconds
        /// </summary>
        public double RTsec { get { return RT.TotalSeconds; } set { RT = TimeSpan.FromSeconds(value); } }
        /// <summary>
        /// base peak intensity
        /// </summary>
        public double BasePeakInt { get; protected set; }
        /// <summary>
        /// base peak m/z
        /// </summary>
        public double BasePeakMz { get; protected set; }
        /// <summary>
        /// total ion current
        /// </summary>
        public double TIC { get; protected set; }
        /// <summary>
        /// the minimum intensity
        /// </summary>
        public double MinInt { get; protected set; }
        /// <summary>
        /// the spectrum
        /// </summary>
        public RDAM_PEAK_RAW[] Spect { get { return spect; } }
        /// <summary>
        /// precursor m/z. Only present for MS/MS spectrum.
        /// </summary>
        public double? PrecursorMz{get; set;}
        /// <summary>
        /// lower bound of MZ range
        /// </summary>
        public virtual double MzLow { get { if (spect == null || spect.Length == 0) return 0.0; return spect[0].Mz; } }
        /// <summary>
        /// upper bound of MZ range
        /// </summary>
        public virtual double MzHigh { get { if (spect == null || spect.Length == 0) return 0.0; return spect[spect.Length - 1].Mz; } }
        /// <summary>
        /// the number of peaks in spectrum. here it is always spect.Length
        /// </summary>
        public virtual UInt32 NumPeaks { get { return (UInt32)spect.Length; } }
        /// <summary>
        /// Peaks are kept in ascending m/z order; MzLow, MzHigh and the early break in
        /// RestrictRange rely on it.
        /// </summary>
        internal RDAM_PEAK_RAW[] spect = null;
        /// <summary>
        /// A record shorter than the fixed header cannot hold a spectrum; this checks the header
        /// only, not the peak payload.
        /// </summary>
        internal static bool checkSize(VL_Data vd)
        {
            if (vd.DatLen < ne_imgHdr)
                return false;
            return true;
        }
        /// <summary>
        /// Every field starts at zero or null, so a spectrum built this way has no peak array until
        /// one is allocated.
        /// </summary>
        internal RDAM_Spectrum()
        {
            spect = null;
            ScanNum = MsLevel = 0;
            Polarity = (char)0;
            RTmin = 0.0;
            BasePeakInt = BasePeakMz = TIC = MinInt = 0.0;
            PrecursorMz = null;
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="src">the copy source</param>
        public RDAM_Spectrum(RDAM_Spectrum src)
        {
            ScanNum = src.ScanNum;
            MsLevel = src.MsLevel;
            Polarity = src.Polarity;
            RT = src.RT;
            BasePeakInt = src.BasePeakInt;
            BasePeakMz = src.BasePeakMz;
            TIC = src.TIC;
            MinInt = src.MinInt;
            PrecursorMz = src.PrecursorMz;
            // Copies the peak array, so the copy never shares storage with src; src.spect must not
            // be null.
            spect = new RDAM_PEAK_RAW[src.spect.Length];
            for (int i = 0; i < src.spect.Length; i++)
                spect[i] = src.spect[i];
        }
        internal RDAM_Spectrum(int numPeak)
            : this()
        {
            spect = new RDAM_PEAK_RAW[numPeak];
        }
        internal RDAM_Spectrum(int numPeak, int scanNum, int msLevel)
            : this(numPeak)
        {
            ScanNum = (UInt32)scanNum;
            MsLevel = (UInt32)msLevel;
        }
        /// <summary>
        /// create a spectrum instance
        /// </summary>
        /// <param name="numPeak">the number of peaks</param>
        /// <param name="scanNum">the scan number</param>
        /// <param name="msLevel">the ms level</param>
        /// <param name="polarity">the polarity. '+' for positive ion mode; '-' for negative ion mode</param>
        /// <param name="rt">retention time</param>
        public RDAM_Spectrum(int numPeak, int scanNum, int msLevel, char polarity, TimeSpan rt)
            : this(numPeak, scanNum, msLevel)
        {
            Polarity = polarity;
            RT = rt;
        }
        /// <summary>
        /// create a spectrum instance
        /// </summary>
        /// <param name="numPeak">the number of peaks</param>
        /// <param name="scanNum">the scan number</param>
        /// <param name="msLevel">the ms level</param>
        /// <param name="polarity">the polarity. '+' for positive ion mode; '-' for negative ion mode</param>
        /// <param name="rt">retention time</param>
        /// <param name="precursorMz">precursor m/z</param>
        public RDAM_Spectrum(int numPeak, int scanNum, int msLevel, char polarity, TimeSpan rt, double? precursorMz)
            : this(numPeak, scanNum, msLevel, polarity, rt)
        {
            PrecursorMz = precursorMz;
        }
        /// <summary>
        /// Legacy input: entry 0 is the TIC pseudo peak and entry 1 the base peak, so both are
        /// skipped and real peaks start at index 2. A list of fewer than two entries gives a
        /// negative array size and throws.
        /// </summary>
        internal RDAM_Spectrum(List<double[]> spec)
            : this()
        {
            spect = new RDAM_PEAK_RAW[spec.Count - 2];
            // MinInt starts at MaxValue so the first peak always replaces it; with exactly two
            // entries it stays at MaxValue.
            MinInt = double.MaxValue;

            for (int i = 2; i < spec.Count; i++)
            {
                // m/z and intensity are narrowed to float here, while TIC and the base peak keep
                // the double values.
                spect[i - 2].Mz = (float)spec[i][0];
                spect[i - 2].SigInt = (float)spec[i][1];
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
        internal RDAM_Spectrum(List<double[]> spec, int scanNum, int msLevel)
            : this(spec)
        {
            ScanNum = (UInt32)scanNum;
            MsLevel = (UInt32)msLevel;
        }
        /// <summary>
        /// create a spectrum instance. the spectrum is a RAW format
        /// </summary>
        /// <param name="spec">the peaks in the spectrum</param>
        /// <param name="scanNum">the scan number</param>
        /// <param name="msLevel">the MS level</param>
        /// <param name="polarity">the polarity. '+' for positive ion mode; '-' for negative ion mode</param>
        /// <param name="rt">retention time</param>
        public RDAM_Spectrum(List<double[]> spec, int scanNum, int msLevel, char polarity, TimeSpan rt)
            : this(spec, scanNum, msLevel)
        {
            Polarity = polarity;
            RT = rt;
        }
        /// <summary>
        /// Reads fields in exactly the order ToVLImage packs them; changing either side alone
        /// breaks the format.
        /// </summary>
        internal RDAM_Spectrum(VL_Data vd)
        {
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

            // Peak count; the peak bytes take count * 8 at the tail of the record.
            vd.UnpackData(out v_uint);

            const uint ne_xxdata = 8;
            // Any bytes beyond the peak payload are key/value extras placed before the peaks.
            // Example: 20 remaining bytes with 2 peaks leave 20 - 16 = 4 bytes of extras.
            long numRest = vd.RemainByte() - (long)v_uint * ne_xxdata;
            while (numRest > 0)
            {
                VK_Data xd = new VK_Data(vd, false);
                switch (xd.Key)
                {
                    case "PcM":
                        PrecursorMz = (double)xd.Val;
                        break;
                    default:
                        // Only the precursor key is understood; any other extra aborts the read
                        // instead of being skipped.
                        throw new Exception(string.Format("Unsupported data {0} = {1}", xd.Key, xd.Val));
                }
                numRest = vd.RemainByte() - (long)v_uint * ne_xxdata;
            }
            // An all-zero header is treated as an empty spectrum and spect stays null, so later
            // calls that touch spect.Length throw.
            if (ScanNum == 0 && MsLevel == 0 && Polarity == (char)0)
                return;
            // More peaks declared than bytes left means a truncated or corrupt record.
            if (numRest < 0)
                throw new Exception(string.Format("Number of peaks {0} exceeds the data length", v_uint));

            spect = new RDAM_PEAK_RAW[v_uint];
            float v_flt;
            for (int i = 0; i < v_uint; i++)
            {
                vd.UnpackData(out v_flt); spect[i].Mz = v_flt;
                vd.UnpackData(out v_flt); spect[i].SigInt = v_flt;
            }
        }
        /// <summary>
        /// Packs the header, the optional precursor extra, then the peaks; the reading constructor
        /// expects that order.
        /// </summary>
        internal virtual VL_Data ToVLImage()
        {
            // Size is header plus 8 bytes per peak; the extra's length is added only when a
            // precursor exists.
            UInt32 vsize = (uint)(ne_imgHdr + 8 * spect.Length);
            VK_Data xd = null;
            VL_Data vd;
            if (PrecursorMz != null)
            {
                xd = new VK_Data("PcM", PrecursorMz.Value);
                vsize += xd.Len_VLdata();
            }
            vd = new VL_Data(vsize);

            vd.PackData(ScanNum);
            vd.PackData(MsLevel);
            vd.PackData(Polarity);
            vd.PackData(RTsec);
            vd.PackData(BasePeakInt);
            vd.PackData(BasePeakMz);
            vd.PackData(TIC);
            vd.PackData(MinInt);
            {
                uint v_uint = (uint)spect.Length;
                vd.PackData(v_uint);
            }
            // The extra must sit between the peak count and the peaks, since the reader finds it
            // by bytes left over.
            if (PrecursorMz != null)
                xd.PackAppend(vd);
            for (int i = 0; i < spect.Length; i++)
            {
                vd.PackData(spect[i].Mz);
                vd.PackData(spect[i].SigInt);
            }
            return vd;
        }
        /// <summary>
        /// create a (limited range) instance within the specified range
        /// </summary>
        /// <param name="rng">the MZ range</param>
        /// <param name="minInt">specifies the peaks lower than minInt will be pruned out. if less than 0.0, no pruning.</param>
        /// <returns>the instance of this class that only hold the peaks limited in the specified range </returns>
        public virtual RDAM_Spectrum RestrictRange(MZ_RANGE rng, double minInt)
        {
            return RestrictRange(rng, minInt, false);
        }
        /// <summary>
        /// create a (limited range) instance within the specified range
        /// </summary>
        /// <param name="rng">the MZ range</param>
        /// <param name="minInt">specifies the peaks lower than minInt will be pruned out. if less than 0.0, no pruning.</param>
        /// <param name="isRangeExculded">specifies rng should be excluded</param>
        /// <returns>the instance of this class that only hold the peaks limited in the specified range </returns>
        public virtual RDAM_Spectrum RestrictRange(MZ_RANGE rng, double minInt, bool isRangeExculded)
        {
            // Empty or reversed ranges are rejected; rng.Min == rng.Max counts as empty.
            if (rng != null)
            {
                if (rng.Max <= rng.Min)
                    throw new ArgumentException(string.Format("MZ range {0} must be less than {1}", rng.Min, rng.Max));
            }
            // The result carries scan, level, polarity and RT; the totals are rebuilt from the
            // kept peaks and PrecursorMz is not carried.
            RDAM_Spectrum rs = new RDAM_Spectrum(0);
            rs.ScanNum = ScanNum;
            rs.MsLevel = MsLevel;
            rs.Polarity = Polarity;
            rs.RT = RT;
            if (rng != null)
            {
                if (isRangeExculded)
                {
                    // With exclusion, a range covering the whole spectrum leaves nothing, so an
                    // empty result is returned early.
                    if (rng.Min <= MzLow && MzHigh <= rng.Max) // no intersection
                        return rs;
                }
                else
                {
                    if (MzHigh < rng.Min || rng.Max < MzLow) // no intersection
                        return rs;
                }
            }
            List<RDAM_PEAK_RAW> lst = new List<RDAM_PEAK_RAW>();
            // MinInt stays at MaxValue when no peak survives.
            rs.MinInt = double.MaxValue;
            for (int i = 0; i < spect.Length; i++)
            {
                if (rng != null)
                {
                    if (isRangeExculded)
                    {
                        if (rng.Min <= spect[i].Mz && spect[i].Mz <= rng.Max)
                            continue;
                    }
                    else
                    {
                        // Peaks are sorted by m/z, so the first peak past rng.Max ends the scan.
                        if (spect[i].Mz < rng.Min)
                            continue;
                        else if (rng.Max < spect[i].Mz)
                            break;
                    }
                }

                // Pruning applies only for a positive minInt; zero or negative keeps every
                // intensity.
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
        /// <returns>the instance of this class that only hold the peaks limited in the specified range </returns>
        public virtual RDAM_Spectrum RestrictRange(MZ_RANGE rng)
        {
            return RestrictRange(rng, 0.0);
        }
        /// <summary>
        /// create a (limited range) instance within the specified range
        /// </summary>
        /// <param name="mzSeries">the series of MZ ranges</param>
        /// <param name="minInt">specifies the peaks lower than minInt will be pruned out. if less than 0.0, no pruning.</param>
        /// <returns>the instance of this class that only hold the peaks limited in the specified range </returns>
        public virtual RDAM_Spectrum RestrictRange(MZ_RANGE_SERIES mzSeries, double minInt)
        {
            // With no series or the whole range selected and no pruning, this instance itself is
            // returned, not a copy.
            if (mzSeries == null || mzSeries.IsSelectedWhole)
            {
                if (minInt <= 0.0)
                    return this;
            }
            RDAM_Spectrum rs = new RDAM_Spectrum(0);
            rs.ScanNum = ScanNum;
            rs.MsLevel = MsLevel;
            rs.Polarity = Polarity;
            rs.RT = RT;
            if (mzSeries != null && mzSeries.IsSelectedNone)
                return rs;

            int k = 0;
            List<RDAM_PEAK_RAW> lst = new List<RDAM_PEAK_RAW>();
            rs.MinInt = double.MaxValue;
            for (int i = 0; i < spect.Length; i++)
            {
                if (mzSeries != null && !mzSeries.IsSelectedWhole)
                {
                    // k only moves forward: it skips ranges that end below this peak, so each
                    // range is passed once over the loop.
                    for (; k < mzSeries.Count && mzSeries[k].Max < spect[i].Mz; k++) ;
                    // Past the last range k is held at the last one so the open upper boundary
                    // check can still apply.
                    if (mzSeries.Count <= k)
                        k = mzSeries.Count - 1;
                    bool chk = false;
                    if (mzSeries[k].Min <= spect[i].Mz && spect[i].Mz <= mzSeries[k].Max)
                        chk = true;
                    // With no lower boundary, the first range also takes every peak below its Min.
                    if (k == 0 && !mzSeries.HasMinBoundary && spect[i].Mz <= mzSeries[k].Max)
                        chk = true;
                    // With no upper boundary, the last range also takes every peak above its Max.
                    if (k == mzSeries.Count - 1 && !mzSeries.HasMaxBoundary && mzSeries[k].Min <= spect[i].Mz)
                        chk = true;

                    if (!chk)
                        continue;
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
        /// create legacy data format instance. The legacy data format is a List of double[2] arrays.
        /// the first element of the list represents a pseudo peak of TIC value, where first element is -1.0, the second element is TIC value.
        /// the second element of the list represents base peak where first element is base peak m/z, the second element is base peak intensity.
        /// the third and the subsequent elements represent normal peaks where first element is peak m/z, the second element is peak intensity.
        /// </summary>
        /// <returns></returns>
        public List<double[]> ToLegacyFormat()
        {
            // The first two entries mirror what the legacy-list constructors skip, so the output
            // can be read back by them.
            List<double[]> lst = new List<double[]>();

            lst.Add(new double[2] { -1.0, TIC });
            lst.Add(new double[2] { BasePeakMz, BasePeakInt });
            for (int i = 0; i < spect.Length; i++)
            {
                lst.Add(new double[2] { spect[i].Mz, spect[i].SigInt });
            }

            return lst;
        }
        /// <summary>
        /// assign the raw spectrum. internal use for supporting MSFileReader
        /// </summary>
        /// <param name="dat">the raw spectrum is of List<double[]> type</param>
        public virtual void AssignRawSpectrum(List<double[]> dat)
        {
            // Sorts the caller's list in place by m/z to keep the sorted invariant.
            dat.Sort(new mzCmpr());
            BasePeakInt = BasePeakMz = TIC = 0.0;
            MinInt = double.MaxValue;
            spect = new RDAM_PEAK_RAW[dat.Count];
            for (int i = 0; i < dat.Count; i++)
            {
                spect[i].SigInt = (float)dat[i][1];
                spect[i].Mz = (float)dat[i][0];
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
        /// allocate space for the specified number of peaks for this instance
        /// </summary>
        /// <param name="num">the number of peaks</param>
        public void AllocateSpectrum(int num)
        {
            // Allocates a fresh array, dropping any earlier peaks; totals are not updated until
            // UpdateSpecElem_Complete.
            spect = new RDAM_PEAK_RAW[num]; ;
        }
        /// <summary>
        /// update a peak in the spectrum
        /// </summary>
        /// <param name="i">peak index</param>
        /// <param name="mz">peak m/z</param>
        /// <param name="sigInt">peak intensity (or signal level)</param>
        public void UpdateSpecElem(int i, float mz, float sigInt)
        {
            if (i < 0 || i >= spect.Length) throw new ArgumentException("index i is out of range");
            spect[i].Mz = mz;
            spect[i].SigInt = sigInt;
        }
        /// <summary>
        /// tell this instance that updatation of peaks has completed. internal use.
        /// </summary>
        public void UpdateSpecElem_Complete()
        {
            bool isNotOrderred = false;
            // NumPeaks is spect.Length in this class, so this check cannot fail here.
            if (spect.Length != NumPeaks)
                throw new Exception(string.Format("spect length and NumPeaks mismatch: {0} should be {1}", spect.Length, NumPeaks));
            BasePeakInt = BasePeakMz = TIC = 0.0;
            MinInt = double.MaxValue;
            for (int i = 0; i < NumPeaks; i++)
            {
                if (i > 0 && spect[i - 1].Mz > spect[i].Mz)
                    isNotOrderred = true;
                TIC += spect[i].SigInt;
                if (BasePeakInt < spect[i].SigInt)
                {
                    BasePeakInt = spect[i].SigInt;
                    BasePeakMz = spect[i].Mz;
                }
                if (MinInt > spect[i].SigInt)
                    MinInt = spect[i].SigInt;
            }
            // Sorts only when an out-of-order pair was seen, leaving already sorted input
            // untouched.
            if (isNotOrderred)
            {
                List<RDAM_PEAK_RAW> lst = new List<RDAM_PEAK_RAW>(spect);
                lst.Sort((a, b) => (a.Mz.CompareTo(b.Mz)));
                spect = lst.ToArray();
            }
        }

        /// <summary>
        /// dump the spectrum in a binaray image into the Standard Out
        /// </summary>
        /// <param name="binImg">a binary image</param>
        public void DumpImage(byte[] binImg)
        {
            Console.WriteLine("DumpImage, Length={0}", binImg.Length);
            Console.WriteLine(" {0}", BitConverter.ToString(binImg));
        }
        /// <summary>
        /// dump the spectrum peak list in verbose mode into the Standard Out
        /// </summary>
        public virtual void DumpData()
        {
            Console.WriteLine("ScanNum={0} MsLevel={1} NumPeaks={2}", ScanNum, MsLevel, spect.Length);
            for (int i = 0; i < spect.Length; i++)
            {
                Console.Write(" {0:g3}/{1:f2}", spect[i].SigInt, spect[i].Mz);
            }
            Console.WriteLine();
        }
        /// <summary>
        /// dump the basic data to Stadnard Out
        /// </summary>
        public void DumpSummary()
        {
            // An empty spectrum prints nothing.
            if (NumPeaks == 0) return;
            Console.WriteLine("DumpSummary of {0}", GetType());
            Console.WriteLine("Scan#={0} MsLevel={1} Polarity={2} RT={3:f2} MzRange=[{4:f2},{5:f2}]", ScanNum, MsLevel, Polarity, RT.TotalMinutes, MzLow, MzHigh);
            Console.WriteLine(" NumPeaks={0} BasePeak={1:e3}/{2:f2} TIC={3:e3} MinInt={4:e3}", NumPeaks, BasePeakInt, BasePeakMz, TIC, MinInt);
            if (PrecursorMz != null)
                Console.WriteLine(" PrecursorMz={0:f2}", PrecursorMz.Value);
        }
    }
}
