/*
 * Tests two separate areas. The first is how RawFileTypeDict and RawFileTypeInfo recognise raw
 * data by extension or folder layout, together with their per-type availability switch. The second
 * is how XtraDataSerializer round-trips objects as binary or text through byte arrays, streams and
 * files. Each test uses its own folder from SampleFiles.TempDir, so tests never share files on
 * disk.
 */
using System.IO;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class RawTypeAndSerializerTests
    {
        [Fact]
        public void RawFileTypesByExtensionAndFolder()
        {
            string dir = SampleFiles.TempDir();
            // Both .d entries are folders: "a.d" gets an AcqData subfolder and is recognised as
            // AgilentD, while the bare "b.d" comes out as BrukerD.
            string agilent = Path.Combine(dir, "a.d"), bruker = Path.Combine(dir, "b.d"), pl = Path.Combine(dir, "x.pl"), odd = Path.Combine(dir, "x.zzz");
            Directory.CreateDirectory(Path.Combine(agilent, "AcqData"));
            Directory.CreateDirectory(bruker);
            // Empty files are enough here, because .pl is recognised without reading its content
            // and .zzz stays Unknown.
            File.WriteAllText(pl, "");
            File.WriteAllText(odd, "");

            var dict = new RawFileTypeDict(true);
            Assert.Equal(RawFileType.AgilentD, dict.CheckType_RawType(agilent));
            Assert.Equal(RawFileType.BrukerD, dict.CheckType_RawType(bruker));
            Assert.Equal(RawFileType.TestConversionServer, RawFileTypeInfo.GetRawFileType(pl));
            Assert.Equal(RawFileType.Unknown, dict.CheckType_RawType(odd));
            // A path that does not exist throws FileNotFoundException instead of returning
            // Unknown.
            Assert.Throws<FileNotFoundException>(() => dict.CheckType_RawType(Path.Combine(dir, "none.pl")));

            Assert.Equal(".pl", dict.GetExtension(RawFileType.TestConversionServer));
            Assert.Equal("Test conversion server (*.pl)|*.pl", dict.GetFilter(RawFileType.TestConversionServer));
            Assert.True(dict.IsFolder(RawFileType.WatersRaw));
            Assert.Equal("ABFCvtTestSvr.exe", RawFileTypeInfo.GetConversionServerProgName(RawFileType.TestConversionServer));
            Assert.StartsWith("ABFCvtTest", RawFileTypeInfo.GetConversionServerPipeName(RawFileType.TestConversionServer));
            Assert.True(dict.IsRawExtension(".wiff"));

            dict.setAvailable(RawFileType.WatersRaw, false);
            Assert.False(dict.IsAvailable(RawFileType.WatersRaw));
            Assert.True(dict.IsAvailable(RawFileType.ThermoRaw));
            // Any is not a single type, so it cannot be switched on or off.
            Assert.Throws<System.ArgumentException>(() => dict.setAvailable(RawFileType.Any, true));
            dict.setAvailable(RawFileType.WatersRaw, true);

            // a disabled type is unknown unless disabled types are asked for, cached or not, folder or file
            Assert.Equal(RawFileType.TestConversionServer, dict.CheckType_RawType(pl, true));
            dict.setAvailable(RawFileType.TestConversionServer, false);
            dict.setAvailable(RawFileType.AgilentD, false);
            Assert.Equal(RawFileType.Unknown, dict.CheckType_RawType(pl, false));
            Assert.Equal(RawFileType.Unknown, dict.CheckType_RawType(agilent, false));
            Assert.Equal(RawFileType.AgilentD, dict.CheckType_RawType(agilent, true));
            // Re-enables every type switched off above.
            dict.setAllAvailable();
        }

        [Fact]
        public void SerializerRoundTripsBinaryAndText()
        {
            var xds = new XtraDataSerializer();
            byte[] bin, txt;
            xds.Write(out bin, new MZ_RANGE(1.5, 2.5), true);
            xds.Write(out txt, new MZ_RANGE(3, 4), false);
            Assert.Equal(2.5, ((MZ_RANGE)xds.Read(bin, typeof(MZ_RANGE), true)).Max);
            Assert.Contains("<Max>4</Max>", System.Text.Encoding.UTF8.GetString(txt));
            Assert.Equal(4, ((MZ_RANGE)xds.Read(txt, typeof(MZ_RANGE), false)).Max);
            // A 20000-character string checks that a large payload survives the binary round trip
            // intact.
            xds.Write(out byte[] big, new string('x', 20000), true);
            Assert.Equal(20000, ((string)xds.Read(big, typeof(string), true)).Length);

            var ms = new MemoryStream();
            xds.Write(ms, new RT_RANGE(1, 9), true);
            // Write leaves the stream at its end, so it must be rewound before Read.
            ms.Position = 0;
            Assert.Equal(9, ((RT_RANGE)xds.Read(ms, typeof(RT_RANGE), true)).MaxMin);

            string path = Path.Combine(SampleFiles.TempDir(), "x.xml");
            // The file is written and closed in one using block and then reopened for reading in
            // another.
            using (var fs = new FileStream(path, FileMode.Create)) xds.Write(fs, new DummyAnnotation(), false);
            using (var fs = new FileStream(path, FileMode.Open)) Assert.True(((DummyAnnotation)xds.Read(fs, typeof(DummyAnnotation), false)).Check());

            // Wraps an object array whose items are a two-dimensional int array and a string
            // array. Rank reports the outer array's rank of 1, and GetValue gives back each inner
            // array with its shape and values intact.
            var jag = new XDS_MudArray(new object[] { new int[,] { { 1, 2 }, { 3, 4 } }, new[] { "a", "b" } });
            Assert.Equal(1, jag.Rank);
            var arr = (object[])jag.GetValue();
            Assert.Equal(4, ((int[,])arr[0])[1, 1]);
            Assert.Equal("b", ((string[])arr[1])[1]);
        }
    }
}
