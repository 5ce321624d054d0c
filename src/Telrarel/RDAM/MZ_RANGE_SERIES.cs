/*
 * Models a selection on the m/z axis as an ordered list of ranges plus two flags. With neither
 * flag and no ranges the whole axis is selected; with both flags and no ranges nothing is. The
 * AddRange overloads include or exclude a half-axis at a boundary, or a single range, by
 * rebuilding the list in one pass over the old one. MergeRanges applies a whole series by feeding
 * its elements to those overloads on a copy. Equals compares flags and range endpoints, and
 * GetHashCode goes through ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;			// for conditional DEBUG directive
using System.Runtime.Serialization;

namespace Telrarel.RDAM
{
	[DataContract()]
	public class MZ_RANGE_SERIES
	{
		[DataMember()]
		protected List<MZ_RANGE> ranges = new List<MZ_RANGE>();
		[DataMember()]
		protected bool hasMinBoundary;
		[DataMember()]
		protected bool hasMaxBoundary;

		public bool HasMinBoundary { get { return this.hasMinBoundary; } }
		public bool HasMaxBoundary { get { return this.hasMaxBoundary; } }

		public int Count { get { return this.ranges.Count; } }

		/// <summary>
		/// Setting false does nothing, and setting true drops all ranges and both flags.
		/// IsSelectedNone behaves the same way but sets both flags instead.
		/// </summary>
		public bool IsSelectedWhole {
			get {
				return (this.hasMinBoundary == false) && (this.hasMaxBoundary == false) && (this.ranges.Count == 0);
			}
			set {
				if (value) {
					this.hasMinBoundary = this.hasMaxBoundary = false;
					this.ranges = new List<MZ_RANGE>();
				}
			}
		}

		public bool IsSelectedNone {
			get {
				return (this.hasMinBoundary && this.hasMaxBoundary && (this.ranges.Count == 0));
			}
			set {
				if (value) {
					this.hasMinBoundary = this.hasMaxBoundary = true;
					this.ranges = new List<MZ_RANGE>();
				}
			}
		}

		public MZ_RANGE this[int n] { get { return this.ranges[n]; } }

		public MZ_RANGE_SERIES()
		{
		}

		public MZ_RANGE_SERIES(bool isClear)
			: this()
		{
			if (isClear) {
				this.hasMinBoundary = this.hasMaxBoundary = true;		// now hasMaxBoundary == IsSelectedNone
			}
			else
			{
				this.hasMinBoundary = this.hasMaxBoundary = false;
			}
		}

		/// <summary>
		/// Starts from nothing selected and includes one side of boundary; AddRange shows which
		/// side UpperSide and LowerSide cover.
		/// </summary>
		public MZ_RANGE_SERIES(double boundary, RDAM_RangeOpt_Direction direction)
			: this(true)
		{
			this.AddRange(boundary, direction, RDAM_RangeOpt_InEx.Include);
		}

		public MZ_RANGE_SERIES(MZ_RANGE mzRange, RDAM_RangeOpt_InEx inEx)
			: this(inEx == RDAM_RangeOpt_InEx.Include)	// an include grows from nothing, an exclude cuts from the whole
		{
			this.AddRange(mzRange, inEx);
		}

		public MZ_RANGE_SERIES(MZ_RANGE mzRange)
			: this(mzRange, RDAM_RangeOpt_InEx.Include)
		{
		}

		// All elements should be m/z-wise enclosed (must does not overwrap, no hole).
		// All ets...Series methods should confirm to this.

		public void AddDummyIfWhole()
		{
			// Turns the implicit whole selection into one explicit MinValue..MaxValue range, after
			// which IsSelectedWhole reads false.
			if (this.IsSelectedWhole) {
				this.ranges.Add(new MZ_RANGE(MZ_RANGE.MinValue, MZ_RANGE.MaxValue));
			}
		}

		/// <summary>
		/// UpperSide with Include adds MinValue..boundary, merging a range that straddles boundary
		/// and keeping those above it. UpperSide with Exclude drops what lies below boundary.
		/// LowerSide with Include keeps the ranges below and adds boundary..MaxValue, and LowerSide
		/// with Exclude drops what lies above. Example: ranges 100-200 and 300-400 with 350,
		/// LowerSide, Include keep 100-200, then meet 300-400 straddling 350 and end as 100-200 and
		/// 300-MaxValue.
		/// </summary>
		public void AddRange(double boundary, RDAM_RangeOpt_Direction direction, RDAM_RangeOpt_InEx inEx)
		{
			if ((this.IsSelectedWhole == true) && (inEx == RDAM_RangeOpt_InEx.Include)) {
				return;
			}
			if ((this.IsSelectedNone == true) && (inEx == RDAM_RangeOpt_InEx.Exclude)) {
				return;
			}

			// A whole selection holds no ranges, so the full axis is materialised first to give
			// the exclusion something to trim.
			if ((this.IsSelectedWhole == true) && (inEx == RDAM_RangeOpt_InEx.Exclude)) {
				ranges.Add(new MZ_RANGE(MZ_RANGE.MinValue, MZ_RANGE.MaxValue));
			}

			// The old list is set aside and the new one built from scratch. For UpperSide Include
			// it starts with MinValue..boundary, which is why the loop may overwrite its last
			// entry.
			List<MZ_RANGE> rngpLow = ranges;
			ranges = new List<MZ_RANGE>();
			if (direction == RDAM_RangeOpt_Direction.UpperSide) {
				if (inEx == RDAM_RangeOpt_InEx.Include) {
					this.hasMinBoundary = false;
					this.hasMaxBoundary = true;
					this.ranges.Add(new MZ_RANGE(MZ_RANGE.MinValue, boundary));
				}
				else {
					hasMinBoundary = true;
				}
			}
			else {
				if (inEx == RDAM_RangeOpt_InEx.Include) {
					this.hasMinBoundary = true;
					this.hasMaxBoundary = false;
				}
				else {
					this.hasMaxBoundary = true;
				}
			}

			// Only Include with LowerSide needs a trailing boundary..MaxValue range appended after
			// the loop, unless the loop clears the flag.
			bool isLastRng = ((inEx == RDAM_RangeOpt_InEx.Include) && (direction == RDAM_RangeOpt_Direction.LowerSide));  // if NONE isLastRng=true else false;
			foreach (MZ_RANGE rng in rngpLow) {
				if (direction == RDAM_RangeOpt_Direction.UpperSide) {	// add upper ranges
					if (inEx == RDAM_RangeOpt_InEx.Include) {
						if ((rng.Min <= boundary) && (boundary < rng.Max)) {
							ranges[ranges.Count - 1] = (new MZ_RANGE(MZ_RANGE.MinValue, rng.Max));
						}
						else if (boundary < rng.Min) {
							ranges.Add(rng);
						}
					}
					else {
						// Example: cutting 100-200 and 300-400 at 150 gives 150-200 and 300-400;
						// the range below is dropped.
						if ((rng.Min <= boundary) && (boundary < rng.Max)) {
							ranges.Add(new MZ_RANGE(boundary, rng.Max));
						}
						else if (boundary < rng.Min) {
							ranges.Add(rng);
						}
					}
				}
				else {													// add lower ranges
					if (inEx == RDAM_RangeOpt_InEx.Include) {
						if (rng.Max < boundary) {
							ranges.Add(rng);
						}
						else if ((rng.Min < boundary) && (boundary <= rng.Max)) {
							// The straddling range is stretched to MaxValue and so covers
							// everything above, which is why the loop stops and no trailing range
							// is added.
							ranges.Add(new MZ_RANGE(rng.Min, MZ_RANGE.MaxValue));
							isLastRng = false;
							break;
						}
						else {
							// not added, but continues.
						}
					}
					else {
						if (rng.Max < boundary) {
							ranges.Add(rng);
						}
						else if ((rng.Min < boundary) && (boundary <= rng.Max)) {
							// Trimmed at the boundary; every later range lies above it and is
							// dropped by stopping here.
							ranges.Add(new MZ_RANGE(rng.Min, boundary));
							break;
						}
						else {
							// continues.
						}
					}
				}
			}
			if (isLastRng) {
				ranges.Add(new MZ_RANGE(boundary, MZ_RANGE.MaxValue));
			}
		}

		/// <summary>
		/// Ranges that touch count as overlapping, because only strict inequalities separate them.
		/// isLastLowCase means rngAdd has not been placed yet, and isLastHighCase and isUpper
		/// decide whether the max and min flags are raised at the end. For Exclude, isUpper starts
		/// true and is never cleared, so every exclusion sets hasMinBoundary, while the other two
		/// flags start false and stay false.
		/// </summary>
		public void AddRange(MZ_RANGE rngAdd, RDAM_RangeOpt_InEx inEx)
		{
			if ((this.IsSelectedWhole == true) && (inEx == RDAM_RangeOpt_InEx.Include)) {
				return;
			}
			if ((this.IsSelectedNone == true) && (inEx == RDAM_RangeOpt_InEx.Exclude)) {
				return;
			}
			if (rngAdd == null) {
				// m/z is never below zero, so this range is the whole axis.
				this.IsSelectedWhole = (inEx == RDAM_RangeOpt_InEx.Include);
				this.IsSelectedNone = (inEx == RDAM_RangeOpt_InEx.Exclude);
				return;
			}

			if ((this.IsSelectedWhole == true) && (inEx == RDAM_RangeOpt_InEx.Exclude)) {
				ranges.Add(new MZ_RANGE(MZ_RANGE.MinValue, MZ_RANGE.MaxValue));
			}

			List<MZ_RANGE> rngpLow = ranges;
			ranges = new List<MZ_RANGE>();

			bool isLastLowCase = (inEx == RDAM_RangeOpt_InEx.Include);
			bool isLastHighCase = (inEx != RDAM_RangeOpt_InEx.Exclude);
			bool isUpper = (inEx != RDAM_RangeOpt_InEx.Include);

			foreach (MZ_RANGE rng in rngpLow) {
				if (inEx == RDAM_RangeOpt_InEx.Include) {
					if (rng.Max < rngAdd.Min) {	// before an existing range rng			// rng---rng-->rngAdd
						this.ranges.Add(rng); isUpper = false;
					}
					else if (rngAdd.Max < rng.Min) {	// after an existing range rng		// rngAdd-->rng---rng
						if (isLastLowCase)
						{
							this.ranges.Add(rngAdd); isLastLowCase = false;
						}
						ranges.Add(rng); isLastHighCase = false;
					}
					else		// overlaps an existing range
					{
						if ((rng.Min <= rngAdd.Min) && (rngAdd.Max <= rng.Max)) {	// rng	// rngAdd		// rng
							this.ranges.Add(rng);					// note: inputted rngAdd is not added
							isUpper = isLastHighCase = false;		// only rng is added
						}
						else if ((rngAdd.Min < rng.Min) && (rng.Max < rngAdd.Max))	// rng<--rngAdd-->rng
						{
							if (isLastLowCase)
							{
								ranges.Add(rngAdd);
							}
						}
						else if (rngAdd.Min < rng.Min)										// rngAdd<--rng>
						{
							if (isLastLowCase)
							{
								this.ranges.Add(new MZ_RANGE(rngAdd.Min, rng.Max));
							}
							else
							{
								// rngAdd has already been placed or merged into the last entry, so
								// that entry is widened to this range's Max. Example: including
								// 150-350 into 100-200 and 300-400 gives 100-350 from the first
								// range, and the second widens it to 100-400.
								MZ_RANGE rngLst = ranges[ranges.Count - 1];
								ranges[ranges.Count-1] = new MZ_RANGE(rngLst.Min, rng.Max);
							}
							isLastHighCase = false;
						}
						else if (rng.Max < rngAdd.Max)		// <rng-->rngAdd
						{
							this.ranges.Add(new MZ_RANGE(rng.Min, rngAdd.Max));
							isUpper = false;
						}
						else
						{
							throw new System.ApplicationException(string.Format("Impossible case: old={0}-{1}; new={2}-{3}",
									rng.Min, rng.Max, rngAdd.Min, rngAdd.Max));
						}
						isLastLowCase = false;
					}
				}
				else	// exclude
				{
					if (rng.Max < rngAdd.Min) {	// rng---rng-->rngAdd
						this.ranges.Add(rng);
					}
					else if (rngAdd.Max < rng.Min) {	// return an existing range rng		// rngAdd-->rng---rng
						this.ranges.Add(rng);
					}
					else		// overlaps an existing range
					{
						if ((rng.Min <= rngAdd.Min) && (rngAdd.Max <= rng.Max)) {	// rng	// rngAdd		// rng
							this.ranges.Add(new MZ_RANGE(rng.Min, rngAdd.Min));
							this.ranges.Add(new MZ_RANGE(rngAdd.Max, rng.Max));
						}
						else if ((rngAdd.Min < rng.Min) && (rng.Max < rngAdd.Max))	// rng<--rngAdd-->rng
						{
							// nothing done.
						}
						else if (rngAdd.Min < rng.Min)										// rngAdd<--rng>
						{
							this.ranges.Add(new MZ_RANGE(rngAdd.Max, rng.Max));
						}
						else if (rng.Max < rngAdd.Max)		// <rng-->rngAdd
						{
							this.ranges.Add(new MZ_RANGE(rng.Min, rngAdd.Min));
						}
						else
						{
							throw new System.ApplicationException(string.Format("Impossible case: old={0}-{1}; new={2}-{3}",
									rng.Min, rng.Max, rngAdd.Min, rngAdd.Max));
						}
					}
				}
			}
			// rngAdd is still unplaced only when every old range lay below it or the list was
			// empty, so it goes at the end.
			if (isLastLowCase)
			{
				this.ranges.Add(rngAdd);
			}
			if (isUpper)
			{
				hasMinBoundary = true;
			}
			if (isLastHighCase)
			{
				hasMaxBoundary = true;
			}
		}

		/// <summary>
		/// Works on a copy and leaves this series untouched. When rngSrsAdd is open at the bottom,
		/// its first element goes in as a LowerSide boundary at its Max. When it is open at the
		/// top, its last element goes in as an UpperSide boundary at its Min, and all other
		/// elements go in as ranges; a one-element series only takes the first branch. Returns null
		/// when the result selects nothing.
		/// </summary>
		public MZ_RANGE_SERIES MergeRanges(MZ_RANGE_SERIES rngSrsAdd, RDAM_RangeOpt_InEx inEx)
		{
			MZ_RANGE_SERIES ret = this.Duplicate();
			if ((this.IsSelectedWhole == true) && (inEx == RDAM_RangeOpt_InEx.Include)) {
				return ret;
			}
			if ((this.IsSelectedNone == true) && (inEx == RDAM_RangeOpt_InEx.Exclude)) {
				return ret;
			}
			// An added series that selects nothing changes nothing, either way.
			if (rngSrsAdd.IsSelectedNone) {
				return ret;
			}

			if ((this.IsSelectedWhole == true) && (inEx == RDAM_RangeOpt_InEx.Exclude)) {
				// Materialised once on the copy so the AddRange calls below have an explicit full
				// range to cut.
				ret.ranges.Add(new MZ_RANGE(MZ_RANGE.MinValue, MZ_RANGE.MaxValue));
			}
			
			// A series with no ranges but one flag set is treated like the whole axis here.
			if ((rngSrsAdd.Count == 0) || ((rngSrsAdd.HasMinBoundary == false) && (rngSrsAdd.HasMaxBoundary == false))) {
				if (inEx == RDAM_RangeOpt_InEx.Include) {
					ret.hasMinBoundary = ret.hasMaxBoundary = false;
					ret.ranges = new List<MZ_RANGE>();
					return ret;
				}
				else {
					return null;
				}
			}
			for (int i = 0; i < rngSrsAdd.Count; ++i) {
				if (i == 0 && (rngSrsAdd.HasMinBoundary == false))
				{
					ret.AddRange(rngSrsAdd[0].Max, RDAM_RangeOpt_Direction.LowerSide, inEx);
				}
				else if (i == rngSrsAdd.Count - 1 && (rngSrsAdd.HasMaxBoundary == false))
				{
					ret.AddRange(rngSrsAdd[rngSrsAdd.Count - 1].Min, RDAM_RangeOpt_Direction.UpperSide, inEx);
				}
				else
				{
					ret.AddRange(rngSrsAdd[i], inEx);
				}
			}
			if (ret.IsSelectedNone == true) {
				return null;
			}
			return ret;
		}

		public MZ_RANGE_SERIES Duplicate()
		{
			MZ_RANGE_SERIES rng = new MZ_RANGE_SERIES();
			rng.hasMinBoundary = this.hasMinBoundary;
			rng.hasMaxBoundary = this.hasMaxBoundary;
			// Builds a new list whose elements come from MZ_RANGE's one-argument constructor; the
			// flags are copied directly.
			ranges.ForEach(x => rng.ranges.Add(new MZ_RANGE(x)));
			return rng;
		}

		public IEnumerator<MZ_RANGE> GetEnumerator()
		{
			foreach (MZ_RANGE rng in ranges) {
				yield return rng;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null) {
				return false;
			}
			// Requires the exact type, so an ABFMzRangeSeries or any other subclass instance
			// passed in never compares equal.
			if (obj.GetType() != typeof(MZ_RANGE_SERIES)) {
				return false;
			}
			MZ_RANGE_SERIES comp = (MZ_RANGE_SERIES)obj;

			if (comp.HasMinBoundary != this.HasMinBoundary) {
				return false;
			}
			if (comp.HasMaxBoundary != this.HasMaxBoundary) {
				return false;
			}
			if (comp.Count != this.Count) {
				return false;
			}
			for (int i = 0; i < comp.Count; ++i) {
				if ((comp[i].HasValue == false) || (this[i].HasValue == false)) {
					return false;				// comp[i] should not have null
				}
				if (comp[i].Min != this[i].Min) {
					return false;
				}
				if (comp[i].Max != this[i].Max) {
					return false;
				}
			}
			return true;
		}

		public override string ToString()
		{
			StringBuilder retSb = new StringBuilder();
			// Example: no min flag, one range 100-200 and the max flag set give "MzRangeSeries: <-
			// 100.00/200.00; +>".
			retSb.Append(String.Format("MzRangeSeries: <{0}", (this.hasMinBoundary ? '+' : '-')));
			for (int i = 0; i < ranges.Count; ++i) {
				retSb.Append(String.Format(" {0:f2}/{1:f2};", ranges[i].Min, ranges[i].Max));
			}
			retSb.Append(String.Format(" {0}>", (this.hasMaxBoundary? '+' : '-')));
			return retSb.ToString();
		}
		public override int GetHashCode()
		{
			return this.ToString().GetHashCode();
		}

		public void DUMP()
		{
			System.Console.WriteLine(this.ToString());
		}
	}

}
