using Telrarel.RDAM;
using Xunit;

namespace Telrarel.Tests
{
    public class RangeSeriesTests
    {
        [Fact]
        public void IncludeIntoEmptySeries()
        {
            var s = new MZ_RANGE_SERIES(new MZ_RANGE(100, 200));
            Assert.Equal(1, s.Count);
            Assert.Equal(100, s[0].Min);
        }
    }
}
