using System;
using System.Collections.Generic;

namespace Telrarel.RDAM
{
    /// <summary>
    /// A set of spectra with their summary, base-peak and total-ion chromatograms (rows of scan,
    /// RT in minutes, m/z and intensity). In summary-only mode the spectra are not kept.
    /// </summary>
    public abstract class RDAM_Scan
    {
        public List<RDAM_Spectrum> Scan { get; protected internal set; }
        public bool SummaryOnly { get; protected internal set; }
        public RDAM_DATA_RANGE Summary { get; protected internal set; }
        public RDAM_MassChro BasePeak { get; protected internal set; }
        public RDAM_MassChro TotalIon { get; protected internal set; }
        protected internal RDAM_Spectrogram spectrogram = new RDAM_Spectrogram();

        public void Add(RDAM_Spectrum spec)
        {
            if (!SummaryOnly) Scan.Add(spec);
            Summary.Add(spec);
            BasePeak.Add(spec.ScanNum, spec.RTmin, spec.BasePeakMz, spec.BasePeakInt);
            TotalIon.Add(spec.ScanNum, spec.RTmin, -1.0, spec.TIC);
        }

        protected internal virtual void Add(VL_Data vd)
        {
            Add(new RDAM_Spectrum(vd));
        }
    }

    /// <summary>
    /// A scan of processed spectra.
    /// </summary>
    public class RDAM_ScanProc : RDAM_Scan
    {
        public RDAM_ScanProc() : this(false) { }

        public RDAM_ScanProc(bool summaryOnly)
        {
            SummaryOnly = summaryOnly;
            Scan = summaryOnly ? null : new List<RDAM_Spectrum>();
            Summary = new RDAM_DATA_RANGE();
            BasePeak = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
            TotalIon = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
        }

        /// <summary>
        /// Up/down peak picking: keeps the local maxima of each spectrum of src (a peak stronger
        /// than the one before it and at least as strong as the one after it, in m/z order) as
        /// processed peaks of the given type.
        /// </summary>
        public RDAM_ScanProc(RDAM_Scan src, RDAM_PEAK_TYPE type)
            : this(false)
        {
            foreach (RDAM_Spectrum spec in src.Scan)
            {
                RDAM_PEAK_RAW[] p = spec.Spect;
                List<RDAM_PEAK_RAW> tops = new List<RDAM_PEAK_RAW>();
                for (int i = 0; i < p.Length; i++)
                {
                    if ((i == 0 || p[i - 1].SigInt < p[i].SigInt) && (i == p.Length - 1 || p[i].SigInt >= p[i + 1].SigInt))
                        tops.Add(p[i]);
                }
                RDAM_Spectrum picked = new RDAM_Spectrum(tops.Count, (int)spec.ScanNum, (int)spec.MsLevel, spec.Polarity, spec.RT);
                for (int i = 0; i < tops.Count; i++) picked.UpdateSpecElem(i, tops[i].Mz, tops[i].SigInt);
                picked.UpdateSpecElem_Complete();
                Add(new RDAM_SpectrumProc(picked, type));
            }
        }
    }
}
