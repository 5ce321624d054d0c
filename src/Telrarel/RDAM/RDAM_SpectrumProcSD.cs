using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrarel.RDAM
{
    /// <summary>
    /// a spot data that holds features information
    /// </summary>
    public class RDAM_SpectrumProcSD : RDAM_SpectrumProc
    {
        /// <summary>
        /// Bytes per packed spot record; keep it equal to the fields packed in ToVLImage.
        /// </summary>
        private const int ne_imgSpcU = 61;
        /// <summary>
        /// The header record holds only the 4-byte spot count.
        /// </summary>
        private const int ne_imgHdr = 4;
        /// <summary>
        /// the number of spots
        /// </summary>
        public override UInt32 NumPeaks { get { return (uint)spect.Count; } }
        /// <summary>
        /// the spot information list. Member of the list is RDAM_PEAK_PROC_SD
        /// </summary>
        public new List<RDAM_PEAK_PROC_SD> Spect { get { return spect; } }
        /// <summary>
        /// Hides the base array; spots live in this list and base-class code does not see them.
        /// </summary>
        internal new List<RDAM_PEAK_PROC_SD> spect = new List<RDAM_PEAK_PROC_SD>();
        internal RDAM_SpectrumProcSD()
            : base()
        {
        }
        /// <summary>
        /// Reads only the expected spot count; the spots follow as separate records through
        /// Add(VL_Data).
        /// </summary>
        internal RDAM_SpectrumProcSD(VL_Data vd)
            : base()
        {
            vd.UnpackData();
            uint v_uint;
            vd.UnpackData(out v_uint);
            numPeak_check = v_uint;
        }
        uint numPeak_check;
        /// <summary>
        /// Yields the header record first, then one record per spot; a reader must consume them in
        /// that order.
        /// </summary>
        internal new IEnumerable<VL_Data> ToVLImage()
        {
            VL_Data vd = new VL_Data(ne_imgHdr);
            vd.PackData(NumPeaks);
            yield return vd;
            foreach (RDAM_PEAK_PROC_SD pps in spect)
            {
                vd = new VL_Data(ne_imgSpcU);
                vd.PackData(pps.SpotID);
                vd.PackData(pps.integRT);
                vd.PackData(pps.integMZ);
                vd.PackData(pps.integSigInt);
                vd.PackData(pps.topRT);
                vd.PackData(pps.topMZ);
                vd.PackData(pps.topSigInt);
                vd.PackData(pps.rngRTlo);
                vd.PackData(pps.rngRThi);
                vd.PackData(pps.rngMZlo);
                vd.PackData(pps.rngMZhi);
                vd.PackData(pps.numPeaks);
                vd.PackData(pps.linkedMS2scan);
                vd.PackData(pps.precMZ);
                vd.PackData((byte)pps.Type);
                yield return vd;
            }
        }
        /// <summary>
        /// add a spot entry
        /// </summary>
        /// <param name="mzRng">the range of m/z</param>
        /// <param name="rtRng">the range of retention time</param>
        /// <param name="numPeaks">the number of peaks</param>
        /// <param name="topMZ">the top peak's m/z</param>
        /// <param name="topRT">the top peak's retention time</param>
        /// <param name="topInt">the top peak's quantitation level (typically the intensity)</param>
        /// <param name="integMZ">the weighted (integrated) m/z</param>
        /// <param name="integRT">the weighted retention time</param>
        /// <param name="integInt">the integrated (or weighted) quantitation level</param>
        /// <param name="scanNum_MS2">1-based scan number of linked MS2 data</param>
        /// <param name="precMZ">precursor m/z</param>
        /// <param name="type">type of spot data type</param>
        public void Add(
            MZ_RANGE mzRng,
            RT_RANGE rtRng,
            uint numPeaks,
            double topMZ,
            double topRT,
            double topInt,
            double integMZ,
            double integRT,
            double integInt,
            uint scanNum_MS2,
            double precMZ,
            RDAM_PEAK_TYPE type)
        {
            // Each call consumes one shared spot ID; RT range bounds are stored in minutes.
            spect.Add(new RDAM_PEAK_PROC_SD(NextSpotID,
                (float)integRT,
                (float)integMZ,
                (float)integInt,
                (float)topRT,
                (float)topMZ,
                (float)topInt,
                (float)rtRng.ToMinutes().Min,
                (float)rtRng.ToMinutes().Max,
                (float)mzRng.Min,
                (float)mzRng.Max,
                numPeaks,
                scanNum_MS2,
                (float)precMZ,
                type));
        }
        /// <summary>
        /// add a spot entry read from a binary record
        /// </summary>
        /// <param name="vd">the binary record</param>
        public void Add(VL_Data vd)
        {
            // Refuses more spots than the header announced.
            if (spect.Count >= numPeak_check)
                throw new Exception("Numbe of peaks exceeds");
            RDAM_PEAK_PROC_SD ps = new RDAM_PEAK_PROC_SD(0);
            // Skips the record header; fields are read in the order ToVLImage packs them.
            vd.UnpackData();
            vd.UnpackData(out ps.SpotID);
            vd.UnpackData(out ps.integRT);
            vd.UnpackData(out ps.integMZ);
            vd.UnpackData(out ps.integSigInt);
            vd.UnpackData(out ps.topRT);
            vd.UnpackData(out ps.topMZ);
            vd.UnpackData(out ps.topSigInt);
            vd.UnpackData(out ps.rngRTlo);
            vd.UnpackData(out ps.rngRThi);
            vd.UnpackData(out ps.rngMZlo);
            vd.UnpackData(out ps.rngMZhi);
            vd.UnpackData(out ps.numPeaks);
            vd.UnpackData(out ps.linkedMS2scan);
            vd.UnpackData(out ps.precMZ);
            byte v_byte;
            vd.UnpackData(out v_byte);
            ps.Type = (RDAM_PEAK_TYPE)v_byte;

            spect.Add(ps);
        }
    }
}
