/*
 * Reads a two-measurement file written by SampleFiles and checks function metadata, chromatograms,
 * spectra, scan and time lookups, and range retrieval. Every expected number follows from that
 * sample data. In function 1, scan n has peaks at m/z 100 (intensity 10n), 200 (100 at scan 3,
 * else 20) and 300 (5), with '+' on odd scans and '-' on even ones. MultiFile writes a fresh file
 * for each test, and each test opens it in a using block so the file is closed again.
 */
using System;
using System.IO;
using System.Linq;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class ReadTests
    {
        /// <summary>
        /// Writes two measurements into one multi-measure file in a new temp folder.
        /// </summary>
        static string MultiFile()
        {
            string path = Path.Combine(SampleFiles.TempDir(), "multi.abf");
            SampleFiles.Write(path, RDAM_OUTFILE_OPTIONS.MultiMeasure, 2);
            return path;
        }

        [Fact]
        public void FunctionsAndTheirDescriptions()
        {
            using (var f = new RDAMfileDataAccess(MultiFile(), true))
            {
                RDAM_Measurement m = f.Measurements[1];
                Assert.Equal(3, m.Functions.Count);
                Assert.Equal(RDAM_FUNC_TYPE.RDAM_FUNC_MS, m.Functions[0].FuncType);
                // These values come from the function description "Mode=Centroid; Type=Q1 Scan;
                // Polarity=Positive;" written by SampleFiles, and segment and event below come
                // from "Seg=1; Event=2;".
                Assert.Equal("Centroid", m.Functions[0].MSScanMode);
                Assert.Equal("Positive", m.Functions[0].MSPolarity);
                Assert.Equal("1", m.Functions[1].MSSegment);
                Assert.Equal("2", m.Functions[1].MSEvent);
                Assert.True(m.Functions[2].IsMRM);
                // Q1 is the first half of "Transition=300.5-150.25" in the MRM description.
                Assert.Equal("300.5", m.Functions[2].MRMTransitionQ1);
                Assert.Equal("Caffeine", m.Functions[2].MRMCompoundID);
                Assert.Equal(SampleFiles.MrmDescription, m.Functions[2].Description);
                // Function 9 does not exist, so Get_TIC returns null instead of throwing.
                Assert.Null(m.Get_TIC(9));
            }
        }

        [Fact]
        public void ChromatogramsSpectraAndScanLookups()
        {
            using (var f = new RDAMfileDataAccess(MultiFile(), true))
            {
                RDAM_Measurement m = f.Measurements[0];
                var tic = m.Get_TIC(1);
                // Column 3 is the TIC, for example scan 1 is 10+20+5 = 35 and scan 3 is 30+100+5 =
                // 135. Column 1 is the RT in minutes.
                Assert.Equal(new[] { 35.0, 45, 135, 65, 75 }, tic.Select(r => r[3]));
                Assert.Equal(new[] { 1.0, 2, 3, 4, 5 }, tic.Select(r => Math.Round(r[1], 6)));
                // Only the odd scans 1, 3 and 5 are positive, which gives 35, 135 and 75.
                Assert.Equal(new[] { 35.0, 135, 75 }, m.Get_TIC(1, MsPolarity.Positive).Select(r => r[3]));
                var bpc = m.Get_BPC(1, MsPolarity.Negative);
                // Only scans 2 and 4 are negative, and column 0 holds the scan number.
                Assert.Equal(new[] { 2.0, 4 }, bpc.Select(r => r[0]));
                Assert.Equal(new[] { 100.0, 100 }, bpc.Select(r => r[2]));
                // The XIC at m/z 100 with width 1 reads only the 10n peak of each scan.
                Assert.Equal(new[] { 10.0, 20, 30, 40, 50 }, m.Get_XIC(1, 100, 1).Select(r => r[3]));

                RDAM_FunctionElem f2 = m.Functions[1];
                // Function 2 scan 2 is MS2 with peaks of intensity 7 and 9, so its first level-2
                // TIC is 16. The '\0' polarity puts no limit on polarity.
                Assert.Equal(new[] { 7.0 + 9 }, f2.Get_TIC(2u, '\0').Select(r => r[3]).Take(1));
                // The level-2 positive XIC at m/z 80 finds the two MS2 scans, 2 and 4.
                Assert.Equal(2, f2.Get_XIC(80, 1, 2, MsPolarity.Positive).Count);

                // Scan 3 comes back as a base-peak row (200, 100), a row of -1 with the TIC 135,
                // and then its three peaks, 5 rows in all.
                var spec = m.Get_Spectrum(1, 3, MsPolarity.Positive);
                Assert.Equal(new[] { 200.0, 100 }, spec[0]);
                Assert.Equal(new[] { -1.0, 135 }, spec[1]);
                Assert.Equal(5, spec.Count);
                // Scan 2 is negative, so asking for it as Positive throws.
                Assert.Throws<ArgumentException>(() => m.Get_Spectrum(1, 2, MsPolarity.Positive));
                Assert.Empty(m.Get_Spectrum(1, 99));

                RDAM_Spectrum raw = m.RetrieveScan_Raw(2, 2);
                Assert.Equal(200.0, raw.PrecursorMz);
                Assert.Equal(2u, raw.MsLevel);
                // Scan numbers start at 1, so scan 0 gives null.
                Assert.Null(m.RetrieveScan_Raw(2, 0));

                // RT 3.05 is nearest to scan 3 at 3.1 min, not scan 2 at 2.1.
                Assert.Equal(3u, f2.RT2Scan(3.05));
                // the nearest scan is 3 (MS1); the walk goes down first and finds the MS2 scan 2
                Assert.Equal(2u, f2.RT2Scan(TimeSpan.FromMinutes(3.05), 2, '+'));
                Assert.Equal(4.1, m.Scan2RTmin(2, 4).Value, 6);
                Assert.Null(m.Scan2RT(2, 9));
                Assert.Equal(4, f2.GetScanCount());
                Assert.Equal(new uint[] { 1, 2, 3, 4 }, f2.RetrieveAllScans_Raw().Select(s => s.ScanNum));
            }
        }

        [Fact]
        public void RangeRetrieval()
        {
            using (var f = new RDAMfileDataAccess(MultiFile(), true))
            {
                RDAM_Measurement m = f.Measurements[0];
                // RT 2-4 keeps scans 2, 3 and 4, and m/z 150-250 leaves only the 200 peak in each.
                RDAM_Scan s = m.RetrieveRange(new RT_RANGE(2, 4), new MZ_RANGE(150, 250), RDAM_DATA_TYPE.RDAM_DATA_RAW, 1);
                Assert.Equal(new uint[] { 2, 3, 4 }, s.Scan.Select(x => x.ScanNum));
                Assert.True(s.Scan.All(x => x.NumPeaks == 1 && x.BasePeakMz == 200));

                // With a cutoff of 25, scans 1 and 2 have no peak above it. Scan 3 keeps 30 and
                // 100, and scans 4 and 5 keep only 40 and 50.
                s = m.RetrieveRange(new RT_RANGE(0, 10), 25, RDAM_DATA_TYPE.RDAM_DATA_RAW, 1);
                // peaks under the cutoff are dropped, and so are the spectra left empty
                Assert.Equal(new[] { "3:2", "4:1", "5:1" }, s.Scan.Select(x => x.ScanNum + ":" + x.NumPeaks));

                // The final true asks for a summary only. The largest intensity in m/z 50-150 is
                // scan 5's 10*5 = 50.
                RDAM_Scan sum = m.RetrieveRange(new MZ_RANGE(50, 150), RDAM_DATA_TYPE.RDAM_DATA_RAW, 1, true);
                Assert.Null(sum.Scan);
                Assert.Equal(5u, sum.Summary.NumSpectra);
                Assert.Equal(50, sum.Summary.MaxIntensity);
                // The copy keeps the summary and the null scan list.
                var sumCopy = new RDAM_ScanRaw((RDAM_ScanRaw)sum);
                Assert.Null(sumCopy.Scan);
                Assert.Equal(5u, sumCopy.Summary.NumSpectra);

                // a scan read by number continues with the next one
                RDAM_RDS rds = m.caller.RDS;
                // The VLS entry for function 1, scan 1 gives the file position FPos where ReadSpec
                // reads.
                Assert.Equal(1u, rds.ReadSpec(m.caller.VLS.GetVLSent(1, 1u).FPos).ScanNum);
                Assert.Equal(2u, rds.ReadScan(false).First().ScanNum);
                // a scan number past the last one gives the last, with a level or polarity too
                Assert.Equal(3u, m.caller.VLS.FindVLSent(3, 99u, 1).ScanNum);
                Assert.Equal(3u, m.caller.VLS.FindVLSent(3, 99u, 1, '+').ScanNum);

                RDAM_FunctionElem fe = m.Functions[0];
                RDAM_Scan ex = fe.RetrieveRange_Raw(new RT_RANGE(2, 4), new MZ_RANGE(150, 250), 0, 0, '\0', false, false, true, false);
                // both passes (0..2 and 4..) take their ends inclusively
                Assert.Equal(new uint[] { 1, 2, 4, 5 }, ex.Scan.Select(x => x.ScanNum));
                Assert.True(ex.Scan.All(x => x.Spect.All(p => p.Mz != 200)));
                // without a time range the m/z range is excluded all the same
                RDAM_Scan allEx = fe.RetrieveRange_Raw(null, new MZ_RANGE(150, 250), 0, 0, '\0', false, false, true, false);
                Assert.Equal(5, allEx.Scan.Count);
                Assert.True(allEx.Scan.All(x => x.Spect.All(p => p.Mz != 200)));

                // Two boxes: RT 0.5-1.5 with m/z 90-110 picks scan 1's peak at 100, and RT 4.5-5.5
                // with m/z 290-310 picks scan 5's peak at 300.
                var series = new RT_RANGE_SERIES(new RT_RANGE(0.5, 1.5), new MZ_RANGE(90, 110), RDAM_RangeOpt_InEx.Include);
                series.AddRange(new RT_RANGE(4.5, 5.5), new MZ_RANGE(290, 310), RDAM_RangeOpt_InEx.Include);
                RDAM_Scan bySeries = fe.RetrieveRange_Raw(series, 0, 0, '\0', false, false, false);
                Assert.Equal(new[] { "1:100", "5:300" }, bySeries.Scan.Select(x => x.ScanNum + ":" + x.BasePeakMz));
                // A series that selects nothing returns an empty scan list, not null.
                Assert.Empty(fe.RetrieveRange_Raw(new RT_RANGE_SERIES(true), 0, 0, '\0', false, false, false).Scan);

                // past the function's last scan (RT 5) the search stays in the function
                Assert.Equal(5u, fe.RT2Scan(9.0));
                // RT 6-7 lies past the last scan at RT 5, so no scan is returned.
                Assert.Empty(fe.RetrieveRange_Raw(new RT_RANGE(6, 7), null, 0, 0, '\0', false).Scan);
                var beyondEnd = new RT_RANGE_SERIES(new RT_RANGE(2.5, 5.5), RDAM_RangeOpt_InEx.Exclude);
                // Excluding RT 2.5-5.5 leaves only scans 1 and 2.
                Assert.Equal(new uint[] { 1, 2 }, fe.RetrieveRange_Raw(beyondEnd, 0, 0, '\0', false, false, false).Scan.Select(x => x.ScanNum));
                // function 1 holds no MS2 scan; the level (and level with polarity) search stays in it
                Assert.Empty(fe.RetrieveRange_Raw(new RT_RANGE(1, 5), null, 0, 2, '\0', false).Scan);
                Assert.Empty(fe.RetrieveRange_Raw(new RT_RANGE(1, 5), null, 0, 2, '+', false).Scan);
                Assert.Throws<ArgumentException>(() => m.RetrieveRange(new MZ_RANGE(1, 2), RDAM_DATA_TYPE.RDAM_DATA_RAW, false));
            }
        }
    }
}
