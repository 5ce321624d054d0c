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
                Assert.Equal(100, m.Header.SmryMS.MaxIntensity);
                Assert.Equal(12u, m.Header.SmryMS.NumSpectra);
            }
        }
    }
}
