/*
 * Tests RDAM_Spectrum: narrowing its peaks by m/z range, range series or intensity cutoff, with
 * the totals rebuilt each time. It also covers the legacy row format, filling peaks one at a time,
 * and record round trips for plain, processed and SD spectra. A final test checks that
 * RDAM_Spectrogram merges peaks closer than its resolution. Sample is built from legacy rows whose
 * first two rows are headers, so its peaks are 100/10, 150/50, 200/5 and 250/30.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class SpectrumTests
    {
        /// <summary>
        /// Scan 7, MS1, positive polarity, at RT 2 min.
        /// </summary>
        static RDAM_Spectrum Sample()
        {
            var peaks = new List<double[]> { new[] { -1.0, 0 }, new[] { 0.0, 0 },
                new[] { 100.0, 10 }, new[] { 150.0, 50 }, new[] { 200.0, 5 }, new[] { 250.0, 30 } };
            return new RDAM_Spectrum(peaks, 7, 1, '+', TimeSpan.FromMinutes(2));
        }

        [Fact]
        public void RestrictByRangeSeriesAndCutoffRebuildsTotals()
        {
            var s = Sample();
            // TIC is 10+50+5+30 = 95, and the strongest peak, 50, is at m/z 150.
            Assert.Equal(95, s.TIC);
            Assert.Equal(150, s.BasePeakMz);

            // The range 120-220 keeps 150 and 200, and the cutoff of 6 then drops 200 (intensity
            // 5). TIC and MinInt are rebuilt from the one peak left, and the scan number is kept.
            var r = s.RestrictRange(new MZ_RANGE(120, 220), 6);
            Assert.Equal(new float[] { 150 }, r.Spect.Select(p => p.Mz));
            Assert.Equal(50, r.TIC);
            Assert.Equal(50, r.MinInt);
            Assert.Equal(7u, r.ScanNum);

            // The true flag keeps only the peaks outside the range, 100 and 250.
            var ex = s.RestrictRange(new MZ_RANGE(120, 220), 0, true);
            Assert.Equal(new float[] { 100, 250 }, ex.Spect.Select(p => p.Mz));
            // A zero-width range is refused.
            Assert.Throws<ArgumentException>(() => s.RestrictRange(new MZ_RANGE(5, 5), 0));

            var series = new MZ_RANGE_SERIES(new MZ_RANGE(90, 110));
            series.AddRange(new MZ_RANGE(240, 260), RDAM_RangeOpt_InEx.Include);
            // The two ranges keep 100 and 250, so the base peak falls to 250's 30.
            var rs = s.RestrictRange(series, 0);
            Assert.Equal(new float[] { 100, 250 }, rs.Spect.Select(p => p.Mz));
            Assert.Equal(30, rs.BasePeakInt);
            // A whole-axis series returns the very same instance, not a copy.
            Assert.Same(s, s.RestrictRange(new MZ_RANGE_SERIES(), 0));
            Assert.Equal(0u, s.RestrictRange(new MZ_RANGE_SERIES(true), 0).NumPeaks);
        }

        [Fact]
        public void LegacyFormatAndUpdateSorting()
        {
            // Row 0 is -1 with the TIC, row 1 is the base peak, and the four peaks follow, making
            // 6 rows.
            var legacy = Sample().ToLegacyFormat();
            Assert.Equal(new[] { -1.0, 95 }, legacy[0]);
            Assert.Equal(new[] { 150.0, 50 }, legacy[1]);
            Assert.Equal(6, legacy.Count);

            // Room for 3 peaks, to be filled by index before UpdateSpecElem_Complete.
            var s = new RDAM_Spectrum(3, 1, 1, '-', TimeSpan.Zero);
            s.UpdateSpecElem(0, 300, 1);
            s.UpdateSpecElem(1, 100, 4);
            s.UpdateSpecElem(2, 200, 2);
            // Index 3 is past the 3 slots set aside above.
            Assert.Throws<ArgumentException>(() => s.UpdateSpecElem(3, 1, 1));
            // Complete sorts the peaks by m/z and computes the totals: TIC 1+4+2 = 7, base peak
            // m/z 100 (intensity 4), MinInt 1.
            s.UpdateSpecElem_Complete();
            Assert.Equal(new float[] { 100, 200, 300 }, s.Spect.Select(p => p.Mz));
            Assert.Equal(7, s.TIC);
            Assert.Equal(100, s.BasePeakMz);
            Assert.Equal(1, s.MinInt);
        }

        [Fact]
        public void RecordsRoundTripWithPrecursorAndProcessedPeaks()
        {
            var s = Sample();
            s.PrecursorMz = 321.5;
            // The record from ToVLImage is read back by the constructor, and the precursor and RT
            // survive.
            var back = new RDAM_Spectrum(s.ToVLImage());
            Assert.Equal(321.5, back.PrecursorMz);
            Assert.Equal(s.Spect, back.Spect);
            Assert.Equal(2.0, back.RTmin, 6);

            var proc = new RDAM_SpectrumProc(s, RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE);
            var procBack = new RDAM_SpectrumProc(proc.ToVLImage());
            Assert.Equal(proc.Spect, procBack.Spect);
            Assert.Equal(RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE, procBack.Spect[0].Type);

            var sd = new RDAM_SpectrumProcSD();
            sd.Add(new MZ_RANGE(99, 101), new RT_RANGE(1, 3), 4, 100, 2, 50, 100.1, 2.1, 120, 12, 100.05, RDAM_PEAK_TYPE.RDAM_PEAK_UPDOWN_TYPE_SD);
            // An SD spectrum writes at least two records: the first goes to the constructor and
            // the second to Add.
            var recs = sd.ToVLImage().ToList();
            var sdBack = new RDAM_SpectrumProcSD(recs[0]);
            sdBack.Add(recs[1]);
            Assert.Equal(sd.Spect, sdBack.Spect);
            Assert.Equal(3f, sdBack.Spect[0].rngRThi);
            // Adding the second record again throws a plain Exception, and Assert.Throws requires
            // exactly that type.
            Assert.Throws<Exception>(() => sdBack.Add(recs[1]));
        }

        [Fact]
        public void SpectrogramMergesWithinResolution()
        {
            // Resolution 0.01. 500.001 and 500.004 are 0.003 apart, so they merge, while 200 and
            // 1500 stay separate. GetAll returns the entries sorted by m/z even though 500 was set
            // first.
            var g = new RDAM_Spectrogram(0.01);
            g.Set(500.001, 10);
            g.Set(500.004, 30);
            g.Set(200, 5);
            g.Set(1500, 7);
            var all = g.GetAll().ToList();
            // merged to the stronger intensity at the intensity-weighted m/z
            Assert.Equal(new float[] { 200, (float)((500.001f * 10 + 500.004 * 30) / 40), 1500 }, all.Select(e => e.Mz));
            Assert.Equal(30, all[1].SigInt);
            Assert.Equal(3, g.Count);
        }
    }
}
