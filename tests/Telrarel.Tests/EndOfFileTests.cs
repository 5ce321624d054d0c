/*
 * Checks that WriteEndOfFile cuts a measurement file at the current position: with Position set to
 * 100, exactly the first 100 bytes remain.
 */
using System.IO;
using System.Linq;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class EndOfFileTests
    {
        [Fact]
        public void WriteEndOfFileTruncatesAtPosition()
        {
            string path = Path.Combine(SampleFiles.TempDir(), "eof.abf");
            SampleFiles.Write(path, RDAM_OUTFILE_OPTIONS.MultiMeasure, 1);
            byte[] before = File.ReadAllBytes(path);
            using (var f = new RDAMfileDataAccess(path))
            {
                f.Position = 100;
                f.WriteEndOfFile();
            }
            byte[] after = File.ReadAllBytes(path);
            Assert.Equal(100, after.Length);
            // The kept bytes followed by the original tail rebuild the original file, so the
            // prefix is unchanged.
            Assert.Equal(before, after.Concat(before.Skip(100)));
        }
    }
}
