using System.Collections.Generic;


namespace Telrarel.RDAM
{
    public class RDAM_ScanRaw : RDAM_Scan
    {
        internal RDAM_Function parentFunc;
		/// <summary>
		/// Builds an empty scan container; with summaryOnly the spectrum list stays null, so
		/// callers must not enumerate Scan in that mode.
		/// </summary>
		protected internal RDAM_ScanRaw(RDAM_Function fnc, bool summaryOnly) {
			this.parentFunc = fnc;
			this.SummaryOnly = summaryOnly;
			this.Scan = summaryOnly ? null : new List<RDAM_Spectrum>();
			Summary = new RDAM_DATA_RANGE();
			BasePeak = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
			TotalIon = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
		}
		/// <summary>
		/// Deep copy: each spectrum, the summary, both chromatograms and the spectrogram are
		/// rebuilt from src rather than shared.
		/// </summary>
		public RDAM_ScanRaw(RDAM_ScanRaw src) {
			this.parentFunc = src.parentFunc;
			// A summary-only scan has no spectrum list, and its copy has none either.
			this.Scan = src.SummaryOnly ? null : src.Scan.ConvertAll(spc => new RDAM_Spectrum(spc));
			this.SummaryOnly = src.SummaryOnly;
			this.Summary = new RDAM_DATA_RANGE(src.Summary);
			this.BasePeak = new RDAM_MassChro(src.BasePeak);
			this.TotalIon = new RDAM_MassChro(src.TotalIon);
			this.spectrogram = new RDAM_Spectrogram(src.spectrogram);
		}
		/// <summary>
		/// Copies only the spectra; summary, chromatograms and spectrogram start empty instead of
		/// coming from src.
		/// </summary>
		public RDAM_ScanRaw(RDAM_ScanRaw src, bool dummy) {
			// src information for this constructor is a minimum info
			this.parentFunc = src.parentFunc;
			// A summary-only scan has no spectrum list, and its copy has none either.
			this.Scan = src.SummaryOnly ? null : src.Scan.ConvertAll(spc => new RDAM_Spectrum(spc));
			this.SummaryOnly = src.SummaryOnly;
			this.Summary = new RDAM_DATA_RANGE();
			this.BasePeak = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
			this.TotalIon = new RDAM_MassChro(RDAM_MASSCHRO_TYPE.CHROMATOGRAM);
			this.spectrogram = new RDAM_Spectrogram(0.01); // for dummy minimum
		}
		public RDAM_ScanRaw() : this((RDAM_Function)null, false) {}
		/// <summary>
		/// Wraps one packed record as a spectrum before adding it to this scan.
		/// </summary>
		protected internal override void Add(VL_Data vd)
		{
			RDAM_Spectrum rs = new RDAM_Spectrum(vd);
			Add(rs);
		}
    }
}
