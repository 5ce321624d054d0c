/*
 * Checks that XDS_ArrayExpander flattens multi-rank int and string arrays and rebuilds them from
 * the flat array and a list of dimensions. One of those dimensions may be null, in which case it
 * is inferred.
 */
using System;
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class ArrayExpanderTests
    {
        [Fact]
        public void ExpandsAndReassemblesMultiRankArrays()
        {
            var a = new int[2, 3, 4];
            for (int i = 0; i < 2; i++) for (int j = 0; j < 3; j++) for (int k = 0; k < 4; k++) a[i, j, k] = i * 100 + j * 10 + k;
            int[] flat = XDS_ArrayExpander.ArrayExpandInt(a);
            // Flattening is row-major: a[1,2,3] sits at 1*12 + 2*4 + 3 = 23, the last slot.
            Assert.Equal(123, flat[23]);
            Assert.Equal(a, (int[,,])XDS_ArrayExpander.ArrayReassemble(flat, new[] { 2, 3, 4 }));
            // The null dimension is worked out as 24 / (2*4) = 3.
            Assert.Equal(a, (int[,,])XDS_ArrayExpander.ArrayReassemble(flat, new int?[] { 2, null, 4 }));

            var s = XDS_ArrayExpander.ArrayExpandString(new[,] { { "a", "b" }, { "c", "d" } });
            Assert.Equal("d", ((string[,])XDS_ArrayExpander.ArrayReassemble(s, new[] { 2, 2 }))[1, 1]);

            // Each of these throws ArgumentException: 5*5 = 25 does not match 24 elements, 25
            // elements are not a multiple of 2*4, and two null dimensions cannot both be inferred.
            Assert.Throws<ArgumentException>(() => XDS_ArrayExpander.ArrayReassemble(flat, new[] { 5, 5 }));
            Assert.Throws<ArgumentException>(() => XDS_ArrayExpander.ArrayReassemble(new int[25], new int?[] { 2, null, 4 }));
            Assert.Throws<ArgumentException>(() => XDS_ArrayExpander.ArrayReassemble(flat, new int?[] { null, null, 4 }));
        }
    }
}
