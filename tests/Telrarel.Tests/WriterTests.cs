/*
 * Writes files through SampleFiles in the single, multi-measure, annotated and separate-file
 * layouts, then reopens them with RDAMfileDataAccess. It checks version, compat, measurement count
 * and header values, and it checks which existing destinations a new RDAMConvert_Writer refuses.
 * An option value of 0 writes one measurement to a single file.
 */
using System;
using System.IO;
using System.Linq;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class WriterTests
    {
        [Fact]
        public void SingleMeasurementFileIsWrittenAndOpened()
        {
            string path = Path.Combine(SampleFiles.TempDir(), "single.abf");
            SampleFiles.Write(path, 0, 1);
            using (var f = new RDAMfileDataAccess(path, true))
            {
                Assert.False(f.IsMultiMeasure);
                Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_RP_V1, f.RDAMcompat);
                Assert.Equal("RDAM v001.01", f.RDAMversion);
                Assert.Equal(1, f.Measurements.Count);
                RDAM_Measurement m = f.Measurements[0];
                Assert.Equal("Sample0", m.SampleName);
                Assert.Equal("Instr", m.InstrumentName);
                Assert.Equal(new[] { 1, 2, 3 }, m.ListFunctionNos());
                // The largest intensity is function 1's 100 at scan 3, and the spectra count is
                // 5+4+3 = 12 over the three functions.
                Assert.Equal(100, m.Header.SmryMS.MaxIntensity);
                Assert.Equal(12u, m.Header.SmryMS.NumSpectra);
            }
        }
    
        [Fact]
        public void MultiAndAnnotatedMultiFiles()
        {
            string dir = SampleFiles.TempDir();
            string multi = Path.Combine(dir, "multi.abf");
            SampleFiles.Write(multi, RDAM_OUTFILE_OPTIONS.MultiMeasure, 2);
            // The static check reads the layout without opening an RDAMfileDataAccess.
            Assert.True(RDAMfileDataAccess.IsRDAM_MultiMeasure(multi));
            using (var f = new RDAMfileDataAccess(multi, true))
            {
                Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1, f.RDAMcompat);
                Assert.False(f.HasXmlAnnotA);
                Assert.Equal(2, f.Measurements.Count);
                RDAM_Measurement m0 = f.Measurements[0], m1 = f.Measurements[1];
                Assert.Equal("Sample1", m1.SampleName);
                // the measurement read first still reads its own data
                Assert.Equal(35, m0.Get_TIC(1)[0][3], 3);
                // Measurement 1 adds 1000 to every intensity, so its first TIC is 3035 where
                // measurement 0's is 35.
                Assert.Equal(3035, m1.Get_TIC(1)[0][3], 3);
                // This file was written without Annotated, so reading an annotation throws.
                Assert.Throws<InvalidOperationException>(() => f.ReadAnnotation(typeof(DummyAnnotation)));
            }

            string annot = Path.Combine(dir, "annot.abf");
            // CompleteWriter is called after each measurement, and the last call also writes the
            // header "Normal" and an RT_RANGE that is later read back by its type.
            using (var w = new RDAMConvert_Writer(annot, RDAM_OUTFILE_OPTIONS.MultiMeasure | RDAM_OUTFILE_OPTIONS.Annotated))
            {
                w.StartWriter();
                SampleFiles.WriteMeasurement(w, 0);
                w.CompleteWriter();
                SampleFiles.WriteMeasurement(w, 1);
                w.CompleteWriter("Normal", new RT_RANGE(1, 2));
            }
            using (var f = new RDAMfileDataAccess(annot, true))
            {
                Assert.True(f.HasXmlAnnotA && f.IsMultiMeasure);
                Assert.Equal(2, f.Measurements.Count);
                Assert.Equal("Normal", f.TryToReadAnnotationHeader());
                Assert.Equal(2, ((RT_RANGE)f.ReadAnnotation(typeof(RT_RANGE))).MaxMin);
                Assert.Equal("Sample1", f.Measurements[1].SampleName);
            }
        }

        [Fact]
        public void SeparateFilesAppendOverwriteAndRefusals()
        {
            string dir = SampleFiles.TempDir();
            string sep = Path.Combine(dir, "sep");
            // With SeparateFiles the path becomes a folder holding one MesNNNFncNNN.abf file per
            // measurement and function, 2 x 3 = 6 in all.
            SampleFiles.Write(sep, RDAM_OUTFILE_OPTIONS.SeparateFiles, 2);
            Assert.Equal(new[] { "Mes001Fnc001.abf", "Mes001Fnc002.abf", "Mes001Fnc003.abf", "Mes002Fnc001.abf", "Mes002Fnc002.abf", "Mes002Fnc003.abf" },
                Directory.GetFiles(sep).Select(Path.GetFileName).OrderBy(x => x));
            using (var f = new RDAMfileDataAccess(Path.Combine(sep, "Mes002Fnc003.abf"), true))
            {
                RDAM_Measurement m = f.Measurements[0];
                Assert.Equal("Sample1", m.SampleName);
                Assert.Equal(new[] { 3 }, m.ListFunctionNos());
                // Mes002Fnc003.abf holds only function 3 of Sample1, with its 3 scans.
                Assert.Equal(3, m.GetFunction(0).GetCurrent() is RDAM_FunctionElem fe ? fe.GetScanCount() : 0);
            }
            // A new writer refuses the folder once it exists.
            Assert.Throws<ApplicationException>(() => new RDAMConvert_Writer(sep, RDAM_OUTFILE_OPTIONS.SeparateFiles));

            string multi = Path.Combine(dir, "multi.abf");
            SampleFiles.Write(multi, RDAM_OUTFILE_OPTIONS.MultiMeasure, 1);
            // Append adds two measurements after the one already there, making 3. Numbering
            // restarts at Sample0 for each write, so index 2 is Sample1.
            SampleFiles.Write(multi, RDAM_OUTFILE_OPTIONS.MultiMeasure | RDAM_OUTFILE_OPTIONS.Append, 2);
            using (var f = new RDAMfileDataAccess(multi, true))
            {
                Assert.Equal(3, f.Measurements.Count);
                Assert.Equal("Sample0", f.Measurements[0].SampleName);
                Assert.Equal("Sample1", f.Measurements[2].SampleName);
                Assert.Equal(new[] { 1, 2, 3 }, f.Measurements[2].ListFunctionNos());
            }
            // An existing multi-measure file is refused without Append or Overwrite.
            Assert.Throws<ApplicationException>(() => new RDAMConvert_Writer(multi, RDAM_OUTFILE_OPTIONS.MultiMeasure));

            string single = Path.Combine(dir, "single.abf");
            SampleFiles.Write(single, 0, 1);
            // Appending to a single-measurement file is refused.
            Assert.Throws<ApplicationException>(() => new RDAMConvert_Writer(single, RDAM_OUTFILE_OPTIONS.Append | RDAM_OUTFILE_OPTIONS.MultiMeasure));
            // Overwrite replaces the three measurements with one.
            SampleFiles.Write(multi, RDAM_OUTFILE_OPTIONS.Overwrite | RDAM_OUTFILE_OPTIONS.MultiMeasure, 1);
            using (var f = new RDAMfileDataAccess(multi, true))
                Assert.Equal(1, f.Measurements.Count);
        }
    }
}
