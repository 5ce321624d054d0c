/*
 * Builds processed data from the last measurement of an RDAM file and stores it back into that
 * file's PDS area. Each routine opens the file, reads the measurement and writes its results
 * before the file access is disposed. One path keeps raw signals above a fraction of the strongest
 * intensity and peak-picks them; another runs a peak detection around the precursor m/z of every
 * MS/MS spectrum that has one. The combined routine writes both results inside one
 * Write_Start/Write_Complete sequence. DEBUG only adds console output.
 */
namespace Telrarel.RDAM
{
    using System;

    /// <summary>subsidiary proram: making a custumized data</summary>
    public static class RDAM_MakeProcessData
    {
        /// <summary>flag whether trigger debug message; if true</summary>
        public static bool DEBUG = false;

        /// <summary>make a simple peak pciked data</summary>
        /// <param name="RDAMpath">Full pathname to a RDAM file</param>
        /// <param name="cutoffRatio">cutoff ratio to the strongest intens.</param>
        /// <param name="funcNo">function Number</param>
        public static void PickupSignalProcess(string RDAMpath, double cutoffRatio, int funcNo)
        {
            // The PDS write happens inside this using block, before the file access is disposed.
            using (RDAMfileDataAccess DA = new RDAMfileDataAccess(RDAMpath))
            {
                RDAM_MeasurementAccess MSdata = new RDAM_MeasurementAccess(DA);
                RDAM_Measurement meas;
                // Only the last measurement is processed; earlier ones in the file are ignored.
                meas = MSdata.GetLast();

                double strongest = meas.Header.SmryMS.MaxIntensity;
                // The ratio becomes an absolute threshold: a ratio of 0.01 with a maximum
                // intensity of 2.0e6 gives a cutoff of 2.0e4 passed to RetrieveRange.
                double cutoff = cutoffRatio * strongest;
                RDAM_Scan scan = meas.RetrieveRange(cutoff, RDAM_DATA_TYPE.RDAM_DATA_RAW, funcNo);

                // scan with up/down peak-picking
                RDAM_Scan proj = new RDAM_ScanProc(scan, RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE);

                if (DEBUG)
                {
                    Console.WriteLine("Raw data summary");
                    meas.Header.SmryMS.Dump();
                    Console.WriteLine("Proc data summary");
                    proj.Summary.Dump();
                }
                
                // The picked scan is stored in a single call under the PDS_VERSION_INIT version
                // id.
                DA.PDS.Write(proj, RDAM_PDS_VERSION_ID.PDS_VERSION_INIT);
            }
        }

        /// <summary>make peak detection results of all MS/MS spectra</summary>
        /// <param name="RDAMpath">Full pathname to a RDAM file</param>
        public static void SpotDetectByMS2(string RDAMpath)
        {
            using (RDAMfileDataAccess DA = new RDAMfileDataAccess(RDAMpath))
            {
                RDAM_MeasurementAccess MSdata = new RDAM_MeasurementAccess(DA);
                RDAM_Measurement meas;
                meas = MSdata.GetLast();
                // The explicit cast throws InvalidCastException if the measurement's Function is
                // some other type.
                RDAM_FunctionElem func = (RDAM_FunctionElem)meas.Function;
                
                // 2u and '\0' follow the level/polarity convention of AbfToRdamParams, where '\0'
                // is the polarity used when none is chosen.
                RDAM_Scan ret = func.RetrieveRange_Raw(2u, '\0', false);
                
                RawPeakDetect RFD = new RawPeakDetect(func, 2.0, 0.2);
                RDAM_SpectrumProcSD SPC = new RDAM_SpectrumProcSD();

                foreach (RDAM_Spectrum spc in ret.Scan)
                {
                    if (DEBUG)
                    {
                        System.Console.WriteLine("MS2 Scan# {0} RT={1} PrecMz={2}",
                        spc.ScanNum, spc.RTmin, spc.PrecursorMz);
                    }
                    // Spectra without a precursor m/z are skipped, so the collection gets at most
                    // one spot per MS/MS spectrum.
                    if (spc.PrecursorMz != null)
                    {
                        // The cast of the nullable precursor cannot fail here because of the null
                        // check above.
                        PEAK_DETECTED Sproj = RFD.PeakDetect((double)(spc.PrecursorMz), spc.ScanNum, spc.RTmin);

                        SPC.Add(Sproj.mz_range, Sproj.rt_range,
                            Sproj.peaks_included, Sproj.top_mz, Sproj.top_rt, Sproj.top_sigInt,
                            Sproj.integ_mz, Sproj.integ_rt, Sproj.integ_sigInt,
                            Sproj.LinkedMS2scan, Sproj.PrecursorMz, RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE_SD);

                        if (DEBUG)
                        {
                            System.Console.WriteLine("Found spot RTrange=({0:f3},{1:f3}) MZrange=({2:f3},{3:f3}) numPk={4}\n" + 
                                " PeakTop={5:f3}/{6:f3} int={7:e2}\n IntegPeak={8:f3}/{9:f3} int={10:e2}\n",
                                Sproj.rt_range.Min.TotalMinutes, Sproj.rt_range.Max.TotalMinutes, Sproj.mz_range.Min,
                                Sproj.mz_range.Max, Sproj.peaks_included, Sproj.top_rt, Sproj.top_mz, Sproj.top_sigInt,
                                Sproj.integ_rt, Sproj.integ_mz, Sproj.integ_sigInt);
                        }
                    }
                }
                
                // The spot collection is written even when no spectrum added a spot.
                DA.PDS.Write(SPC, RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1);
            }
        }

