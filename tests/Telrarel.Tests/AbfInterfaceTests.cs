/*
 * Checks the Zenronex ABF wrapper end to end on a sample file that AnnotatedMulti writes afresh
 * for each file test. It covers opening and annotations through IABFFile, the function collection
 * with its chromatogram and spectrum queries, range retrieval under each kind of intensity cutoff,
 * the level and polarity conversions, and the progress reporter. Each file test opens the file in
 * a using block, so the file is released when the test ends. The expected numbers depend on the
 * data SampleFiles writes, so changing that writer means revisiting these assertions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Telrarel.RDAM;
using Xunit;
using Zenronex.Files;

namespace Telrarel.Tests
{
    public class AbfInterfaceTests
    {
        /// <summary>
        /// Gives each caller a fresh multi-measure, annotated file. The tests below expect it to
        /// hold two measurements, and the first of them to hold three functions.
        /// </summary>
        static string AnnotatedMulti()
        {
            string path = Path.Combine(SampleFiles.TempDir(), "abf.abf");
            SampleFiles.Write(path, RDAM_OUTFILE_OPTIONS.MultiMeasure | RDAM_OUTFILE_OPTIONS.Annotated, 2);
            return path;
        }

        [Fact]
        public void OpenFileThroughInterface()
        {
            string path = AnnotatedMulti();
            // ABFFile wraps RDAMfileDataAccess and exposes its measurements through the read-only
            // ABFMeasurementCollection. That collection's indexer returns the underlying
            // RDAM_Measurement, so SampleName is read straight from it.
            using (IABFFile f = new ABFFile(path))
            {
                Assert.Equal(path, f.FilePath);
                Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1, f.FileCompatibility);
                Assert.Equal("RDAMm v001.00", f.FileVersion);
                // DllVersion must equal the version of the assembly that holds RDAMfileDataAccess.
                Assert.Equal(typeof(RDAMfileDataAccess).Assembly.GetName().Version.ToString(), f.DllVersion);
                Assert.Equal(2, f.Measurements.Count);
                Assert.Equal("Sample1", f.Measurements[1].SampleName);

                // ABFFile forwards each overload to the matching RDAMfileDataAccess overload. The
                // two-argument calls pass isBinary themselves, and each annotation is read back
                // with the same overload form it was written with.
                f.WriteAnnotation(new MZ_RANGE(5, 6), false);
                Assert.Equal(6, ((MZ_RANGE)f.ReadAnnotation(typeof(MZ_RANGE), false)).Max);
                // Updating with 7-8 must replace the 5-6 annotation, so the read that follows sees
                // Max 8 rather than 6.
                f.UpdateAnnotation(new MZ_RANGE(7, 8));
                Assert.Equal(8, ((MZ_RANGE)f.ReadAnnotation(typeof(MZ_RANGE))).Max);

                // The third function of the first measurement is the MRM one (see IsMRM below),
                // and its transition must be the pair 300.5 and 150.25.
                f.ScanAllMeasurementInfo();
                var fn = ((ABFFunctionCollection)f.Measurements[0].Functions)[2];
                Assert.Equal(new[] { 300.5, 150.25 }, fn.GetTransition());
            }
            // disposing released the file
            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void FunctionsThroughInterface()
        {
            using (IABFFile f = new ABFFile(AnnotatedMulti()))
            {
                f.ScanAllMeasurementInfo();
                // The Functions property is cast to ABFFunctionCollection so that it can be
                // indexed and enumerated as ABFFunction items.
                var fns = (ABFFunctionCollection)f.Measurements[0].Functions;
                Assert.Equal(3, fns.Count);
                var types = new List<ABFFunctionTypes>();
                foreach (ABFFunction x in fns) types.Add(x.FunctionType);
                // All three functions report type MS, although the third is an MRM function, so
                // IsMRM rather than FunctionType tells them apart.
                Assert.Equal("MS,MS,MS", string.Join(",", types));
                ABFFunction f1 = fns[0], f2 = fns[1], f3 = fns[2];
                Assert.Equal("Q1 Scan", f1.MSScanType);
                Assert.Equal("2", f2.MSEvent);
                Assert.True(f3.IsMRM);
                Assert.Equal("Caffeine", f3.GetCompound());

                // Each chromatogram row is compared only on its fourth column. With positive
                // polarity and no level selection, the TIC has three rows: 35, 135 and 75.
                Assert.Equal(new[] { 35.0, 135, 75 }, f1.Get_TIC(ABFMsPolarity.Positive).Select(r => r[3]));
                // Skip(1) drops the first row, so the check only passes when there are exactly two
                // rows and the second is 65.
                Assert.Equal(new[] { 65.0 }, f1.Get_TIC(ABFMsLevel.MS1Only, ABFMsPolarity.Negative).Select(r => r[3]).Skip(1));
                // The base peak chromatogram has five rows, matching scans 1 to 5. The XIC around
                // m/z 200 differs from it only in the last two rows, which are 20 instead of 40
                // and 50.
                Assert.Equal(new[] { 20.0, 20, 100, 40, 50 }, f1.Get_BPC().Select(r => r[3]));
                Assert.Equal(new[] { 20.0, 20, 100, 20, 20 }, f1.Get_XIC(200, 0.5).Select(r => r[3]));
                Assert.Equal(new[] { 60.0, 60 }, f2.Get_XIC(200.1, 0.1, ABFMsLevel.MS1Only, ABFMsPolarity.Positive).Select(r => r[3]));
                // The last pair returned for scan 2 must be 120 and 9.
                Assert.Equal(new[] { 120.0, 9 }, f2.Get_Spectrum(2).Last());
                // 3.05 min falls in scan 3, and scan 2 maps back to 2.1 min, compared to six
                // decimal places. Scan2RT returns a nullable value, hence .Value.
                Assert.Equal(3u, f2.RT2Scan(3.05));
                Assert.Equal(2.1, f2.Scan2RT(2).Value, 6);
            }
        }
    
        [Fact]
        public void RetrieveRangeWithCutoffs()
        {
            using (IABFFile f = new ABFFile(AnnotatedMulti()))
            {
                ABFFunction f1 = ((ABFFunctionCollection)f.Measurements[0].Functions)[0];
                RtRange rt = new RtRange(2, 4);
                MzRange mz = new MzRange(50, 250);
                // Renders a result as scan:peak-count pairs; for example, 3:2 means scan 3 with
                // two peaks left.
                Func<RDAM_Scan, string> scans = s => string.Join(" ", s.Scan.Select(x => x.ScanNum + ":" + x.NumPeaks));
                var none = ABFMsLevel.NoSelection;
                var nc = ABFMsPolarity.NC;

                // Compared with the unfiltered 2:2 3:2 4:2 of the ND case, an absolute cutoff of
                // 25 removes both peaks of scan 2. Scan 2 then drops out of the result entirely,
                // while scan 3 keeps two peaks and scan 4 keeps one.
                Assert.Equal("3:2 4:1", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.Absolute, Value = 25 }, none, nc)));
                // half of the strongest intensity in the same ranges (100)
                Assert.Equal("3:1", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.Relative, Value = 0.5 }, none, nc)));
                // nothing reaches the additional cutoff, so the maximum and the cutoff are 0
                Assert.Equal("2:2 3:2 4:2", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.Relative, Value = 0.5, additionalAbsoluteCutoff = 150 }, none, nc)));
                Assert.Equal("2:2 3:2 4:2", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.ND }, none, nc)));
                // A default IntensityCutoff keeps both peaks of scan 3, as ND does. Asking for
                // positive polarity only removes scans 2 and 4.
                Assert.Equal("3:2", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff(), none, ABFMsPolarity.Positive)));
                // excluded: outside 2-4 min (ends included) and outside m/z 50-250
                Assert.Equal("1:1 2:1 4:1 5:1", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.ND }, none, nc, false, true)));
                // a relative cutoff refers to that same region, whose strongest peak is 5
                Assert.Equal("1:1 2:1 4:1 5:1", scans(f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.Relative, Value = 0.5 }, none, nc, false, true)));
                // with no RT range, every spectrum outside m/z 50-250, whose strongest peak is 5
                Assert.Equal("1:1 2:1 3:1 4:1 5:1", scans(f1.RetrieveRange((RtRange)null, mz, new IntensityCutoff { Type = CutoffValueType.Relative, Value = 0.5 }, none, nc, false, true)));
                // With true as the sixth argument, the result carries no spectra. Only Summary is
                // filled, and it counts the three spectra (scans 2 to 4) inside the ranges.
                RDAM_Scan sum = f1.RetrieveRange(rt, mz, new IntensityCutoff(), none, nc, true);
                Assert.Null(sum.Scan);
                Assert.Equal(3u, sum.Summary.NumSpectra);
                // A relative value must lie in 0-1, so 1.5 is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => f1.RetrieveRange(rt, mz, new IntensityCutoff { Type = CutoffValueType.Relative, Value = 1.5 }, none, nc));

                // Adds two include regions, each 1 min wide and 20 m/z wide. The relative cutoff
                // below is taken over the peaks of both regions together.
                var series = new ABFRtMzRangeSeries(true);
                series.AddRange(new RT_RANGE(0.5, 1.5), new MZ_RANGE(90, 110), RDAM_RangeOpt_InEx.Include);
                series.AddRange(new RT_RANGE(4.5, 5.5), new MZ_RANGE(290, 310), RDAM_RangeOpt_InEx.Include);
                RDAM_Scan bySeries = f1.RetrieveRange(series, new IntensityCutoff { Type = CutoffValueType.Relative, Value = 0.6 }, none, nc, false);
                // the strongest in the series is 10 (scan 1, m/z 100); 5 at m/z 300 falls under 6
                Assert.Equal("1:1", scans(bySeries));
            }
        }

        [Fact]
        public void LevelAndPolarityExchange()
        {
            // Only levels 1 and 0 have an ABFMsLevel value. Level 2 throws InvalidCastException,
            // and FromABF gives back 1 and 0.
            Assert.Equal(ABFMsLevel.MS1Only, 1u.ToABF());
            Assert.Equal(ABFMsLevel.NoSelection, 0u.ToABF());
            Assert.Throws<InvalidCastException>(() => 2u.ToABF());
            Assert.Equal(1u, ABFMsLevel.MS1Only.FromABF());
            Assert.Equal(0u, ABFMsLevel.NoSelection.FromABF());
            // '+' maps to Positive and '\0' to NC, while an unknown character throws. Going back,
            // Both gives '\0' just as NC does, so Both does not survive a round trip.
            Assert.Equal(ABFMsPolarity.Positive, '+'.ToABF());
            Assert.Equal(ABFMsPolarity.NC, '\0'.ToABF());
            Assert.Throws<InvalidCastException>(() => 'x'.ToABF());
            Assert.Equal(MsPolarity.Negative, '-'.ToMsPolarity());
            Assert.Equal('-', ABFMsPolarity.Negative.FromABF());
            Assert.Equal('\0', ABFMsPolarity.Both.FromABF());
            Assert.Equal('+', MsPolarity.Positive.FromMsPolarity());
        }

        [Fact]
        public void ProgressReporterClampsAndKeepsStatus()
        {
            // Three reports raise three ProgressChanged events. The handler may run on another
            // thread than the test, so it locks the list and signals the countdown that the test
            // waits on.
            var bw = new BackgroundWorker { WorkerReportsProgress = true };
            var percents = new List<int>();
            var done = new CountdownEvent(3);
            bw.ProgressChanged += (s, e) => { lock (percents) percents.Add(e.ProgressPercentage); done.Signal(); };
            ABFProcessProgressReporter r = ABFProcessProgressReporter.Create(bw);

            // Out-of-range fractions are clamped, so 1.3 gives 100 and -0.2 gives 0. The later
            // 0.257 gives 25 rather than 26, so the percentage is not rounded to the nearest
            // value.
            r.ReportProgress(1.3, ABFProcessProgressStage.Started, "begin", "file.pl");
            // A call that gives only a message keeps the earlier stage and target name. A later
            // call that gives only a stage keeps this message.
            r.ReportProgress(-0.2, "working");
            Assert.Equal(ABFProcessProgressStage.Started, r.Status.Stage);
            Assert.Equal("file.pl", r.Status.TargetName);
            r.ReportProgress(0.257, ABFProcessProgressStage.InProgress);
            Assert.Equal("working", r.Status.Message);
            Assert.Equal(ABFProcessProgressStage.InProgress, r.Status.Stage);

            Assert.True(done.Wait(5000));
            // The percentages are sorted before comparing because the events may arrive in any
            // order.
            lock (percents) Assert.Equal(new[] { 0, 25, 100 }, percents.OrderBy(p => p));
        }
    }
}
