/*
 * Runs the RDAM_MakeProcessData steps on a small profile measurement and reads their results back:
 * signal pickup into selected peaks, spot detection linked to MS2 scans, both steps in one call,
 * and range queries over processed data. Each test writes a fresh file with Write, processes it in
 * place and reopens it with RDAMfileDataAccess.
 */
using System;
using System.IO;
using System.Linq;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class ProcessedDataTests
    {
        /// <summary>
        /// One function: MS1 profile spectra on odd scans (a peak topping at m/z 200.0 and one at
        /// 300.0, strongest at scan 3), MS2 of precursor 200 on even scans; RT 1.00 + 0.05/scan.
        /// </summary>
        static void WriteMeasurement(RDAMConvert_Writer w, string name)
        {
            w.StartMeasurementHeader().SampleName = name;
            w.StartMeasurementBody();
            w.StartNewFunction(1, RDAM_FUNC_TYPE.RDAM_FUNC_MS, "profile");
            for (int sc = 1; sc <= 6; sc++)
            {
                // Scan 3's intensities are doubled, making its peaks, 120 at m/z 200 and 80 at
                // 300, the strongest of the run.
                double rt = 1 + 0.05 * (sc - 1), f = sc == 3 ? 2 : 1;
                w.AddSpectrumData(sc % 2 == 1
                    ? SampleFiles.Spec(sc, rt, 1, '+', null, 199.9, 30 * f, 200.0, 60 * f, 200.1, 30 * f, 299.9, 10 * f, 300.0, 40 * f, 300.1, 4 * f)
                    : SampleFiles.Spec(sc, rt, 2, '+', 200.0, 120, 5, 150, 7));
            }
        }

        static string Write(int measurements)
        {
            string path = Path.Combine(SampleFiles.TempDir(), "proc.abf");
            // One measurement makes a single-measurement file and more make a multi-measurement
            // file; CompleteWriter closes each measurement before the next begins.
            using (var w = new RDAMConvert_Writer(path, measurements > 1 ? RDAM_OUTFILE_OPTIONS.MultiMeasure : 0))
            {
                w.StartWriter();
                for (int m = 0; m < measurements; m++) { WriteMeasurement(w, "S" + m); w.CompleteWriter(); }
            }
            return path;
        }

        [Fact]
        public void PickupSignalKeepsLocalMaximaAboveRelativeCutoff()
        {
            string path = Write(1);
            RDAM_MakeProcessData.PickupSignalProcess(path, 0.1, 1);
            using (var f = new RDAMfileDataAccess(path, true))
            {
                RDAM_Measurement m = f.Measurements[0];
                RDAM_Scan sel = m.WholeProc_Sel();
                // cutoff 0.1 * 120: the MS2 spectra (5, 7) are left empty and dropped, and so are
                // the weak peaks; each remaining run of rising then falling peaks leaves its top
                Assert.Equal(new uint[] { 1, 3, 5 }, sel.Scan.Select(s => s.ScanNum));
                var s3 = (RDAM_SpectrumProc)sel.Scan[1];
                // In scan 3 the runs 60, 120, 60 and 20, 80, 8 leave their tops at 200.0 and
                // 300.0.
                Assert.Equal(new float[] { 200.0f, 300.0f }, s3.Spect.Select(p => p.Mz));
                Assert.True(s3.Spect.All(p => p.Type == RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE));
                // Pickup stores one processed record, and its largest kept intensity is scan 3's
                // 120.
                Assert.Single(m.WholeProc_Any());
                Assert.Equal(120, m.DataProc.Summary.MaxIntensity);
            }
        }

        [Fact]
        public void SpotDetectByMS2AndBothInOneSession()
        {
            string path = Write(2);
            RDAM_MakeProcessData.SpotDetectByMS2(path);
            using (var f = new RDAMfileDataAccess(path, true))
            {
                // Of two measurements only the second, S1, gains spot data here.
                Assert.Null(f.Measurements[0].DataProc);
                RDAM_SpectrumProcSD sd = f.Measurements[1].WholeProc_SD();
                // One spot per MS2 scan: scans 2, 4 and 6.
                Assert.Equal(3, sd.Spect.Count);
                RDAM_PEAK_PROC_SD spot = sd.Spect[0];
                Assert.Equal(2u, spot.linkedMS2scan);
                Assert.Equal(200f, spot.precMZ);
                // MS1 scans 1 and 3 lie within 0.1 min of scan 2 (RT 1.05); m/z window 199-201
                Assert.Equal(6u, spot.numPeaks);
                Assert.Equal(200f, spot.topMZ);
                Assert.Equal(1.10f, spot.topRT, 4);
                Assert.Equal(120f, spot.topSigInt);
                // 360 sums the six window peaks, 30 + 60 + 30 from scan 1 and 60 + 120 + 60 from
                // scan 3; integRT weights each scan's RT by its share of that sum.
                Assert.Equal(360f, spot.integSigInt);
                Assert.Equal(200f, spot.integMZ, 3);
                Assert.Equal((float)((1.0 * 120 + 1.1 * 240) / 360), spot.integRT, 4);
                // The low ends are precursor 200 minus 1 and RT 1.05 minus 0.1.
                Assert.Equal(199f, spot.rngMZlo);
                Assert.Equal(0.95f, spot.rngRTlo, 4);
            }

            string both = Write(1);
            long rawLength = new FileInfo(both).Length;
            RDAM_MakeProcessData.MakeProcData_Stronger_n_MSMS(both, 0.1);
            using (var f = new RDAMfileDataAccess(both, true))
            {
                RDAM_Measurement m = f.Measurements[0];
                // Both records are stored, selection first and spots second.
                Assert.Equal(new[] { "PDS_VERSION_SMPLSEL", "PDS_VERSION_SPOTDTCT1" },
                    m.WholeProc_Any().Select(r => r.Id.ToString()).ToArray());
                Assert.Equal(3, m.WholeProc_SD().Spect.Count);
                Assert.Equal(3, m.WholeProc_Sel().Scan.Count);
                // the processed data follows the raw data with no gap
                Assert.InRange(f.Length, rawLength, rawLength + 2000);
            }
        }

        [Fact]
        public void ProcessedRangeRetrieval()
        {
            string path = Write(1);
            RDAM_MakeProcessData.PickupSignalProcess(path, 0.1, 1);
            using (var f = new RDAMfileDataAccess(path, true))
            {
                RDAM_Measurement m = f.Measurements[0];
                RDAM_Scan r = m.RetrieveRange(new RT_RANGE(1.09, 1.21), new MZ_RANGE(250, 350), RDAM_DATA_TYPE.RDAM_DATA_PROCESSED);
                // scans 3 and 5 (RT 1.10, 1.20) keep their peak at 300
                Assert.Equal(new uint[] { 1, 1 }, r.Scan.Select(s => s.NumPeaks));
                Assert.Equal(new uint[] { 3, 5 }, r.Scan.Select(s => s.ScanNum));
                // 80 is scan 3's doubled 40 at m/z 300.
                Assert.Equal(80, r.Summary.MaxIntensity);
                // The single-number overload keeps peaks above 60.5, and of 60, 40, 120, 80, 60
                // and 40 only 120 and 80 pass.
                RDAM_Scan cut = m.RetrieveRange(60.5, RDAM_DATA_TYPE.RDAM_DATA_PROCESSED);
                Assert.Equal(2u, cut.Scan.Sum(s => s.NumPeaks));
                Assert.Null(m.RetrieveRange(new MZ_RANGE(0, 1000), RDAM_DATA_TYPE.RDAM_DATA_PROCESSED, true).Scan);
                RDAM_Scan sum = m.WholeProcSummary();
                Assert.Equal(3u, sum.Summary.NumSpectra);
                // The base peak chromatogram holds each processed scan's strongest peak: 60, 120
                // and 60 for scans 1, 3 and 5.
                Assert.Equal(new[] { 60.0, 120, 60 }, sum.BasePeak.MassChro.Select(p => p[3]));
            }
        }
    }
}
