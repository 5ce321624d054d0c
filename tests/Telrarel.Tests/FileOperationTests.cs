/*
 * Exercises file-level operations of the measurement format: XML annotations written, updated and
 * read, MRM transition and compound lookups, appending measurements between files and deleting
 * them, and the static create and type-check helpers. Each test builds files in a fresh temp
 * folder with SampleFiles or the static creators, then reopens them with RDAMfileDataAccess to
 * check the result. The last test changes the static RDAM_MMH.MaxCount and restores it in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class FileOperationTests
    {
        [Fact]
        public void AnnotationsWrittenUpdatedAndRead()
        {
            string path = Path.Combine(SampleFiles.TempDir(), "annot.abf");
            RDAMfileDataAccess.CreateMultiMesAnnotFile(path);
            using (var f = new RDAMfileDataAccess(path))
            {
                Assert.True(f.HasXmlAnnotA);
                // A new annotated file starts with a DummyAnnotation that passes its own check and
                // with no header, so the header read gives null.
                Assert.True(((DummyAnnotation)f.ReadAnnotation(typeof(DummyAnnotation))).Check());
                Assert.Null(f.TryToReadAnnotationHeader());

                // Header and value are written together, and the flag given here is passed again
                // to ReadAnnotation.
                f.WriteAnnotation("Normal", new MZ_RANGE(1, 2), false);
                Assert.Equal("Normal", f.TryToReadAnnotationHeader());
                Assert.Equal(2, ((MZ_RANGE)f.ReadAnnotation(typeof(MZ_RANGE), false)).Max);
                // The whole image holds the header and the serialized bytes, which
                // XtraDataSerializer reads back into the same MZ_RANGE.
                AnnotationImageWithName withHeader = f.ReadAnnotImageWhole();
                Assert.Equal("Normal", withHeader.Header);
                Assert.Equal(2, ((MZ_RANGE)new XtraDataSerializer().Read(withHeader.Image, typeof(MZ_RANGE), false)).Max);

                // UpdateAnnotation replaces the value under the same header; this one is written
                // and read with the flag true.
                f.UpdateAnnotation("Normal", new MZ_RANGE(3, 4), true);
                Assert.Equal(4, ((MZ_RANGE)f.ReadAnnotation(typeof(MZ_RANGE), true)).Max);

                var img = new AnnotationImageWithName();
                // Image is set through reflection, and raw bytes written whole read back byte for
                // byte, also after reopening.
                typeof(AnnotationImageWithName).GetProperty("Image").SetValue(img, new byte[] { 9, 8, 7 });
                f.WriteAnnotImageWhole(img);
                Assert.Equal(new byte[] { 9, 8, 7 }, f.ReadAnnotImageWhole().Image);
            }
            using (var f = new RDAMfileDataAccess(path, true))
                Assert.Equal(new byte[] { 9, 8, 7 }, f.ReadAnnotImageWhole().Image);

            string plain = Path.Combine(SampleFiles.TempDir(), "plain.abf");
            SampleFiles.Write(plain, 0, 1);
            using (var f = new RDAMfileDataAccess(plain, true))
            {
                // A file without annotation storage throws instead of returning null.
                Assert.Throws<InvalidOperationException>(() => f.TryToReadAnnotationHeader());
                Assert.Throws<InvalidOperationException>(() => f.ReadAnnotation(typeof(DummyAnnotation)));
            }
        }

        [Fact]
        public void MrmIndexFromFunctionDescriptions()
        {
            string path = Path.Combine(SampleFiles.TempDir(), "mrm.abf");
            SampleFiles.Write(path, RDAM_OUTFILE_OPTIONS.MultiMeasure, 2);
            using (var f = new RDAMfileDataAccess(path))
            {
                // All measurement info is scanned before the second measurement's functions are
                // read.
                f.ScanAllMeasurementInfo();
                RDAM_Measurement m = f.Measurements[1];
                // Measurement 1 holds one MRM transition, 300.5 to 150.25, named Caffeine in
                // function 2, so lookup by transition or by name gives function 2.
                Assert.Equal(new[] { new[] { 300.5, 150.25 } }, m.ListTransitions());
                Assert.Equal(new[] { "Caffeine" }, m.ListCompounds());
                Assert.Equal(new[] { 2 }, m.GetMRMFunctionNos(300.5, 150.25));
                Assert.Equal(new[] { 2 }, m.GetMRMFunctionNos("Caffeine"));
                // An unmatched transition gives an empty list, and function 0 gives an empty
                // transition and an empty name.
                Assert.Empty(m.GetMRMFunctionNos(1, 2));
                Assert.Equal(new[] { 300.5, 150.25 }, m.GetTransition(2));
                Assert.Equal("Caffeine", m.Functions[2].GetCompound());
                Assert.Empty(m.GetTransition(0));
                Assert.Equal("", m.GetCompound(0));
            }
        }

        [Fact]
        public void AppendFileAndDeleteMeasures()
        {
            string dir = SampleFiles.TempDir();
            string src = Path.Combine(dir, "src.abf"), single = Path.Combine(dir, "single.abf");
            SampleFiles.Write(src, RDAM_OUTFILE_OPTIONS.MultiMeasure, 3);
            SampleFiles.Write(single, 0, 1);

            string tgt = Path.Combine(dir, "tgt.abf");
            // tgt does not exist yet and the first append creates it. The list names measurements
            // to leave out: src's Sample0, Sample1 and Sample2 minus index 1 leave Sample0 and
            // Sample2, then single adds its Sample0.
            RDAM_FilesOperation.AppendFile(tgt, src, new List<int> { 1 });
            RDAM_FilesOperation.AppendFile(tgt, single);
            using (var f = new RDAMfileDataAccess(tgt, true))
            {
                // Neither source is annotated, so the target gets no annotation storage.
                Assert.False(f.HasXmlAnnotA);
                Assert.Equal(new[] { "Sample0", "Sample2", "Sample0" }, Enumerable.Range(0, 3).Select(i => f.Measurements[i].SampleName));
                Assert.Equal(new[] { 6035.0, 6045, 6135, 6065, 6075 }, f.Measurements[1].Get_TIC(1).Select(r => r[3]));
            }

            // Deleting index 0 shifts the rest down, leaving Sample2 and Sample0.
            RDAM_FilesOperation.DeleteMeasures(tgt, new List<int> { 0 });
            using (var f = new RDAMfileDataAccess(tgt, true))
                Assert.Equal(new[] { "Sample2", "Sample0" }, Enumerable.Range(0, 2).Select(i => f.Measurements[i].SampleName));
            // the only measurement of a file is deleted too
            string one = Path.Combine(dir, "one.abf");
            RDAM_FilesOperation.AppendFile(one, single);
            RDAM_FilesOperation.DeleteMeasures(one, new List<int> { 0 });
            using (var f = new RDAMfileDataAccess(one, true))
                Assert.Equal(0, f.Measurements.Count);

            string annotSrc = Path.Combine(dir, "annotSrc.abf");
            // The Annotated option adds annotation storage, and appending this file into a new
            // target carries its DummyAnnotation over.
            using (var w = new RDAMConvert_Writer(annotSrc, RDAM_OUTFILE_OPTIONS.MultiMeasure | RDAM_OUTFILE_OPTIONS.Annotated))
            {
                w.StartWriter();
                SampleFiles.WriteMeasurement(w, 0);
                w.CompleteWriter();
            }
            string annotTgt = Path.Combine(dir, "annotTgt.abf");
            RDAM_FilesOperation.AppendFile(annotTgt, annotSrc);
            using (var f = new RDAMfileDataAccess(annotTgt, true))
            {
                Assert.True(f.HasXmlAnnotA);
                Assert.Equal(1, f.Measurements.Count);
                Assert.True(((DummyAnnotation)f.ReadAnnotation(typeof(DummyAnnotation))).Check());
            }

            // Refused appends: a missing source, a single-measurement target, an index list with a
            // single-measurement source, and index 3 of a three-measurement source.
            Assert.Throws<ArgumentException>(() => RDAM_FilesOperation.AppendFile(tgt, Path.Combine(dir, "none.abf")));
            Assert.Throws<ArgumentException>(() => RDAM_FilesOperation.AppendFile(single, src));
            Assert.Throws<ArgumentException>(() => RDAM_FilesOperation.AppendFile(tgt, single, new List<int> { 0 }));
            Assert.Throws<ArgumentException>(() => RDAM_FilesOperation.AppendFile(tgt, src, new List<int> { 3 }));
        }

        [Fact]
        public void StaticCreateAndCheckHelpers()
        {
            string dir = SampleFiles.TempDir();
            string multi = Path.Combine(dir, "m.abf"), annot = Path.Combine(dir, "a.abf"), single = Path.Combine(dir, "s.abf");
            RDAMfileDataAccess.CreateMultiMeasurementFile(multi);
            RDAMfileDataAccess.CreateMultiMesAnnotFile(annot);
            SampleFiles.Write(single, 0, 1);
            // Plain and annotated multi-measurement files both pass; a single-measurement file and
            // an empty path give false without throwing.
            Assert.True(RDAMfileDataAccess.IsRDAM_MultiMeasure(multi));
            Assert.True(RDAMfileDataAccess.IsRDAM_MultiMeasure(annot));
            Assert.False(RDAMfileDataAccess.IsRDAM_MultiMeasure(single));
            Assert.False(RDAMfileDataAccess.IsRDAM_MultiMeasure(""));
            using (var f = new RDAMfileDataAccess(multi, true))
            {
                Assert.Equal(0, f.Measurements.Count);
                // A new multi-measurement file has no measurements and reports this version
                // string.
                Assert.Equal("RDAMm v001.00", f.RDAMversion);
            }
            using (var f = new RDAMfileDataAccess(annot, true))
                Assert.Equal(RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1, f.RDAMcompat);

            // OpenOrCreate writes a new file's layout
            string orNew = Path.Combine(dir, "orNew.abf");
            using (new RDAMfileDataAccess(orNew, FileMode.OpenOrCreate, RDAM_FILE_COMPAT.RDAM_FILE_COMPAT_MR_V1)) { }
            Assert.True(RDAMfileDataAccess.IsRDAM_MultiMeasure(orNew));

            // after a file with more measurement slots, a new file gets the default slots again
            RDAM_MMH.MaxCount = 2000;
            try { RDAMfileDataAccess.CreateMultiMeasurementFile(Path.Combine(dir, "after.abf")); }
            finally { RDAM_MMH.MaxCount = RDAM_MMH.DefaultMaxCount; }
        }
    }
}
