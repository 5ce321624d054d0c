namespace Zenronex.Files
{
    using Telrarel.RDAM;
    using System;
    using System.Collections.Generic;

    /// <summary>Definition of Function for ABF interface (Read-Only)</summary>
    public class ABFFunction
    {
        /// <summary>constructor</summary>
        public ABFFunction() { }
        /// <summary>
        /// This stays null when the public parameterless constructor is used. Only the explicit
        /// cast sets it.
        /// </summary>
        private RDAM_FunctionElem rdamFunc;

        /// <summary>cast operator for RDAM_FunctionElem</summary>
        public static explicit operator ABFFunction(RDAM_FunctionElem func)
        {
            // This wraps the given element without copying. Every property and method below
            // delegates to it, so a wrapper built from null fails on first member access.
            return new ABFFunction() { rdamFunc = func };
        }
        /// <summary>Function type</summary>
        public ABFFunctionTypes FunctionType { get { return (ABFFunctionTypes)rdamFunc.FuncType; } }
        /// <summary>function description</summary>
        public string Description { get { return rdamFunc.Description; } }

        /// <summary>MS Scan type for MS/MS function</summary>
        public string MSScanType { get { return rdamFunc.MSScanType; } }
        /// <summary>MS Scan mode for MS/MS function</summary>
        public string MSScanMode { get { return rdamFunc.MSScanMode; } }
        /// <summary>MS polarity for MS/MS function</summary>
        public string MSPolarity { get { return rdamFunc.MSPolarity; } }
        /// <summary>MRM Q1 for MRM/SRM function</summary>
        public string MRMTransitionQ1 { get { return rdamFunc.MRMTransitionQ1; } }
        /// <summary>MRM Q3 for MRM/SRM function</summary>
        public string MRMTransitionQ3 { get { return rdamFunc.MRMTransitionQ3; } }
        /// <summary>MRM Transition Start Time for MRM/SRM function</summary>
        public string MRMTransitionStartTime { get { return rdamFunc.MRMTransitionStartTime; } }
        /// <summary>MRM Compound ID for MRM/SRM function</summary>
        public string MRMCompoundID { get { return rdamFunc.MRMCompoundID; } }
        /// <summary>MRM Compound type for MRM/SRM function</summary>
        public string MRMCompoundType { get { return rdamFunc.MRMCompoundType; } }
        /// <summary>MRM Compound ISTD Group for MRM/SRM function</summary>
        public string MRMCompoundISTDgroup { get { return rdamFunc.MRMCompoundISTDgroup; } }
        /// <summary>MRM Compound RT for MRM/SRM function</summary>
        public string MRMCompoundRT { get { return rdamFunc.MRMCompoundRT; } }
        /// <summary>MS Segment#(1 srg) for MS function</summary>
        public string MSSegment { get { return rdamFunc.MSSegment; } }
        /// <summary>MS Event#(1 srt) for MS function</summary>
        public string MSEvent { get { return rdamFunc.MSEvent; } }

        /// <summary>Whether MRM/SRM function or not</summary>
        public bool IsMRM { get { return rdamFunc.IsMRM; } }

        internal RDAM_FunctionElem RDAMFunctionElem { get { return rdamFunc; } }

        /// <summary>cast operator for RDAM_FunctionElem </summary>
        public static explicit operator RDAM_FunctionElem(ABFFunction abfFunc)
        {
            // Casting back returns the wrapped element itself, not a copy. A null abfFunc throws
            // NullReferenceException here.
            return abfFunc.rdamFunc;
        }

        /// <summary>get transition m/z values</summary>
        /// <returns>a array of Q1 and Q3 m/z for an MRM transition</returns>
        public double[] GetTransition()
        {
            return rdamFunc.GetTransition();
        }

        /// <summary>get compound name</summary>
        /// <returns>a compound name</returns>
        public string GetCompound()
        {
            return rdamFunc.GetCompound();
        }

        /// <summary>get TIC data</summary>
        /// <returns>generic list list of data points [Time, Intensity]</returns>
        public List<double[]> Get_TIC()
        {
            return rdamFunc.Get_TIC();
        }

        /// <summary>get TIC data for a specified polarity</summary>
        /// <param name="polarity">an ms polarity</param>
        /// <returns>generic list list of data points [Time, Intensity]</returns>
        public List<double[]> Get_TIC(ABFMsPolarity polarity)
        {
            return rdamFunc.Get_TIC((MsPolarity)polarity);
        }

        /// <summary>get TIC data for a specified MS level and a polarity</summary>
        /// <param name="msLevel">an ms level</param>
        /// <param name="polarity">an ms polarity</param>
        /// <returns>generic list list of data points [Time, Intensity]</returns>
        public List<double[]> Get_TIC(ABFMsLevel msLevel, ABFMsPolarity polarity)
        {
            return rdamFunc.Get_TIC((int)msLevel, (MsPolarity)polarity);
        }

        /// <summary>get BPC data</summary>
        /// <returns>generic list list of data points [Time, Intensity, m/z]</returns>
        public List<double[]> Get_BPC()
        {
            return rdamFunc.Get_BPC();
        }

        /// <summary>get BPC data for a specified polarity</summary>
        /// <param name="polarity">an ms polarity</param>
        /// <returns>generic list list of data points [Time, Intensity, m/z]</returns>
        public List<double[]> Get_BPC(ABFMsPolarity polarity)
        {
            return rdamFunc.Get_BPC((MsPolarity)polarity);
        }

        /// <summary>get BPC data for a specified MS level and a polarity</summary>
        /// <param name="msLevel">an ms level</param>
        /// <param name="polarity">an ms polarity</param>
        /// <returns>generic list list of data points [Time, Intensity, m/z]</returns>
        public List<double[]> Get_BPC(ABFMsLevel msLevel, ABFMsPolarity polarity)
        {
            return rdamFunc.Get_BPC((int)msLevel, (MsPolarity)polarity);
        }

        /// <summary>get XIC data</summary>
        /// <param name="mz">mass to retrieve</param>
        /// <param name="tolerance">the tolerance from mz value</param>
        /// <returns>generic list list of data points [Time, Intensity, m/z]</returns>
        public List<double[]> Get_XIC(double mz, double tolerance)
        {
            return rdamFunc.Get_XIC(mz, tolerance);
        }

        /// <summary>get XIC data for a specified polarity</summary>
        /// <param name="mz">mass to retrieve</param>
        /// <param name="tolerance">the tolerance from mz value</param>
        /// <param name="polarity">an ms polarity</param>
        /// <returns>generic list list of data points [Time, Intensity, m/z]</returns>
        public List<double[]> Get_XIC(double mz, double tolerance, ABFMsPolarity polarity)
        {
            return rdamFunc.Get_XIC(mz, tolerance, (MsPolarity)polarity);
        }

        /// <summary>get XIC data for a specified MS level and a polarity</summary>
        /// <param name="mz">mass to retrieve</param>
        /// <param name="tolerance">the tolerance from mz value</param>
        /// <param name="msLevel">an ms level</param>
        /// <param name="polarity">an ms polarity</param>
        /// <returns>generic list list of data points [Time, Intensity, m/z]</returns>
        public List<double[]> Get_XIC(double mz, double tolerance, ABFMsLevel msLevel, ABFMsPolarity polarity)
        {
            return rdamFunc.Get_XIC(mz, tolerance, (int)msLevel, (MsPolarity)polarity);
        }

        /// <summary>get mass spectnum</summary>
        /// <param name="scanNum"> scan number to retrieve</param>
        /// <returns>generic list list of data points [Intensity]</returns>
        public List<double[]> Get_Spectrum(uint scanNum)
        {
            return rdamFunc.Get_Spectrum(scanNum);
        }

        /// <summary>get scan number from RT.
        /// If RT does not locate a scan closely, the scan number which exits closest to the RT is returned.
        /// If this assumption causes an error, use Scan2RT and extract a scan by yourself.</summary>
        /// <param name="RT">retention time [min]</param>
        /// <returns>scan number</returns>
        public uint? RT2Scan(double RT)
        {
            return rdamFunc.RT2Scan(RT);
        }

        /// <summary>get RT value [min] from scan#</summary>
        /// <param name="scanNum">scan number</param>
        /// <returns>retention time [min]</returns>
        public double? Scan2RT(uint scanNum)
        {
            return rdamFunc.Scan2RTmin(scanNum);
        }

        /// <summary>extract scans in range specified by RT, mass range, intensity cutoff.</summary>
        /// <param name="rtRange">RT range to extract</param>
        /// <param name="mzRange">mass range to extract</param>
        /// <param name="intensityCutoff">cutoff value of intensity</param>
        /// <param name="msLevel">the MSLvl predicate (if MS, then 1)</param>
        /// <param name="polarity">the polarity predicate - set strPol_ANY to skip polarity check</param>
        /// <param name="isSummaryOnly">whether return only summary</param>
        /// <param name="isRangeExcluded">whether treat the specified range as an excluded range (true)
        /// or as a included range (false)</param>
        /// <returns>the scan data within the specified RT and mass ranges</returns>
        public RDAM_Scan RetrieveRange(RtRange rtRange, MzRange mzRange, IntensityCutoff intensityCutoff,
            ABFMsLevel msLevel, ABFMsPolarity polarity, bool isSummaryOnly, bool isRangeExcluded)
        {
            RT_RANGE rt = (RT_RANGE)rtRange;
            MZ_RANGE mz = (MZ_RANGE)mzRange;

            uint msLvl;
            char pol;
            AbfToRdamParams(msLevel, polarity, out msLvl, out pol);
            // The cutoff is computed over the same region, level and polarity as the final
            // retrieval: with isRangeExcluded, the spectra outside the RT range (all of them when
            // there is none) and, in them, the peaks outside the m/z range. This keeps a relative
            // cutoff referring to the data actually returned.
            RT_RANGE_SERIES region = new RT_RANGE_SERIES(rt, mz, RDAM_RangeOpt_InEx.RDAM_RANGE_IN);
            if (isRangeExcluded && rt != null)
            {
                region = new RT_RANGE_SERIES(true);
                region.AddRange(new RT_RANGE(0, rt.MinMin), new MZ_RANGE_SERIES(mz, RDAM_RangeOpt_InEx.RDAM_RANGE_EX), RDAM_RangeOpt_InEx.RDAM_RANGE_IN);
                region.AddRange(new RT_RANGE(rt.MaxMin, double.PositiveInfinity), new MZ_RANGE_SERIES(mz, RDAM_RangeOpt_InEx.RDAM_RANGE_EX), RDAM_RangeOpt_InEx.RDAM_RANGE_IN);
            }
            else if (isRangeExcluded)
            {
                region = new RT_RANGE_SERIES(true);
                region.AddRange(new RT_RANGE(0, double.PositiveInfinity), new MZ_RANGE_SERIES(mz, RDAM_RangeOpt_InEx.RDAM_RANGE_EX), RDAM_RangeOpt_InEx.RDAM_RANGE_IN);
            }
            double cutoff = calcNewCutoff(intensityCutoff, region, msLvl, pol);

            // The cutoff passed here is always absolute, because calcNewCutoff has already
            // resolved the relative and ND cases.
            RDAM_Scan ret = rdamFunc.RetrieveRange_Raw(rt, mz, cutoff, msLvl, pol, isSummaryOnly, false, isRangeExcluded, true);

            return ret;
        }

        /// <summary>extract scans in range specified by RT, mass range, intensity cutoff</summary>
        /// <param name="rtRange">RT range to extract</param>
        /// <param name="mzRange">mass range to extract</param>
        /// <param name="intensityCutoff">cutoff value of intensity</param>
        /// <param name="msLevel">the MSLvl predicate (if MS, then 1)</param>
        /// <param name="polarity">the polarity predicate - set strPol_ANY to skip polarity check</param>
        /// <param name="isSummaryOnly">whether return only summary</param>
        /// <returns>the scan data within the specified RT and mass ranges</returns>
        public RDAM_Scan RetrieveRange(RtRange rtRange, MzRange mzRange, IntensityCutoff intensityCutoff, ABFMsLevel msLevel, ABFMsPolarity polarity, bool isSummaryOnly)
        {
            return RetrieveRange(rtRange, mzRange, intensityCutoff, msLevel, polarity, isSummaryOnly, false);
        }

        /// <summary>extract scans in range specified by RT, mass range, intensity cutoff</summary>
        /// <param name="rtRange">RT range to extract</param>
        /// <param name="mzRange">mass range to extract</param>
        /// <param name="intensityCutoff">cutoff value of intensity</param>
        /// <param name="msLevel">the MSLvl predicate (if MS, then 1)</param>
        /// <param name="polarity">the polarity predicate - set strPol_ANY to skip polarity check</param>
        /// <returns>the scan data within the specified RT and mass ranges</returns>
        public RDAM_Scan RetrieveRange(RtRange rtRange, MzRange mzRange, IntensityCutoff intensityCutoff, ABFMsLevel msLevel, ABFMsPolarity polarity)
        {
            return RetrieveRange(rtRange, mzRange, intensityCutoff, msLevel, polarity, false);
        }

        /// <summary>extract scans in range specified by a series of a combination of RT and mass ranges, intensity cutoff</summary>
        /// <param name="rtMzRangeSeries">a series of a combination of RT and mass ranges to extract</param>
        /// <param name="intensityCutoff">cutoff value of intensity</param>
        /// <param name="msLevel">the MSLvl predicate (if MS, then 1)</param>
        /// <param name="polarity">the polarity predicate - set strPol_ANY to skip polarity check</param>
        /// <param name="isSummaryOnly">whether return only summary</param>
        /// <returns>the scan data within the specified RT and mass ranges</returns>
        public RDAM_Scan RetrieveRange(ABFRtMzRangeSeries rtMzRangeSeries, IntensityCutoff intensityCutoff,
            ABFMsLevel msLevel, ABFMsPolarity polarity, bool isSummaryOnly)
        {
            RT_RANGE_SERIES rtRange = rtMzRangeSeries;

            uint msLvl;
            char pol;
            AbfToRdamParams(msLevel, polarity, out msLvl, out pol);
            // The whole series is used for the relative reference maximum, not each range on its
            // own.
            double cutoff = calcNewCutoff(intensityCutoff, rtRange, msLvl, pol);

            RDAM_Scan ret = rdamFunc.RetrieveRange_Raw(rtRange, cutoff, msLvl, pol, isSummaryOnly, false, true);

            return ret;
        }

        /// <summary>
        /// This maps the ABF level and polarity to RDAM parameters. MS1Only gives level 1 and every
        /// other level gives 0. Positive gives '+', Negative gives '-', and anything else gives
        /// '\0', which skips the polarity check.
        /// </summary>
        private void AbfToRdamParams(ABFMsLevel msLevel, ABFMsPolarity polarity, out uint msLvl, out char pol)
        {
            msLvl = 0;
            if (msLevel == ABFMsLevel.MS1Only)
            {
                msLvl = 1;
            }
            pol = '\0';

            switch (polarity)
            {
                case ABFMsPolarity.Positive: pol = '+'; break;
                case ABFMsPolarity.Negative: pol = '-'; break;
                default: pol = '\0'; break;
            }
        }
        private double calcNewCutoff(IntensityCutoff intensityCutoff, RT_RANGE_SERIES rtSeries, uint msLvl, char pol)
        {
            double cutoff = 0.0;
            switch (intensityCutoff.Type)
            {
                case CutoffValueType.Absolute:
                    cutoff = (double)intensityCutoff.Value;
                    break;
                case CutoffValueType.ND:
                    // ND uses a large negative value as the cutoff, so no intensity falls below it
                    // and every point passes.
                    cutoff = -9e+99;
                    break;
                case CutoffValueType.Relative:
                    // A relative cutoff must lie in [0,1]. Values outside that range throw
                    // ArgumentException before any data is read.
                    if ((double)intensityCutoff.Value < 0.0 ||
                        1.0 < (double)intensityCutoff.Value)
                    {
                        throw new ArgumentException("Relative cutoff value out of range [0,1]", "intensityCutoff");
                    }
                    else
                    {
                        // This first pass retrieves only the summary over the same ranges, level
                        // and polarity. It applies additionalAbsoluteCutoff, which can lower the
                        // maximum the relative fraction is taken from.
                        var bpc = rdamFunc.RetrieveRange_Raw(rtSeries,
                            intensityCutoff.additionalAbsoluteCutoff, msLvl, pol, true, false, true);
                        // The relative cutoff becomes an absolute one. For example, a maximum
                        // intensity of 2.0e6 and a value of 0.05 give a cutoff of 1.0e5.
                        cutoff = bpc.Summary.MaxIntensity * intensityCutoff.Value;
                    }
                    break;
            }
            return cutoff;
        }
    }//class ABFFunction

    /// <summary>Definition of collection of Functions for ABF interface (Read-Only)</summary>
    public class ABFFunctionCollection
    {
        /// <summary>constructor</summary>
        public ABFFunctionCollection() { }
        private RDAM_FunctionCollection rdamFuncs;

        /// <summary>cast operator for RDAM_FunctionCollection</summary>
        public static explicit operator ABFFunctionCollection(RDAM_FunctionCollection funcs)
        {
            return new ABFFunctionCollection() { rdamFuncs = funcs };
        }
        /// <summary>get the number of functions held by this collection</summary>
        public int Count
        {
            get { return rdamFuncs.Count; }
        }
        /// <summary>item to access each Function</summary>
        /// <param name="n">funciton number</param>
        public ABFFunction this[int n]
        {
            // A new wrapper is created on every access, so two reads of the same index give
            // distinct ABFFunction objects.
            get { return (ABFFunction)rdamFuncs[n]; }
        }
        /// <summary>get iterator</summary>
        /// <returns>enumurator</returns>
        public IEnumerator<ABFFunction> GetEnumerator()
        {
            // Count is re-read on each step, so the enumeration follows the current size of the
            // underlying collection.
            for (int n = 0; n < rdamFuncs.Count; n++)
            {
                yield return (ABFFunction)rdamFuncs[n];
            }
        }
    }
}
