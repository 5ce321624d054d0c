/*
 * Pairs one RT range with an m/z range series as a data-contract object whose two members are
 * serialized and can be reassigned only inside the assembly.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Telrarel.RDAM;


namespace Telrarel.RDAM
{
	[DataContract]
	public class RT_RANGE_BOX
	{
		[DataMember]
		public RT_RANGE RtRange { get; internal set; }
		[DataMember]
		public MZ_RANGE_SERIES MzSeries { get; internal set; }

		/// <summary>
		/// Stores both references as given, with no null check, so either property may be null.
		/// </summary>
		public RT_RANGE_BOX(RT_RANGE rtRange, MZ_RANGE_SERIES mzSeries) {
			this.RtRange = rtRange;
			this.MzSeries = mzSeries;
		}
	}
}
