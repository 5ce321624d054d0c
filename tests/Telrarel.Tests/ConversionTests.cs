/*
 * Drives peak-list conversion into the measurement file format three ways: through the RDAMConvert
 * wrapper, through its CheckFiles refusals, and through ABFCvtClientProc directly, with and
 * without a BackgroundWorker. Each test writes small tab-separated peak lists into a fresh temp
 * folder, converts them, then reopens the output with ABFFile to compare sample names and TIC
 * values. Options, culture, overwrite and append modes, failing input, a server that exits at
 * once, progress reporting and cancellation each get a case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Telrarel.ABFCvt;
using Telrarel.RDAM;
using Xunit;
using Zenronex.Files;

namespace Telrarel.Tests
{
    public class ConversionTests
    {
        /// <summary>A peak list: two functions, the sample name and one intensity per file.</summary>
        static string PeakList(string dir, string name, int k)
        {
            string path = Path.Combine(dir, name + ".pl");
            // After the scan number and RT, spectrum lines carry a polarity, a precursor m/z or
            // '-', then m/z:intensity pairs. With k = 1, function 1's two scans sum to 10 + 300 +
            // 50 = 360 and 20 + 600 = 620, and function 2 has one negative scan with precursor
            // 150.5.
            File.WriteAllLines(path, new[] {
                "# test peak list",
                "H\tSampleName\t" + name,
                "H\tInstrumentName\tTestMS",
                "F\t1\tMS\tAB::MS: Mode=Centroid; Type=Q1 Scan; Polarity=Positive;",
                "S\t1\t0.5\t1\t+\t-\t100.0:" + (10 * k) + " 150.5:300 200.0:50",
                "S\t2\t1.0\t1\t+\t-\t100.0:20 150.5:600",
                "F\t2\tMS\tSZLC::MS: Seg=1; Event=2;",
                "S\t1\t0.7\t2\t-\t150.5\t80.0:7 90.0:9",
            });
            return path;
        }

        /// <summary>
        /// Both overloads pass the converter's message as the failure text, so a failed conversion
        /// shows its reason.
        /// </summary>
        static void Ok(CONVERTER_STATUS_RETVAL r) { Assert.True(r.Status == CONVERTER_STATUS_VALUES.Ok, r.Message); }
        static void Ok(ABFConverterResult r) { Assert.True(r.IsOK, r.Message); }

        /// <summary>
        /// Joins the sample names of all measurements in file order, so append order can be
        /// compared as one string.
        /// </summary>
        static string MeasurementNames(string abf)
        {
            using (IABFFile f = new ABFFile(abf))
                return string.Join(",", Enumerable.Range(0, f.Measurements.Count).Select(i => f.Measurements[i].SampleName));
        }

        [Fact]
        public void RDAMConvertConversionsThroughTheServer()
        {
            string dir = SampleFiles.TempDir();
            string a = PeakList(dir, "a", 1), b = PeakList(dir, "b", 2), c = PeakList(dir, "c", 3);
            var cvt = new RDAMConvert();

            string one = Path.Combine(dir, "one.abf");
            CONVERTER_STATUS_RETVAL r = cvt.ConvertOneToOne(a, one, false);
            Ok(r);
            Assert.Equal(CONVERTER_STATUS_SEVERITY.None, r.Severity);
            using (IABFFile f = new ABFFile(one))
            {
                Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1, f.FileCompatibility);
                RDAM_Measurement m = f.Measurements[0];
                Assert.Equal("a", m.SampleName);
                Assert.Equal("TestMS", m.InstrumentName);
                // p[3] holds each scan's total intensity; 360 and 620 are the two function-1 scans
                // of list a.
                Assert.Equal(new[] { 360.0, 620 }, m.Get_TIC(1).Select(p => p[3]));
                Assert.Equal(150.5, m.RetrieveScan_Raw(2, 1).PrecursorMz);
                Assert.Equal('-', m.RetrieveScan_Raw(2, 1).Polarity);
            }
            // Appending b adds a second measurement after a instead of replacing the file.
            Ok(cvt.ConvertOnetoAppend(b, one));
            Assert.Equal("a,b", MeasurementNames(one));

            string many = Path.Combine(dir, "many.abf");
            Ok(cvt.ConvertManyToOne(new[] { a, b }, many, false));
            // The append adds c after the a and b written by ConvertManyToOne.
            Ok(cvt.ConvertManyToAppend(new[] { c }, many));
            Assert.Equal("a,b,c", MeasurementNames(many));

            string sep = Path.Combine(dir, "sep_ABFs");
            // Separate-file conversion writes one file per function into the folder, named
            // Mes001Fnc001.abf and Mes001Fnc002.abf here, and each keeps the sample name.
            Ok(cvt.ConvertSeparateFile(c, sep, false));
            Assert.Equal(new[] { "Mes001Fnc001.abf", "Mes001Fnc002.abf" }, Directory.GetFiles(sep).Select(Path.GetFileName).OrderBy(x => x));
            Assert.Equal("c", MeasurementNames(Path.Combine(sep, "Mes001Fnc002.abf")));
            // the folder again: refused without overwrite, replaced with it
            Assert.Equal(CONVERTER_STATUS_SEVERITY.Error, cvt.ConvertSeparateFile(b, sep, false).Severity);
            // The refused run leaves c's earlier output in place.
            Assert.Equal("c", MeasurementNames(Path.Combine(sep, "Mes001Fnc002.abf")));
            Ok(cvt.ConvertSeparateFile(b, sep, true));
            Assert.Equal("b", MeasurementNames(Path.Combine(sep, "Mes001Fnc002.abf")));

            var opts = new RDAMConvert();
            opts.OptionParameters["PercentIntensityCutoff"] = (float?)50f;
            // With this option ConvertOneToOne takes cut as a folder and writes per-function files
            // into it.
            opts.OptionParameters["SeparateFuncsInSeparateFiles"] = true;
            string cut = Path.Combine(dir, "cut_ABFs");
            // Half of each scan's top: scan 1 cuts at 150 and keeps only 300, and scan 2 cuts at
            // 300 and keeps only 600.
            Ok(opts.ConvertOneToOne(a, cut, false));
            using (IABFFile f = new ABFFile(Path.Combine(cut, "Mes001Fnc001.abf")))
                // peaks under half of their spectrum's strongest peak are left out
                Assert.Equal(new[] { 300.0, 600 }, f.Measurements[0].Get_TIC(1).Select(p => p[3]));

            // client and server share a culture that writes 12.5 as "12,5"
            var commaOpts = new RDAMConvert();
            // 12.5 percent cuts scan 1 at 37.5, dropping only the 10 for a TIC of 350, and scan 2
            // at 75, dropping the 20 for 600; a value misread through the comma culture would give
            // other totals.
            commaOpts.OptionParameters["PercentIntensityCutoff"] = (float?)12.5f;
            string comma = Path.Combine(dir, "comma.abf"), lcAll = Environment.GetEnvironmentVariable("LC_ALL");
            var before = System.Threading.Thread.CurrentThread.CurrentCulture;
            // The current thread and new threads both take de-DE, and LC_ALL goes into the
            // environment that a server process started afterwards inherits.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
            try { Ok(commaOpts.ConvertOneToOne(a, comma, false)); }
            finally
            {
                // Culture and environment are process-wide, so they are restored even when the
                // conversion fails, keeping later tests on their own culture.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
                System.Threading.Thread.CurrentThread.CurrentCulture = before;
                Environment.SetEnvironmentVariable("LC_ALL", lcAll);
            }
            using (IABFFile f = new ABFFile(comma))
                Assert.Equal(new[] { 350.0, 600 }, f.Measurements[0].Get_TIC(1).Select(p => p[3]));

            string bad = Path.Combine(dir, "bad.pl");
            File.WriteAllText(bad, "F\t1\tMS\tx\nS\t1\tnot-a-time\t1\t+\t-\t1:1\n");
            r = cvt.ConvertOneToOne(bad, Path.Combine(dir, "bad.abf"), false);
            Assert.Equal(CONVERTER_STATUS_VALUES.ConversionError, r.Status);
            Assert.True(r.Severity.IsError());
            Assert.Contains("line 2", r.Message);
            // A failed conversion leaves no output file behind.
            Assert.False(File.Exists(Path.Combine(dir, "bad.abf")));

            r = cvt.ConvertOneToOne(Path.Combine(dir, "none.pl"), Path.Combine(dir, "none.abf"), false);
            // A missing source comes back as a status with error severity, not as an exception.
            Assert.True(r.Status.IsSrcFileNotFound() && r.Severity.IsError());
        }

        [Fact]
        public void CheckFilesRefusals()
        {
            string dir = SampleFiles.TempDir();
            string a = PeakList(dir, "a", 1), odd = Path.Combine(dir, "x.zzz"), multi = Path.Combine(dir, "m.abf"), single = Path.Combine(dir, "s.abf");
            File.WriteAllText(odd, "");
            SampleFiles.Write(multi, RDAM_OUTFILE_OPTIONS.MultiMeasure, 1);
            SampleFiles.Write(single, 0, 1);
            var cvt = new RDAMConvert();
            var mm = RDAM_OUTFILE_OPTIONS.MultiMeasure;
            // Reduces CheckFiles to its status value, so each refusal can be compared directly.
            Func<string, string, RDAM_OUTFILE_OPTIONS, CONVERTER_STATUS_VALUES> check = (s, d, o) => cvt.CheckFiles(s, d, o).Status;

            Assert.Equal(CONVERTER_STATUS_VALUES.Ok, check(a, Path.Combine(dir, "new.abf"), mm));
            Assert.Equal(CONVERTER_STATUS_VALUES.SrcNotFound, check(Path.Combine(dir, "no.pl"), Path.Combine(dir, "new.abf"), mm));
            Assert.Equal(CONVERTER_STATUS_VALUES.SrcInvalidType, check(odd, Path.Combine(dir, "new.abf"), mm));
            // The status may carry other flags as well, so only the SrcDestSame bit is compared.
            Assert.Equal(CONVERTER_STATUS_VALUES.SrcDestSame, check(multi, multi, mm) & CONVERTER_STATUS_VALUES.SrcDestSame);
            // An output extension other than .abf is refused as an invalid option.
            Assert.Equal(CONVERTER_STATUS_VALUES.InvalidOPtion, check(a, Path.Combine(dir, "new.raw"), mm));
            Assert.Equal(CONVERTER_STATUS_VALUES.DestExists, check(a, multi, mm));
            // An existing multi-measurement destination passes only with Append set, while
            // appending to a single-measurement file is refused.
            Assert.Equal(CONVERTER_STATUS_VALUES.Ok, check(a, multi, mm | RDAM_OUTFILE_OPTIONS.Append));
            Assert.Equal(CONVERTER_STATUS_VALUES.InvalidOPtion, check(a, single, mm | RDAM_OUTFILE_OPTIONS.Append));
            // Annotated without MultiMeasure fails the check as a conversion error.
            Assert.Equal(CONVERTER_STATUS_VALUES.ConversionError, check(a, Path.Combine(dir, "new.abf"), RDAM_OUTFILE_OPTIONS.Annotated));
            CONVERTER_STATUS_RETVAL warn = cvt.CheckFiles(a, Path.Combine(dir, "nodir", "new.abf"), mm);
            // A missing destination folder is only a warning.
            Assert.Equal(CONVERTER_STATUS_VALUES.DstNotFound, warn.Status);
            Assert.True(warn.Severity.IsWarning() && !warn.Severity.IsError());
            // converting into a folder reports its result too
            Assert.True(cvt.convert(Path.Combine(dir, "no.pl"), dir, "abf", mm).Status.IsSrcFileNotFound());
        }

        [Fact]
        public void ClientDirectlyWithAndWithoutBackgroundWorker()
        {
            string dir = SampleFiles.TempDir();
            string a = PeakList(dir, "a", 1), b = PeakList(dir, "b", 2);
            // IsAvailable is true for the test server and false for an unknown executable.
            Assert.True(ABFCvtClientProc.IsAvailable(RawFileType.TestConversionServer));
            Assert.False(ABFCvtClientProc.IsAvailable("NoSuchServer.exe"));

            var client = new ABFCvtClientProc(RawFileType.TestConversionServer);
            Ok(client.ConvertOneToOne(a, Path.Combine(dir, "a1.abf"), false));
            Ok(client.ConvertOneToAppend(b, Path.Combine(dir, "a1.abf")));
            Assert.Equal("a,b", MeasurementNames(Path.Combine(dir, "a1.abf")));
            Ok(client.ConvertManyToOne(new[] { a, b }, Path.Combine(dir, "ab.abf"), false));
            Ok(client.ConvertManyToAppend(new[] { a }, Path.Combine(dir, "ab.abf")));
            Assert.Equal("a,b,a", MeasurementNames(Path.Combine(dir, "ab.abf")));
            string outDir = Path.Combine(dir, "out");
            Directory.CreateDirectory(outDir);
            // Each source becomes a file of the same base name in outDir, so b.pl gives b.abf.
            Ok(client.ConvertOneToOneAsSameName(new[] { a, b }, outDir, false));
            Assert.Equal("b", MeasurementNames(Path.Combine(outDir, "b.abf")));

            ABFConverterResult missing = client.ConvertOneToOne(Path.Combine(dir, "none.pl"), Path.Combine(dir, "n.abf"), false);
            Assert.True(missing.IsError, missing.Status + " " + missing.Message);
            Assert.Contains("Unable to find", missing.Message);
            // a refused parameter stops the whole request before the server converts anything
            string odd = Path.Combine(dir, "x.zzz"), refusedDir = Path.Combine(dir, "refused");
            File.WriteAllText(odd, "");
            Directory.CreateDirectory(refusedDir);
            ABFConverterResult mismatch = client.ConvertOneToOneAsSameName(new[] { a, odd }, refusedDir, false);
            Assert.True(mismatch.IsError && mismatch.Message.Contains("type mismatch"), mismatch.Status + " " + mismatch.Message);
            // The failed request leaves the folder empty, not even holding a's output.
            Assert.Empty(Directory.GetFiles(refusedDir));
            // a server that exits without opening its pipe is an error, with or without a worker
            foreach (BackgroundWorker worker in new[] { null, new BackgroundWorker() })
            {
                // /bin/true exits at once without opening the pipe. Running the client on a task
                // turns a hang into a failed 20-second wait instead of a stuck test run.
                var gone = new ABFCvtClientProc("Gone", "/bin/true", RawFileType.TestConversionServer, worker, new RDAM_CONVERT_PROCESS_STATUS(a));
                var run = System.Threading.Tasks.Task.Run(() => gone.ConvertOneToOne(a, Path.Combine(dir, "gone.abf"), false));
                Assert.True(run.Wait(20000), "the client waits for a server that has exited");
                Assert.True(run.Result.IsError, run.Result.Status + " " + run.Result.Message);
            }

            var bw = new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            var stages = new List<RDAM_CONVERT_PROCESS_STAGE>();
            // ProgressChanged may run on another thread, so every add and the later checks lock
            // the list.
            bw.ProgressChanged += (s, e) => { lock (stages) stages.Add(((RDAM_CONVERT_PROCESS_STATUS)e.UserState).stage); };
            var withBw = new ABFCvtClientProc(RawFileType.TestConversionServer, bw, new RDAM_CONVERT_PROCESS_STATUS(a));
            Ok(withBw.ConvertOneToOne(a, Path.Combine(dir, "bw.abf"), false));
            // progress arrives asynchronously
            for (int i = 0; i < 100 && !stages.Contains(RDAM_CONVERT_PROCESS_STAGE.Completed); i++) System.Threading.Thread.Sleep(50);
            lock (stages)
            {
                Assert.Contains(RDAM_CONVERT_PROCESS_STAGE.Started, stages);
                Assert.Contains(RDAM_CONVERT_PROCESS_STAGE.Completed, stages);
            }

            ABFConverterResult cancelled = null;
            // cancelled from the worker itself, once it runs
            bw.DoWork += (s, e) => { bw.CancelAsync(); cancelled = withBw.ConvertOneToOne(b, Path.Combine(dir, "cancel.abf"), false); };
            bw.RunWorkerAsync();
            while (bw.IsBusy) System.Threading.Thread.Sleep(50);
            Assert.True(cancelled.IsError, cancelled.Status + " " + cancelled.Message);
            Assert.Contains("Cancel requested", cancelled.Message);
        }

        [Fact]
        public void OutputPathHelpers()
        {
            string dir = SampleFiles.TempDir();
            string f = Path.Combine(dir, "w.abf");
            // A new path passes the check and the check leaves no file behind.
            Assert.True(ABFCvtClientProc.IsOutputPathWritable(f));
            Assert.False(File.Exists(f));
            string message;
            // A path that is an existing directory fails and says why.
            Assert.False(ABFCvtClientProc.IsOutputPathWritable(dir, out message));
            Assert.Equal("Already exists as a Directory", message);
            Assert.False(ABFCvtClientProc.IsOutputPathWritable(Path.Combine(dir, "no", "w.abf")));
            // The temp-folder name is the output's file name without its extension; an empty path
            // throws.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "w"), ABFCvtClientProc.GetPathNameOnTemporalDir(f));
            Assert.Throws<ArgumentException>(() => ABFCvtClientProc.GetPathNameOnTemporalDir(""));
        }
    }
}
