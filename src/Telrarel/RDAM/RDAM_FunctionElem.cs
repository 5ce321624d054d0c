/*
 * Represents one acquisition function of a measurement: a function number, a type and a
 * description. It packs these three into a variable-length image, and regular expressions split
 * the description into scan-mode, segment/event and transition/compound fields. Spectra are
 * reached through rMes.caller, where VLS maps function and scan number or retention time to a file
 * position and RDS reads a spectrum there or continues sequentially. The many RetrieveRange_Raw
 * overloads fill in defaults and funnel into a few core methods. Those start an empty
 * RDAM_ScanRaw, filter each spectrum by MS level, polarity, m/z series and minimum intensity, and
 * add what is left. The TIC, BPC and XIC helpers are thin wrappers that return chromatogram lists
 * from such a query run in summary mode.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Linq;
using System.Text.RegularExpressions;

namespace Telrarel.RDAM
{
    /// <summary>
    /// Function class RDAM_FunctionElem
    /// </summary>
    public class RDAM_FunctionElem : RDAM_Function
    {
        /// <summary>
        /// Base byte length of the packed image; ToVLImage adds the description's UTF-8 byte count
        /// to it to size the VL_Data buffer.
        /// </summary>
        private const uint len_VDfix = 7; // length of the variable(V) data image 
                                          //          length of an integer is fixed to 4, description is for byte

        private int funcNo;
        private RDAM_FUNC_TYPE funcType;
        internal RDAM_FunctionSet FuncSet;
        internal RDAM_Measurement Mes;
        public override int FuncNo { get { return funcNo; } }
        public override RDAM_FUNC_TYPE FuncType { get { return funcType; } }
        public string Description { get; set; }

        /// <summary>
        /// A single element always reports exactly one function.
        /// </summary>
        public override int Count
        {
            get { return 1; }
        }
        /// <summary>
        /// Index passed to rMes.GetTransition and rMes.GetCompound; only the VL_Data constructor
        /// sets it, so elements built any other way keep -1.
        /// </summary>
        private int funcNdx = -1;

        /// <summary>
        /// A null description is stored as an empty string, so parseFunctionDesc returns early and
        /// ToVLImage can count its bytes without a null argument.
        /// </summary>
        public RDAM_FunctionElem(RDAM_Measurement rMes, int funcNo, RDAM_FUNC_TYPE tp, string desc)
        {
            this.rMes = rMes;
            this.funcNo = funcNo;
            this.funcType = tp;
            this.Description = (desc == null) ? "" : desc;
            this.parseFunctionDesc();
        }

        /// <summary>
        /// Produces a detached element: no measurement, function number -1, undefined type and an
        /// empty description, so every parsed field stays empty and IsMRM is false.
        /// </summary>
        internal RDAM_FunctionElem() : this(null, -1, RDAM_FUNC_TYPE.RDAM_UNDEFINED_FUNCTION, null)
        {
        }

        /// <summary>
        /// Constructor to read Function object from VL_Data
        /// </summary>
        /// <param name="rMes">RDAM_Measurement object</param>
        /// <param name="vd">VL_Data which contains the function</param>
        internal RDAM_FunctionElem(RDAM_Measurement rMes, VL_Data vd) : this(rMes, vd, -1)
        {
        }

        /// <summary>
        /// Constructor to read Function object from VL_Data
        /// </summary>
        /// <param name="rMes">RDAM_Measurement object</param>
        /// <param name="vd">VL_Data which contains the function</param>
        internal RDAM_FunctionElem(RDAM_Measurement rMes, VL_Data vd, int ndx)
        {
            // The argument-less unpack runs first; the three reads after it must stay in the order
            // ToVLImage packs them: function number, type as one byte, then description.
            vd.UnpackData();
            int fno; vd.UnpackData(out fno); funcNo = fno;
            // The type travels as a single byte in both directions, so only enum values from 0 to
            // 255 survive a round trip.
            byte ft; vd.UnpackData(out ft); funcType = (RDAM_FUNC_TYPE)ft;
            string desc; vd.UnpackData(out desc); Description = desc;
            this.rMes = rMes;
            this.funcNdx = ndx;
            // Parsing must follow the assignment of Description, because every derived MS/MRM
            // property is computed from it alone.
            this.parseFunctionDesc();
        }

        /// <summary>
        /// Convert Function object to Variable Length Data image
        /// </summary>
        /// <returns>VL_Data packed image of the object</returns>
        internal VL_Data ToVLImage()
        {
            // The buffer length counts encoded bytes, not characters: Description "AB" gives 7 + 2
            // = 9, while a single "é" also gives 9 because it takes two UTF-8 bytes.
            uint len_VDvar = (uint)(RDAM_FunctionElem.len_VDfix +
                Encoding.UTF8.GetByteCount(Description));
            VL_Data vd = new VL_Data(len_VDvar);
            vd.PackData(FuncNo);
            vd.PackData((byte)FuncType);
            vd.PackData(Description);
            return vd;
        }

        /// <summary>
        /// An element is its own current function, so callers that walk a function set can treat a
        /// lone element the same way.
        /// </summary>
        public override RDAM_Function GetCurrent()
        {
            return this;
        }

        /// <summary>
        /// These properties are set only by parseFunctionDesc; each is an empty string, and IsMRM
        /// is false, unless a pattern below fills it.
        /// </summary>
        public string MSScanType { get; private set; }
        public string MSScanMode { get; private set; }
        public string MSPolarity { get; private set; }

        public string MRMTransitionQ1 { get; private set; }
        public string MRMTransitionQ3 { get; private set; }
        public string MRMTransitionStartTime { get; private set; }
        public string MRMCompoundID { get; private set; }
        public string MRMCompoundType { get; private set; }
        public string MRMCompoundISTDgroup { get; private set; }
        public string MRMCompoundRT { get; private set; }
        public string MSSegment { get; private set; }
        public string MSEvent { get; private set; }
        public bool IsMRM { get; private set; }


        /// <summary>
        /// Clears every derived field first, so a description that matches nothing never leaves
        /// stale values from an earlier parse. The patterns are then tried in a fixed order, and
        /// most branches return as soon as one family of patterns has matched.
        /// </summary>
        private void parseFunctionDesc()
        {
            MSScanType = MSScanMode = MSPolarity = MRMTransitionQ1 = MRMTransitionQ3 = "";
            MRMCompoundID = MRMCompoundType = MRMCompoundISTDgroup = MRMCompoundRT = "";
            MSSegment = MSEvent = "";
            MRMTransitionStartTime = "";
            IsMRM = false;

            if (this.Description == null || this.Description == "")
            {
                return;
            }
            // Lazy groups stop at the first ';'. For "AB::MS_Fixed: Mode=SIM; Type=Fixed;
            // Polarity=Positive;" the result is mode "SIM", type "Fixed" and polarity "Positive".
            Regex r0 = new Regex("^AB::MS.* Mode=(.*?); Type=(.*?); Polarity=(.*?);");
            Regex r1 = new Regex("^AB::MS_Fixed:.* Transition=(.*?)-(.*?);");
            Regex r2 = new Regex("^AB::MS_Fixed:.* CompoundID=(.*?);");
            Regex r3 = new Regex("^SZLC::MS.* Seg=(.*?); Event=(.*?);");
            Regex r4 = new Regex("^SZLC::MRM: Seg=(.*?); Event=(.*?); Transition=(.*?)-(.*?);");
            Regex r5 = new Regex("^SZLC::MRM:.* CompoundID=(.*?); CpdTp=(.*?); CpdISgrp=(.*?); CpdRT=(.*?);");

            // The fallbacks r6 and r7 use greedy groups and no semicolons. For "SZLC::MS: Seg=1
            // Event=2" the result is segment "1" and event "2", because r3 fails there for lack of
            // "; Event=".
            Regex r6 = new Regex("^SZLC::MS.* Seg=(.*) Event=(.*)");
            Regex r7 = new Regex("^SZLC::MRM: Seg=(.*) Event=(.*) Transition=(.*)-(.*)");

            Regex r8 = new Regex("^AGMH::MRM: Transition=(.*?)-(.*?); StTm=(.*?); Cpd=(.*?);");
            // The compound part is optional. Group 5 wraps it and group 6 holds the compound ID,
            // which is an empty string when the part is absent.
            Regex r10 = new Regex("^TR::SRM: Transition=(.*?)-(.*?); Event=(.*?); Segment=(.*?);( Cpd=(.*?);)?");

            Match m0 = r0.Match(this.Description);
            if (m0.Success)
            {
                this.MSScanMode = m0.Groups[1].Value;
                this.MSScanType = m0.Groups[2].Value;
                this.MSPolarity = m0.Groups[3].Value;
            }

            Match m1 = r1.Match(this.Description);
            Match m2 = r2.Match(this.Description);
            // For AB fixed-mode descriptions, either the transition or the compound pattern ends
            // the parse. IsMRM is set only when a Q1-Q3 transition was found, not for a compound
            // ID alone.
            if (m1.Success || m2.Success)
            {
                if (m1.Success)
                {
                    this.MRMTransitionQ1 = m1.Groups[1].Value;
                    this.MRMTransitionQ3 = m1.Groups[2].Value;
                    this.IsMRM = true;
                }
                if (m2.Success)
                {
                    this.MRMCompoundID = m2.Groups[1].Value;
                }
                return;
            }
            // An AB::MS description with no fixed-mode transition or compound keeps only mode,
            // type and polarity.
            if (m0.Success) return;

            // The semicolon-delimited SZLC::MS form is tried before the greedy r6 fallback. A
            // description such as "SZLC::MRM: ..." cannot match here, because r3 needs "MS" right
            // after "SZLC::".
            Match m3 = r3.Match(this.Description);
            if (m3.Success)
            {
                this.MSSegment = m3.Groups[1].Value;
                this.MSEvent = m3.Groups[2].Value;
                return;
            }

            // m1 is reused for the SZLC MRM transition pattern. Segment, event and transition come
            // from r4, and the compound fields come from r5.
            m1 = r4.Match(this.Description);
            Match m5 = r5.Match(this.Description);
            if (m1.Success || m5.Success)
            {
                if (m1.Success)
                {
                    this.MSSegment = m1.Groups[1].Value;
                    this.MSEvent = m1.Groups[2].Value;
                    this.MRMTransitionQ1 = m1.Groups[3].Value;
                    this.MRMTransitionQ3 = m1.Groups[4].Value;
                    this.IsMRM = true;
                }
                if (m5.Success)
                {
                    this.MRMCompoundID = m5.Groups[1].Value;
                    this.MRMCompoundType = m5.Groups[2].Value;
                    this.MRMCompoundISTDgroup = m5.Groups[3].Value;
                    this.MRMCompoundRT = m5.Groups[4].Value;
                }
                return;
            }

            // This greedy fallback is reached only when no semicolon-form SZLC pattern matched.
            m3 = r6.Match(this.Description);
            if (m3.Success)
            {
                this.MSSegment = m3.Groups[1].Value;
                this.MSEvent = m3.Groups[2].Value;
                return;
            }

            m1 = r7.Match(this.Description);
            if (m1.Success)
            {
                this.MSSegment = m1.Groups[1].Value;
                this.MSEvent = m1.Groups[2].Value;
                this.MRMTransitionQ1 = m1.Groups[3].Value;
                this.MRMTransitionQ3 = m1.Groups[4].Value;
                this.IsMRM = true;
                return;
            }

            // The AGMH and TR branches do not return early. Their anchored prefixes differ, so at
            // most one of them can match a given description.
            Match m8 = r8.Match(this.Description);
            if (m8.Success)
            {
                this.IsMRM = true;
                this.MRMTransitionQ1 = m8.Groups[1].Value;
                this.MRMTransitionQ3 = m8.Groups[2].Value;
                this.MRMTransitionStartTime = m8.Groups[3].Value;
                this.MRMCompoundID = m8.Groups[4].Value;
            }

            Match m9 = r10.Match(this.Description);
            if (m9.Success)
            {
                this.IsMRM = true;
                this.MRMTransitionQ1 = m9.Groups[1].Value;
                this.MRMTransitionQ3 = m9.Groups[2].Value;
                this.MSEvent = m9.Groups[3].Value;
                this.MSSegment = m9.Groups[4].Value;
                this.MRMCompoundID = m9.Groups[6].Value;
            }

            return;
        }

        /// <summary>
        /// Looks up by funcNdx, not by FuncNo, so the result depends on the index supplied when the
        /// element was read from VL_Data.
        /// </summary>
        public double[] GetTransition()
        {
            return rMes.GetTransition(funcNdx);
        }
        public string GetCompound()
        {
            return rMes.GetCompound(funcNdx);
        }

        /// <api>
        public List<double[]> Get_TIC()
        {
            // The int constant 0 with a char argument binds to the (uint, char) overload: all MS
            // levels and both polarities.
            return Get_TIC(0, '\0');
        }
        public List<double[]> Get_TIC(MsPolarity polarity)
        {
            return Get_TIC(0, polarity);
        }
        public List<double[]> Get_TIC(int msLevel, MsPolarity polarity)
        {
            // Any polarity other than Positive or Negative, such as NC, becomes '\0', which
            // disables the polarity filter.
            switch (polarity)
            {
                case MsPolarity.Positive:
                    return Get_TIC((uint)msLevel, '+');
                case MsPolarity.Negative:
                    return Get_TIC((uint)msLevel, '-');
                default:
                    return Get_TIC((uint)msLevel, '\0');
            }
        }
        /// <summary>
        /// return certain mass chromatogram specified by msLevel and polarity
        /// </summary>
        /// <param name="msLevel"> 0 can be specified to all levels</param>
        /// <param name="polarity">+ may include (+)ve '-', or '\0'</param>
        /// <returns></returns>
        public List<double[]> Get_TIC(uint msLevel, char polarity)
        {
            // Resolves through the (uint, char, bool, bool) overload to a full-function read with
            // no m/z limit and minInt 0. It runs in summary mode and includes spectra that end
            // with no peaks, so every matching scan can contribute to the total-ion trace.
            return this.RetrieveRange_Raw(msLevel, polarity, true, true).TotalIon.MassChro;
        }

        public List<double[]> Get_BPC()
        {
            return Get_BPC(0, '\0');
        }
        public List<double[]> Get_BPC(MsPolarity polarity)
        {
            return Get_BPC(0, polarity);
        }
        public List<double[]> Get_BPC(int msLevel, MsPolarity polarity)
        {
            switch (polarity)
            {
                case MsPolarity.Positive:
                    return Get_BPC((uint)msLevel, '+');
                case MsPolarity.Negative:
                    return Get_BPC((uint)msLevel, '-');
                default:
                    return Get_BPC((uint)msLevel, '\0');
            }
        }
        public List<double[]> Get_BPC(uint msLevel, char polarity)
        {
            // Same query as Get_TIC, but returns the base-peak chromatogram of the result.
            return this.RetrieveRange_Raw(msLevel, polarity, true, true).BasePeak.MassChro;
        }

        public List<double[]> Get_XIC(double mz, double tolerance)
        {
            return Get_XIC(mz, tolerance, 0, '\0');
        }
        public List<double[]> Get_XIC(double mz, double tolerance, MsPolarity polarity)
        {
            return Get_XIC(mz, tolerance, 0, polarity);
        }
        public List<double[]> Get_XIC(double mz, double tolerance, int msLevel, MsPolarity polarity)
        {
            switch (polarity)
            {
                case MsPolarity.Positive:
                    return Get_XIC(mz, tolerance, (uint)msLevel, '+');
                case MsPolarity.Negative:
                    return Get_XIC(mz, tolerance, (uint)msLevel, '-');
                default:
                    return Get_XIC(mz, tolerance, (uint)msLevel, '\0');
            }
        }
        /// <summary>
        /// Extract the range specified by tolerance and return XIC
        /// </summary>
        /// <param name="mz"></param>
        /// <param name="tolerance"></param>
        /// <param name="msLevel"></param>
        /// <param name="polarity"></param>
        /// <returns></returns>
        public List<double[]> Get_XIC(double mz, double tolerance, uint msLevel, char polarity)
        {
            // The tolerance is the full width of the window, centered on mz. For example, mz 500
            // with tolerance 0.2 gives 499.9 to 500.1.
            MZ_RANGE mzRng = new MZ_RANGE(mz - 0.5 * tolerance, mz + 0.5 * tolerance);
            // Each spectrum is cut to the window and the base-peak chromatogram is returned, so
            // every point is the strongest peak inside the window rather than a sum over it.
            return this.RetrieveRange_Raw(mzRng, msLevel, polarity, true, true).BasePeak.MassChro;
        }

        /// <summary>
        /// Returns the spectrum(List&lt;double[]>) specified by scanNum
        /// where double[] consists of mz, Intensity
        /// Note that the first line contains base-peak m/z[0] and intensity[1]
        /// and the second line contains -1[0] and TIC[1], otherwise normal peaks are stacked
        /// </summary>
        /// <param name="scanNum"></param>
        /// <returns></returns>
        public List<double[]> Get_Spectrum(uint scanNum)
        {
            return Get_Spectrum(scanNum, MsPolarity.NC);
        }
        public List<double[]> Get_Spectrum(uint scanNum, MsPolarity polarity)
        {
            // A null spectrum (scan 0 or no index entry) skips the polarity check and yields an
            // empty list.
            RDAM_Spectrum spec = this.RetrieveScan_Raw(scanNum);
            // Only Positive and Negative are checked, and a mismatch throws. NC and any other
            // value accept the scan as it is.
            switch (polarity)
            {
                case MsPolarity.Positive:
                    if (spec != null && spec.Polarity != '+')
                    {
                        throw (new ArgumentException("Specified scanNum (" + (scanNum) + ") does not match the specifed polarity (+)"));
                    }
                    break;
                case MsPolarity.Negative:
                    if (spec != null && spec.Polarity != '-')
                    {
                        throw (new ArgumentException("Specified scanNum (" + (scanNum) + ") does not match the specifed polarity (-)"));
                    }
                    break;
            }
            List<double[]> lM = new List<double[]>();
            if (spec != null)
            {
                // A spectrum with three peaks yields five rows: the base-peak row, the (-1, TIC)
                // row, then the three peaks in the spectrum's own order.
                lM.Add(new double[] { spec.BasePeakMz, spec.BasePeakInt });
                lM.Add(new double[] { -1.0, spec.TIC });
                foreach (RDAM_PEAK_RAW rp in spec.spect)
                {
                    lM.Add(new double[] { rp.Mz, rp.SigInt });
                }
            }
            return lM;
        }

        /// <summary>
        /// Every retention-time and scan conversion below is delegated to the VLS index, scoped by
        /// this function's FuncNo.
        /// </summary>
        public uint? RT2Scan(TimeSpan rt)
        {
            return this.rMes.caller.VLS.RT2Scan(FuncNo, rt);
        }
        public uint? RT2Scan(double RTmin)
        {
            return this.rMes.caller.VLS.RT2Scan(FuncNo, RTmin);
        }
        public uint? RT2Scan(TimeSpan rt, uint msLevel, char polarity)
        {
            return this.rMes.caller.VLS.RT2Scan(FuncNo, rt, msLevel, polarity);
        }
        public uint? RT2Scan(double RTmin, uint msLevel, char polarity)
        {
            return this.rMes.caller.VLS.RT2Scan(FuncNo, RTmin, msLevel, polarity);
        }
        public TimeSpan? Scan2RT(uint scanNum)
        {
            return this.rMes.caller.VLS.Scan2RT(FuncNo, scanNum);
        }
        public double? Scan2RTmin(uint scanNum)
        {
            return this.rMes.caller.VLS.Scan2RTmin(FuncNo, scanNum);
        }
        /// </api>
        /// 
        /// <api comment="Raw API">
        public RDAM_Spectrum RetrieveScan_Raw(uint scanNum)
        {
            // Scan number 0 is treated as no scan and returns null without consulting the index.
            if (scanNum == 0)
            {
                return null;
            }
            VLS_Ent vsEnt = rMes.caller.VLS.GetVLSent(FuncNo, scanNum);
            RDAM_Spectrum specRaw = null;
            if (vsEnt != null)
            {
                // The index entry supplies only a file position; RDS decodes the spectrum stored
                // there.
                specRaw = rMes.caller.RDS.ReadSpec((vsEnt).FPos);
            }
            return specRaw;
        }

        /// <summary>
        /// Each shorter overload fills in false for the options it lacks: includeZero, then
        /// isRangeExcluded and the flexible MS-level/polarity check.
        /// </summary>
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel,
            char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, mzRng, minInt, msLevel, polarity, summaryOnly, false);
        }
        /// <summary>
        /// Returns RDAM_Scan object which contains a list of spectra object: RDAM_Spectrum.
        /// </summary>
        /// <param name="tmRng"></param>
        /// <param name="mzRng"></param>
        /// <param name="minInt"></param>
        /// <param name="msLevel"></param>
        /// <param name="polarity"></param>
        /// <param name="includeZero"></param>
        /// <returns></returns>
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel, 
            char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(tmRng, mzRng, minInt, msLevel, polarity,summaryOnly, includeZero, false, false);
        }
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel,
            char polarity, bool summaryOnly, bool includeZero, bool isRangeExcluded, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // Without a time range, the whole function is scanned with the same options.
            if (tmRng == null)
            {
                return RetrieveRange_Raw(mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, isRangeExcluded,
                    isFlexibleCheckOfMsLevelPolarity);
            }

            // Results from one or more time windows accumulate into this single scan object, which
            // is passed through each sub-read and returned.
            RDAM_Scan scanDataToBeRetrieved = new RDAM_ScanRaw(this, summaryOnly);
            if (isRangeExcluded)
            {
                // Excluded mode reads the two windows outside tmRng. For tmRng 2 to 5 min, these
                // are 0 to 2 min and 5 min to infinity. Because isRangeExcluded is also passed on,
                // the m/z range is inverted as well.
                RT_RANGE tmRng1 = new RT_RANGE(0, tmRng.Min.TotalMinutes);
                scanDataToBeRetrieved = retrieveRangeRawSub(scanDataToBeRetrieved, tmRng1, mzRng, minInt, msLevel,
                    polarity, summaryOnly, includeZero, isRangeExcluded, isFlexibleCheckOfMsLevelPolarity);
                tmRng1 = new RT_RANGE(tmRng.Max.TotalMinutes, double.PositiveInfinity);
                scanDataToBeRetrieved = retrieveRangeRawSub(scanDataToBeRetrieved, tmRng1, mzRng, minInt, msLevel,
                    polarity, summaryOnly, includeZero, isRangeExcluded, isFlexibleCheckOfMsLevelPolarity);

            }
            else
            {
                scanDataToBeRetrieved = retrieveRangeRawSub(scanDataToBeRetrieved, tmRng, mzRng, minInt, msLevel,
                    polarity, summaryOnly, includeZero, isRangeExcluded, isFlexibleCheckOfMsLevelPolarity);
            }
            return scanDataToBeRetrieved;
        }

        /// <summary>
        /// Wraps the single m/z range in a series carrying the include or exclude option, then
        /// delegates to the series-based read.
        /// </summary>
        private RDAM_Scan retrieveRangeRawSub(RDAM_Scan scanDataToBeRetrieved, RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, uint msLevel, 
            char polarity, bool summaryOnly, bool includeZero, bool isRangeExcluded, bool isFlexibleCheckOfMsLevelPolarity)
        {
            MZ_RANGE_SERIES mzSeries = new MZ_RANGE_SERIES(mzRng, isRangeExcluded ? RDAM_RangeOpt_InEx.RDAM_RANGEOPT_EXCLUDED 
                : RDAM_RangeOpt_InEx.RDAM_RANGEOPT_INCLUDED);
            return retrieveRangeRawSub(scanDataToBeRetrieved, tmRng, mzSeries, minInt, msLevel,
                polarity, summaryOnly, includeZero, isFlexibleCheckOfMsLevelPolarity);
        }

        private RDAM_Scan retrieveRangeRawSub(RDAM_Scan scanDataToBeRetrieved, RT_RANGE tmRng, MZ_RANGE_SERIES mzSeries, double minInt, uint msLevel,
            char polarity, bool summaryOnly, bool includeZero, bool isFlexibleCheckOfMsLevelPolarity)
        {
            // The reader is positioned at the first matching entry at or after Min, or at the
            // function's last entry when Min is past it. ReadScan(true) then continues
            // sequentially from that position.
            VLS_Ent vsEnt = rMes.caller.VLS.FindVLSent(FuncNo, tmRng.Min, msLevel, polarity);
            // A null entry means nothing is indexed for this function, level and polarity from Min
            // onward, so the accumulator comes back unchanged.
            if (vsEnt != null)
            {
                RDAM_Spectrum spec = rMes.caller.RDS.ReadSpec((vsEnt).FPos);
                // If the positioned spectrum already lies past Max, no spectrum in the window
                // exists, and the sequential read is skipped.
                if (spec.RT.CompareTo(tmRng.Max) > 0)
                {
                    return scanDataToBeRetrieved;
                }
                // Only this positioned spectrum gets the Min test, since it can lie before Min
                // under the positioning rule above. The loop below tests only Max.
                if (spec.RT.CompareTo(tmRng.Min) >= 0)
                    retrieveSpectrumRangeFromSpectrum(scanDataToBeRetrieved, spec, mzSeries, minInt,
                        msLevel, polarity, includeZero, isFlexibleCheckOfMsLevelPolarity);
                foreach (RDAM_Spectrum spec1 in rMes.caller.RDS.ReadScan(true))
                {
                    // The read stops at the first spectrum later than Max, so spectra after it are
                    // never read or filtered.
                    if (spec1.RT.CompareTo(tmRng.Max) > 0)
                    {
                        break;
                    }
                    retrieveSpectrumRangeFromSpectrum(scanDataToBeRetrieved, spec1, mzSeries, minInt,
                        msLevel, polarity, includeZero, isFlexibleCheckOfMsLevelPolarity);
                }
            }
            return scanDataToBeRetrieved;
        }

        /// <summary>
        /// A null series or a whole selection reads the entire function through the m/z overload
        /// with a null range. A none selection returns an empty scan. Otherwise each box adds the
        /// spectra of its own time range, filtered by its own m/z series.
        /// </summary>
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE_SERIES rtSeries, double minInt, uint msLevel,
            char polarity, bool summaryOnly, bool includeZero, bool isFlexibleCheckOfMsLevelPolarity)
        {
            if (rtSeries == null || rtSeries.IsSelectedWhole)
            {
                return RetrieveRange_Raw(null, minInt, msLevel, polarity, summaryOnly, includeZero, false, 
                    isFlexibleCheckOfMsLevelPolarity);
            }
            RDAM_Scan scanDataToBeRetrieved = new RDAM_ScanRaw(this, summaryOnly);
            if (rtSeries.IsSelectedNone)
            {
                return scanDataToBeRetrieved;
            }
            foreach (RT_RANGE_BOX rBox in rtSeries)
            {
                scanDataToBeRetrieved = retrieveRangeRawSub(scanDataToBeRetrieved, rBox.RtRange, rBox.MzSeries, minInt, msLevel,
                    polarity, summaryOnly, includeZero, isFlexibleCheckOfMsLevelPolarity);
            }
            return scanDataToBeRetrieved;
        }

        /// <summary>
        /// Rejected spectra return null and are not added. In strict mode, a requested msLevel or
        /// polarity must equal the spectrum's value, with 0 or '\0' as a wildcard on the request
        /// side. Flexible mode also lets a spectrum whose own level or polarity is 0 pass. For
        /// example, a request for level 2 rejects a level-0 spectrum in strict mode but accepts it
        /// in flexible mode.
        /// </summary>
        private RDAM_Spectrum retrieveSpectrumRangeFromSpectrum(RDAM_Scan scanDataToBeRetrieved, RDAM_Spectrum spect, MZ_RANGE_SERIES mzSeries, 
            double minInt, uint msLevel,
            char polarity, bool includeZero, bool isFlexibleCheckOfMsLevelPolarity)
        {
            if (isFlexibleCheckOfMsLevelPolarity) 
            {
                if (msLevel != 0 && spect.MsLevel != 0 && spect.MsLevel != msLevel)
                {
                    return null;
                }
                if (polarity != 0 && spect.Polarity != 0 && spect.Polarity != polarity)
                {
                    return null;
                }
            }
            else
            {
                if (msLevel != 0 && spect.MsLevel != msLevel)
                { // msLevel==0 matches all
                    return null;
                }
                if (polarity != '\0' && spect.Polarity != polarity)
                { // polaritiy='\0' matches all
                    return null;
                }
            }
            // RestrictRange applies the m/z series and the intensity floor. A null result means
            // nothing is added.
            RDAM_Spectrum spect1 = spect.RestrictRange(mzSeries, minInt);
            if (spect1 != null)
            {
                // With includeZero, a spectrum left with no peaks is still added, so it keeps its
                // place in the scan list.
                if (includeZero || spect1.NumPeaks > 0)
                {
                    scanDataToBeRetrieved.Add(spect1);
                }
            }
            return spect1;
        }

        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, double minInt, bool summaryOnly)
        {
            // Unlike the other shorthand overloads, this one fixes msLevel to 1, not 0, while
            // polarity stays unfiltered.
            return RetrieveRange_Raw(tmRng, mzRng, minInt, 1, '\0', summaryOnly);
        }

        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, minInt, msLevel, polarity, summaryOnly, false);
        }
        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(mzRng, minInt, msLevel, polarity, summaryOnly, includeZero, false, false);
        }

        /// <summary>
        /// Reads the whole function in one sequential pass. The reset must come before ReadScan so
        /// that the read starts at this function's first spectrum.
        /// </summary>
        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, uint msLevel, char polarity, bool summaryOnly, 
            bool includeZero, bool isRangeExcluded, bool isFlexibleCheckOfMsLevelPolarity)
        {
            RDAM_ScanRaw scanDataToBeRetrieved = new RDAM_ScanRaw(this, summaryOnly);
            this.rMes.caller.RDS.ReadScan_Reset(FuncNo);
            MZ_RANGE_SERIES mzSeries = new MZ_RANGE_SERIES(mzRng, isRangeExcluded ? RDAM_RangeOpt_InEx.RDAM_RANGEOPT_EXCLUDED 
                : RDAM_RangeOpt_InEx.RDAM_RANGEOPT_INCLUDED);
            foreach (RDAM_Spectrum spec in this.rMes.caller.RDS.ReadScan())
            {
                this.retrieveSpectrumRangeFromSpectrum(scanDataToBeRetrieved, spec, mzSeries, minInt, msLevel, 
                    polarity, includeZero, isFlexibleCheckOfMsLevelPolarity);
            }
            return scanDataToBeRetrieved;
        }

        /// <summary>
        /// Shorthand overloads: any omitted minInt or msLevel defaults to 0 and any omitted
        /// polarity to '\0', meaning no filter.
        /// </summary>
        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, double minInt, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, minInt, 0, '\0', summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, mzRng, 0, msLevel, polarity, summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, null, minInt, msLevel, polarity, summaryOnly);
        }

        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(mzRng, 0, msLevel, polarity, summaryOnly, includeZero);
        }
        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, 0, msLevel, polarity, summaryOnly);
        }
        /// <summary>
        /// The cast to MZ_RANGE selects the m/z overload; a bare null would not pick it out from
        /// the RT_RANGE overloads.
        /// </summary>
        public RDAM_Scan RetrieveRange_Raw(double minInt, uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, minInt, msLevel, polarity, summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(uint msLevel, char polarity, bool summaryOnly, bool includeZero)
        {
            return RetrieveRange_Raw(null, 0, msLevel, polarity, summaryOnly, includeZero);
        }
        public RDAM_Scan RetrieveRange_Raw(uint msLevel, char polarity, bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, 0, msLevel, polarity, summaryOnly);
        }

        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, mzRng, 0, 0, '\0', summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, double minInt, bool summaryOnly)
        {
            return RetrieveRange_Raw(tmRng, null, minInt, 0, '\0', summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng, bool summaryOnly)
        {
            return RetrieveRange_Raw(mzRng, 0, 0, '\0', summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(double minInt, bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, minInt, 0, '\0', summaryOnly);
        }
        public RDAM_Scan RetrieveRange_Raw(bool summaryOnly)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, 0, 0, '\0', summaryOnly);
        }

        /// <summary>
        /// These two go through the overload that fixes msLevel to 1, so they return only level-1
        /// spectra. RetrieveRange_Raw(mzRng) and RetrieveRange_Raw(minInt) use level 0 and return
        /// all levels.
        /// </summary>
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, MZ_RANGE mzRng)
        {
            return RetrieveRange_Raw(tmRng, mzRng, 0, false);
        }
        public RDAM_Scan RetrieveRange_Raw(RT_RANGE tmRng, double minInt)
        {
            return RetrieveRange_Raw(tmRng, null, minInt, false);
        }
        public RDAM_Scan RetrieveRange_Raw(MZ_RANGE mzRng)
        {
            return RetrieveRange_Raw(mzRng, 0, false);
        }
        public RDAM_Scan RetrieveRange_Raw(double minInt)
        {
            return RetrieveRange_Raw((MZ_RANGE)null, minInt, false);
        }

        /// <summary>
        /// return the number of acquired scans, equivalent with scanNum-obj::max
        /// </summary>
        /// <returns></returns>
        public int GetScanCount()
        {
            // Returns the largest scan number indexed for this function, which equals the scan
            // count only when numbering runs from 1 without gaps. If the index holds no entry for
            // this function, LINQ's Max on the empty sequence throws InvalidOperationException.
            uint maxScanNum = rMes.caller.VLS.GetLoop().Where(x => x.FuncNo == funcNo).Max(x => x.ScanNum);
            return (int)maxScanNum;
        }

        /// <summary>
        /// return  RDAM_ScanRaw object, that contains RDAM_Spectrum
        /// together with RDAM_Chromatogram object
        /// </summary>
        /// <param name="funcNo"></param>
        /// <returns></returns>
        public RDAM_Scan WholeRawSummary(int funcNo)
        {
            return RetrieveRange_Raw(true);
        }
        /// <summary>
        /// return  RDAM_ScanRaw object, that contains RDAM_Spectrum
        /// together with RDAM_Chromatogram object
        /// </summary>
        /// <returns></returns>
        public RDAM_Scan WholeRawSummary()
        {
            // Summary of the whole function at all levels and polarities, with minInt 0, and
            // without spectra that end with no peaks.
            return RetrieveRange_Raw(true);
        }


        /// <summary>
        /// return all the spectra contained in the function.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<RDAM_Spectrum> RetrieveAllScans_Raw()
        {
            // Because this is an iterator, the reset and every read happen only when enumeration
            // begins, not when the method is called.
            rMes.caller.RDS.ReadScan_Reset(FuncNo);
            foreach(RDAM_Spectrum rs in rMes.caller.RDS.ReadScan())
            {
                yield return rs;
            }
        }
    }
}
