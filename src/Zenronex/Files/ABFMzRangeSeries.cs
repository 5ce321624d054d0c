/*
 * Data-contract subclass of MZ_RANGE_SERIES offering only its isClear constructor.
 */
using System.Runtime.Serialization;

using Telrarel.RDAM;

namespace Zenronex.Files
{
	[DataContract()]
	public class ABFMzRangeSeries : MZ_RANGE_SERIES
	{
		public ABFMzRangeSeries(bool isClear) : base(isClear)
		{
		}
	}
}