        /// <summary>make a simple peak pciked data + peak detection results of all MS/MS spectra</summary>
        /// <param name="RDAMpath">Full pathname to a RDAM file</param>
        /// <param name="cutoffRatio">cutoff ratio to the strongest intens.</param>
        public static void MakeProcData_Stronger_n_MSMS(string RDAMpath, double cutoffRatio)
        {
            using (RDAMfileDataAccess DA = new RDAMfileDataAccess(RDAMpath))
            {
                RDAM_MeasurementAccess MSdata = new RDAM_MeasurementAccess(DA);
                RDAM_Measurement meas;
                meas = MSdata.GetLast();
                RDAM_FunctionElem func = (RDAM_FunctionElem)meas.Function;

                double strongest = meas.Header.SmryMS.MaxIntensity;
                double cutoff = cutoffRatio * strongest;

                // Unlike PickupSignalProcess, the retrieval goes through the function element and
                // takes no function number.
                RDAM_Scan scan = func.RetrieveRange_Raw(cutoff, false);

                // scan with up/down peak-picking
                RDAM_Scan proj = new RDAM_ScanProc(scan, RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE);
                
                // Write_Start opens a sequence that both Write_Elem calls join and Write_Complete
                // closes. This differs from the single Write calls used by the other two routines.
                MSdata.PDS.Write_Start();

                // The picked scan is stored under PDS_VERSION_SMPLSEL, not PDS_VERSION_INIT as in
                // PickupSignalProcess.
                MSdata.PDS.Write_Elem(proj, RDAM_PDS_VERSION_ID.PDS_VERSION_SMPLSEL);
                
                // The MS/MS pass repeats SpotDetectByMS2 without its DEBUG output.
                RDAM_Scan ret = func.RetrieveRange_Raw(2u, '\0', false);

                RawPeakDetect RFD = new RawPeakDetect(func, 2.0, 0.2);
                RDAM_SpectrumProcSD SPC = new RDAM_SpectrumProcSD();

                foreach (RDAM_Spectrum spc in ret.Scan)
                {
                    if (spc.PrecursorMz != null)
                    {
                        PEAK_DETECTED Sproj = RFD.PeakDetect((double)(spc.PrecursorMz), spc.ScanNum, spc.RTmin);

                        SPC.Add(Sproj.mz_range, Sproj.rt_range,
                            Sproj.peaks_included, Sproj.top_mz, Sproj.top_rt, Sproj.top_sigInt,
                            Sproj.integ_mz, Sproj.integ_rt, Sproj.integ_sigInt,
                            Sproj.LinkedMS2scan, Sproj.PrecursorMz, RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE_SD);
                    }
                }
                
                // The spot list uses the same version id as in SpotDetectByMS2.
                MSdata.PDS.Write_Elem(SPC, RDAM_PDS_VERSION_ID.PDS_VERSION_SPOTDTCT1);

                MSdata.PDS.Write_Complete();
            }
        }
    }
}
