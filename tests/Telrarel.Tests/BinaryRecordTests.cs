/*
 * Round-trips the binary record types: a VL_Data packed with every supported type, VK_Data
 * key-value records, and a VLdata_File holding records with an end-of-section mark. Values must be
 * unpacked in the order they were packed, because each UnpackData call takes the next value from
 * the image.
 */
using System;
using System.IO;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class BinaryRecordTests
    {
        [Fact]
        public void VLDataPacksAndUnpacksEveryType()
        {
            var when = new DateTime(2020, 1, 2, 3, 4, 5);
            var inner = new VL_Data(new byte[] { 7, 8 });
            // The buffer size is the estimate for the first fifteen values plus extra bytes for
            // the fixed-length string, the byte array and the nested record. The size must be
            // exact: packing one more byte throws, and after unpacking no byte remains.
            var vd = new VL_Data((uint)(VL_Data.EstimateImageSize("ab", true, 'c', (short)-2, (ushort)3, -4, 5u, -6L, 7UL,
                1.5f, 2.5, TimeSpan.FromSeconds(90), when, (byte)9, 1.25m) + 2 + 4 + 2 + 6));
            vd.PackData("ab"); vd.PackData(true); vd.PackData('c'); vd.PackData((short)-2); vd.PackData((ushort)3);
            vd.PackData(-4); vd.PackData(5u); vd.PackData(-6L); vd.PackData(7UL); vd.PackData(1.5f); vd.PackData(2.5);
            vd.PackData(TimeSpan.FromSeconds(90)); vd.PackData(when); vd.PackData((byte)9); vd.PackData(1.25m);
            vd.PackData("XY", 2); vd.PackData(new byte[] { 1, 2 }, 2); vd.PackData(inner);
            Assert.Throws<ArgumentOutOfRangeException>(() => vd.PackData((byte)0));

            // This argument-less UnpackData call starts the read. As the VL_Data(4) case below
            // shows, a typed read without it throws InvalidOperationException.
            vd.UnpackData();
            vd.UnpackData(out string s); Assert.Equal("ab", s);
            vd.UnpackData(out bool b); Assert.True(b);
            vd.UnpackData(out char c); Assert.Equal('c', c);
            vd.UnpackData(out short sh); Assert.Equal(-2, sh);
            vd.UnpackData(out ushort us); Assert.Equal(3, us);
            vd.UnpackData(out int i); Assert.Equal(-4, i);
            vd.UnpackData(out uint ui); Assert.Equal(5u, ui);
            vd.UnpackData(out long l); Assert.Equal(-6L, l);
            vd.UnpackData(out ulong ul); Assert.Equal(7UL, ul);
            vd.UnpackData(out float f); Assert.Equal(1.5f, f);
            vd.UnpackData(out double d); Assert.Equal(2.5, d);
            vd.UnpackData(out TimeSpan ts); Assert.Equal(90, ts.TotalSeconds);
            vd.UnpackData(out DateTime dt); Assert.Equal(when, dt);
            vd.UnpackData(out byte by); Assert.Equal(9, by);
            vd.UnpackData(out decimal m); Assert.Equal(1.25m, m);
            // The fixed-length string is read back with the same length it was packed with.
            vd.UnpackData(2, out string asc); Assert.Equal("XY", asc);
            vd.UnpackData(out byte[] arr); Assert.Equal(new byte[] { 1, 2 }, arr);
            // The nested record comes back as a VL_Data holding its two bytes.
            vd.UnpackData(out VL_Data nested); Assert.Equal(2u, nested.DatLen);
            Assert.Equal(0, vd.RemainByte());

            Assert.Throws<InvalidOperationException>(() => { new VL_Data(4).UnpackData(out int x); });
            // the string length prefix is 16 bits
            Assert.Throws<ArgumentOutOfRangeException>(() => new VL_Data(70010).PackData(new string('a', 70000)));
        }

        [Fact]
        public void VKDataRoundTripsKeyAndValue()
        {
            // VK_Data keeps the value's type with the key: a double is tagged VK_DATA_DOUBLE, and
            // a string value comes back as a string.
            var rec = new VK_Data("PcM", 512.25).Pack();
            var back = new VK_Data(rec);
            Assert.Equal("PcM", back.Key);
            Assert.Equal(VK_DATA_TYPE.VK_DATA_DOUBLE, back.Type);
            Assert.Equal(512.25, back.Val);

            var str = new VK_Data(new VK_Data("name", "abc").Pack());
            Assert.Equal("abc", str.Val);
        }

        [Fact]
        public void VLDataFileWritesRecordsAndEndOfSection()
        {
            string path = Path.GetTempFileName();
            try
            {
                using (var f = new VLdata_File(path, FileMode.Create))
                {
                    // The record written after WriteEOS lies beyond the end-of-section mark, so
                    // reading the section yields only the first two records.
                    f.Write(new VL_Data(new byte[] { 1, 2, 3 }));
                    f.Write(new VL_Data(new byte[] { 4 }));
                    f.WriteEOS();
                    f.Write(new VL_Data(new byte[] { 5 }));
                }
                using (var f = new VLdata_File(path, FileMode.Open, true))
                {
                    var recs = new System.Collections.Generic.List<VL_Data>(f.ReadLoop());
                    Assert.Equal(2, recs.Count);
                    Assert.Equal(3u, recs[0].DatLen);
                    recs[1].UnpackData(); recs[1].UnpackData(out byte b);
                    Assert.Equal(4, b);
                    // Reading past the mark gives null, not the record written after it.
                    Assert.Null(f.Read());
                    // read afresh at the end-of-section mark, it ends the section at once
                    f.Seek(12, SeekOrigin.Begin);
                    // As in RDAMfileDataBlock.LocateStart, the seek is followed by ResetRead so
                    // that the next read starts fresh at the new position.
                    f.ResetRead();
                    Assert.Null(f.Read());
                }
                // An empty file makes Read return null instead of throwing.
                File.WriteAllBytes(path, new byte[0]);
                using (var f = new VLdata_File(path, FileMode.Open, true))
                    Assert.Null(f.Read());
            }
            finally { File.Delete(path); }
        }
    }
}
