/*
 * Serializable subclass of the retention-time range series that only forwards the clear flag.
 */
using System.Runtime.Serialization;
using Telrarel.RDAM;

namespace Zenronex.Files
{
    [DataContract]
    public class ABFRtMzRangeSeries : RT_RANGE_SERIES
    {
        /// <summary>
        /// True starts selecting nothing; false selects every range.
        /// </summary>
        public ABFRtMzRangeSeries(bool isClear)
            : base(isClear)
        {
        }
    }
}
