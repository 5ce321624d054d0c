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
            using (IABFFile f = new ABFFile(path))
            {
                Assert.Equal(path, f.FilePath);
                Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1, f.FileCompatibility);
                Assert.Equal("RDAMm v001.00", f.FileVersion);
                Assert.Equal(typeof(RDAMfileDataAccess).Assembly.GetName().Version.ToString(), f.DllVersion);
                Assert.Equal(2, f.Measurements.Count);
                Assert.Equal("Sample1", f.Measurements[1].SampleName);

                f.WriteAnnotation(new MZ_RANGE(5, 6), false);
                Assert.Equal(6, ((MZ_RANGE)f.ReadAnnotation(typeof(MZ_RANGE), false)).Max);
                f.UpdateAnnotation(new MZ_RANGE(7, 8));
                Assert.Equal(8, ((MZ_RANGE)f.ReadAnnotation(typeof(MZ_RANGE))).Max);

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
                var fns = (ABFFunctionCollection)f.Measurements[0].Functions;
                Assert.Equal(3, fns.Count);
                var types = new List<ABFFunctionTypes>();
                foreach (ABFFunction x in fns) types.Add(x.FunctionType);
                Assert.Equal("MS,MS,MS", string.Join(",", types));
                ABFFunction f1 = fns[0], f2 = fns[1], f3 = fns[2];
                Assert.Equal("Q1 Scan", f1.MSScanType);
                Assert.Equal("2", f2.MSEvent);
                Assert.True(f3.IsMRM);
                Assert.Equal("Caffeine", f3.GetCompound());

                Assert.Equal(new[] { 35.0, 135, 75 }, f1.Get_TIC(ABFMsPolarity.Positive).Select(r => r[3]));
                Assert.Equal(new[] { 65.0 }, f1.Get_TIC(ABFMsLevel.MS1Only, ABFMsPolarity.Negative).Select(r => r[3]).Skip(1));
                Assert.Equal(new[] { 20.0, 20, 100, 40, 50 }, f1.Get_BPC().Select(r => r[3]));
                Assert.Equal(new[] { 20.0, 20, 100, 20, 20 }, f1.Get_XIC(200, 0.5).Select(r => r[3]));
                Assert.Equal(new[] { 60.0, 60 }, f2.Get_XIC(200.1, 0.1, ABFMsLevel.MS1Only, ABFMsPolarity.Positive).Select(r => r[3]));
                Assert.Equal(new[] { 120.0, 9 }, f2.Get_Spectrum(2).Last());
                Assert.Equal(3u, f2.RT2Scan(3.05));
                Assert.Equal(2.1, f2.Scan2RT(2).Value, 6);
            }
        }
    }
}
