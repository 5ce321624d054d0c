/*
 * Tests the m/z and retention-time range series: building one from a single range, a boundary
 * value or a whole/none flag, then adding includes and excludes and checking the sorted ranges
 * that result. The helpers Sections and Ranges turn a series into space-separated "min-max" text,
 * so each expected state is checked with one string comparison. The m/z test covers joining
 * overlaps, cutting holes and MergeRanges, which returns a new series. The RT test checks that
 * each time section keeps its own m/z series as sections are split and joined.
 */
using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class RangeSeriesTests
    {
        [Fact]
        public void MzIncludeExcludeAndMerge()
        {
            var s = new MZ_RANGE_SERIES(new MZ_RANGE(100, 200));
            Assert.False(s.IsSelectedNone);
            s.AddRange(new MZ_RANGE(300, 400), RDAM_RangeOpt_InEx.Include);
            // 150-320 overlaps both 100-200 and 300-400, so all three become the one range
            // 100-400.
            s.AddRange(new MZ_RANGE(150, 320), RDAM_RangeOpt_InEx.Include);
            Assert.Equal("100-400", Ranges(s));

            // Excluding 200-250 cuts a hole, and each cut end stays a bound of its neighbour,
            // giving 100-200 and 250-400.
            s.AddRange(new MZ_RANGE(200, 250), RDAM_RangeOpt_InEx.Exclude);
            Assert.Equal("100-200 250-400", Ranges(s));

            var m = s.MergeRanges(new MZ_RANGE_SERIES(new MZ_RANGE(500, 600)), RDAM_RangeOpt_InEx.Include);
            Assert.Equal("100-200 250-400 500-600", Ranges(m));
            // MergeRanges builds its result as a new series, so s still lacks 500-600.
            Assert.Equal("100-200 250-400", Ranges(s));
            // A parameterless series selects the whole axis, so excluding it leaves nothing, which
            // MergeRanges returns as null.
            Assert.Null(new MZ_RANGE_SERIES(new MZ_RANGE(1, 2)).MergeRanges(new MZ_RANGE_SERIES(), RDAM_RangeOpt_InEx.Exclude));
            // a series that selects nothing adds and takes away nothing
            Assert.Equal("1-2", Ranges(new MZ_RANGE_SERIES(new MZ_RANGE(1, 2)).MergeRanges(new MZ_RANGE_SERIES(true), RDAM_RangeOpt_InEx.Include)));
            Assert.Equal("1-2", Ranges(new MZ_RANGE_SERIES(new MZ_RANGE(1, 2)).MergeRanges(new MZ_RANGE_SERIES(true), RDAM_RangeOpt_InEx.Exclude)));
        }

        [Fact]
        public void MzBoundariesAndWholeNoneStates()
        {
            var whole = new MZ_RANGE_SERIES();
            Assert.True(whole.IsSelectedWhole);
            whole.AddRange(new MZ_RANGE(1, 2), RDAM_RangeOpt_InEx.Include);
            Assert.True(whole.IsSelectedWhole);

            var none = new MZ_RANGE_SERIES(true);
            Assert.True(none.IsSelectedNone);
            none.AddRange(new MZ_RANGE(1, 2), RDAM_RangeOpt_InEx.Exclude);
            Assert.True(none.IsSelectedNone);

            // UpperSide at 150 selects from the start of the axis up to 150, so the series has an
            // upper bound but no lower bound.
            var below = new MZ_RANGE_SERIES(150, RDAM_RangeOpt_Direction.UpperSide);
            Assert.False(below.HasMinBoundary);
            Assert.True(below.HasMaxBoundary);
            Assert.Equal(150, below[0].Max);
            Assert.Equal("500-" + MZ_RANGE.MaxValue, Ranges(new MZ_RANGE_SERIES(500, RDAM_RangeOpt_Direction.LowerSide)));
            var cut = new MZ_RANGE_SERIES();
            // Excluding everything up to 500 from the whole axis leaves 500 up to
            // MZ_RANGE.MaxValue, the same result as the LowerSide series above.
            cut.AddRange(500, RDAM_RangeOpt_Direction.UpperSide, RDAM_RangeOpt_InEx.Exclude);
            Assert.Equal("500-" + MZ_RANGE.MaxValue, Ranges(cut));

            // A null range stands for the whole m/z axis.
            Assert.True(new MZ_RANGE_SERIES(null, RDAM_RangeOpt_InEx.Include).IsSelectedWhole);
            Assert.True(new MZ_RANGE_SERIES(null, RDAM_RangeOpt_InEx.Exclude).IsSelectedNone);
        }

        [Fact]
        public void RtIncludeExcludeKeepsMzSeries()
        {
            // Starts with one section, RT 1-5, that carries the m/z series 100-200.
            var s = new RT_RANGE_SERIES(new RT_RANGE(1, 5), new MZ_RANGE(100, 200), RDAM_RangeOpt_InEx.Include);
            s.AddRange(new RT_RANGE(8, 10), RDAM_RangeOpt_InEx.Include);
            Assert.Equal(2, s.Count);
            Assert.Equal(8, s[1].RtRange.MinMin);
            Assert.Equal(100, s[0].MzSeries[0].Min);

            // Excluding 2-3 splits the section 1-5 into 1-2 and 3-5, so the count rises from 2 to
            // 3.
            s.AddRange(new RT_RANGE(2, 3), RDAM_RangeOpt_InEx.Exclude);
            Assert.Equal(3, s.Count);
            Assert.Equal(2, s[0].RtRange.MaxMin);
            Assert.Equal(3, s[1].RtRange.MinMin);

            // an exclude at construction cuts from the whole time axis
            var ex = new RT_RANGE_SERIES(new RT_RANGE(2, 3), RDAM_RangeOpt_InEx.Exclude);
            Assert.Equal(2, ex.Count);
            Assert.Equal(2, ex[0].RtRange.MaxMin);
            Assert.Equal(3, ex[1].RtRange.MinMin);
            // The m/z axis starts at 0, so excluding 150-250 from the whole axis leaves 0-150 and
            // 250-MaxValue.
            Assert.Equal("0-150 250-" + MZ_RANGE.MaxValue, Ranges(new MZ_RANGE_SERIES(new MZ_RANGE(150, 250), RDAM_RangeOpt_InEx.Exclude)));

            // boundaries mirror the m/z series: UpperSide selects up to it, LowerSide from it
            var upTo = new RT_RANGE_SERIES(4, RDAM_RangeOpt_Direction.UpperSide);
            // The time axis also starts at 0, so UpperSide at 4 gives the single section 0-4.
            Assert.Equal("0-4", Sections(upTo));
            Assert.Equal("4-" + RT_RANGE.MaxMinValue, Sections(new RT_RANGE_SERIES(4, RDAM_RangeOpt_Direction.LowerSide)));

            // touching sections with the same m/z series are joined, the first two included
            var joined = new RT_RANGE_SERIES(new RT_RANGE(2, 5));
            joined.AddRange(new RT_RANGE(8, 10), RDAM_RangeOpt_InEx.Include);
            joined.AddRange(new RT_RANGE(4, 9), RDAM_RangeOpt_InEx.Include);
            Assert.Equal("2-10", Sections(joined));
            // an include across two sections with their own m/z series keeps its own between them
            var two = new RT_RANGE_SERIES(new RT_RANGE(2, 5), new MZ_RANGE(100, 200), RDAM_RangeOpt_InEx.Include);
            two.AddRange(new RT_RANGE(8, 10), new MZ_RANGE_SERIES(new MZ_RANGE(300, 400)), RDAM_RangeOpt_InEx.Include);
            two.AddRange(new RT_RANGE(4, 9), new MZ_RANGE_SERIES(new MZ_RANGE(500, 600)), RDAM_RangeOpt_InEx.Include);
            Assert.Equal("2-4 4-5 5-8 8-9 9-10", Sections(two));
            Assert.Equal("500-600", Ranges(two[2].MzSeries));

            Assert.True(new RT_RANGE_SERIES().IsSelectedWhole);
            Assert.True(new RT_RANGE_SERIES(true).IsSelectedNone);
        }

        /// <summary>
        /// Lists each section's MinMin-MaxMin in the series' own order.
        /// </summary>
        static string Sections(RT_RANGE_SERIES s)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (RT_RANGE_BOX b in s) parts.Add(b.RtRange.MinMin + "-" + b.RtRange.MaxMin);
            return string.Join(" ", parts);
        }

        /// <summary>
        /// Lists each m/z range as Min-Max in the series' own order.
        /// </summary>
        static string Ranges(MZ_RANGE_SERIES s)
        {
            var parts = new System.Collections.Generic.List<string>();
            foreach (MZ_RANGE r in s) parts.Add(r.Min + "-" + r.Max);
            return string.Join(" ", parts);
        }
    }
}
