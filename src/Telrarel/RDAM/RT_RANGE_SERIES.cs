using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telrarel.RDAM
{
    /// <summary>
    /// RT_RANGE_SERIES control the range of the retetion time. 
    /// Attribute MZ_RANGE_SERIES controls the range of mass/charge.
    /// </summary>
    [DataContract]
    public class RT_RANGE_SERIES
    {
        /// <summary>
        /// These two flags, with an empty ranges list, encode the extreme states: both false means
        /// everything is selected, both true means nothing is selected.
        /// </summary>
        [DataMember]
        protected bool hasMinBoundary = false;
        [DataMember]
        protected bool hasMaxBoundary = false;

        /// <summary>
        /// Read-only outside; only the constructors, IsSelectedWhole/IsSelectedNone and AddRange
        /// change the flag.
        /// </summary>
        public bool HasMinBoundary
        {
            get { return hasMinBoundary; }
        }

        public bool HasMaxBoundary
        {
            get { return hasMaxBoundary; }
        }

        #region ==========  Collection-like members ==========
        /// <summary>
        /// Counts number of RangeSpec sections.
        /// </summary>
        public int Count
        {
            get { return ranges.Count; }
        }

        /// <summary>
        /// Returns whether current object is RangeSpec that contains all ranges.
        /// </summary>
        public bool IsSelectedWhole
        {
            // True only when neither flag is set and no section exists, so adding any section ends
            // the whole-selection state.
            get { return !hasMinBoundary && !hasMaxBoundary && ranges.Count == 0; }
            set
            {
                // Setting false does nothing; only true resets the flags and discards every
                // section.
                if (value) // if true, clear the object first.
                {
                    hasMinBoundary = hasMaxBoundary = false;
                    // A new list is assigned rather than cleared, so a list taken earlier through
                    // the enumerator keeps its old content.
                    ranges = new List<RT_RANGE_BOX>();
                }
            }
        }

        /// <summary>
        /// Returns whether current object is RangeSpec that excludes all ranges.
        /// </summary>
        public bool IsSelectedNone
        {
            // Both flags set with no section is the "select nothing" state that the AddRange
            // overloads start from.
            get { return hasMinBoundary && hasMaxBoundary && ranges.Count == 0; }
            set
            {
                if (value) // if true, clear the object first.
                {
                    // Setting false does nothing; only true sets both flags and discards every
                    // section.
                    hasMinBoundary = hasMaxBoundary = true;
                    ranges = new List<RT_RANGE_BOX>();
                }
            }
        }

        /// <summary>
        /// Returns number of elements in possibly many sections 
        /// of RT_RANGE_BOX (including the information of RT-range and a series 
        /// of mass/charge range) that each is a section. 
        /// We can add RT-range sections that have no order.
        /// </summary>
        public RT_RANGE_BOX this[int n]
        {
            // Sections are kept sorted by retention time after each AddRange, so index order is
            // time order.
            get { return ranges[n]; }
        }

        /// <summary>
        /// Counting by changing the index number from 0 to the count 
        /// and using the returned iterator, the program picks up RT_RANGE_BOX elements 
        /// from the lower index by the order.
        /// </summary>
        /// <returns>Element object includes the information of RT-range 
        /// and a series of mass/charge range (MZ_RANGE_SERIES)</returns>
        public IEnumerator<RT_RANGE_BOX> GetEnumerator()
        {
            // The enumerator walks the list that is current when it starts; an AddRange during the
            // walk replaces the list and does not disturb it.
            foreach (RT_RANGE_BOX rng in ranges)
                yield return rng;
        }
        #endregion

        /// <summary>
        /// Sections are sorted by time and do not overlap once sortOutRanges has run; zero-width
        /// sections are dropped.
        /// </summary>
        [DataMember]
        protected List<RT_RANGE_BOX> ranges = new List<RT_RANGE_BOX>();

        #region ==========  Constructors ==========
        public RT_RANGE_SERIES()
        {
        }

        /// <summary>
        /// Giving "true" means that no R.T. and M/Z range is selected.
        /// Giving "false" means that it looks clear because it does not contain any limitation.
        /// </summary>
        /// <param name="isClear"></param>
        public RT_RANGE_SERIES(bool isClear) : this()
        {
            // True starts from "select nothing", which every boundary and range constructor below
            // relies on before adding its include.
            if (isClear)
            {
                hasMinBoundary = hasMaxBoundary = true;
            }
            else
            {
                hasMinBoundary = hasMaxBoundary = false;
            }
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class 
        /// with the information of R.T. on specified point towards specified diretion 
        /// </summary>
        /// <param name="rtBoundary">Retention time(seconds) on the specified point where the RT-range starts or ends</param>
        /// <param name="direction">UpperSide or LowerSide</param>
        public RT_RANGE_SERIES(double rtBoundary, RDAM_RangeOpt_Direction direction)
            : this(true)
        {
            // Starting from "nothing", including one side leaves a single open-ended section on
            // that side.
            this.AddRange(rtBoundary, direction, RDAM_RangeOpt_InEx.Include);
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class 
        /// with the specified R.T. information towards specified direction,
        /// additionally with a M/Z value and its direction
        /// </summary>
        /// <param name="rtBoundary">Retention time(seconds) on the specified point where the RT-range starts or ends</param>
        /// <param name="rtDirection">UpperSide or LowerSide</param>
        /// <param name="mzBoundary">M/Z value which the range starts or ends</param>
        /// <param name="mzDirection">UpperSide or LowerSide</param>
        public RT_RANGE_SERIES(double rtBoundary, RDAM_RangeOpt_Direction rtDirection,
            double mzBoundary, RDAM_RangeOpt_Direction mzDirection)
            : this(true)
        {
            this.AddRange(rtBoundary, new MZ_RANGE_SERIES(mzBoundary, mzDirection), rtDirection, RDAM_RangeOpt_InEx.Include);
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class 
        /// with the specified R.T. information towards specified direction,
        /// additionally with a M/Z range information.
        /// </summary>
        /// <param name="rtBoundary">Retention time(seconds) on the specified point where the RT-range starts or ends</param>
        /// <param name="rtDirection">UpperSide or LowerSide</param>
        /// <param name="mzRange">M/Z value which the range starts or ends</param>
        public RT_RANGE_SERIES(double rtBoundary, RDAM_RangeOpt_Direction rtDirection,
            MZ_RANGE mzRange)
            : this(true)
        {
            this.AddRange(rtBoundary, new MZ_RANGE_SERIES(mzRange), rtDirection, RDAM_RangeOpt_InEx.Include);
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class with two values which specifies the R.T. range
        /// </summary>
        /// <param name="rtRange">the range of R.T.</param>
        /// <param name="inEx">Include or Exclude</param>
        public RT_RANGE_SERIES(RT_RANGE rtRange, RDAM_RangeOpt_InEx inEx)
            : this(inEx == RDAM_RangeOpt_InEx.Include) // an include grows from nothing, an exclude cuts from the whole
        {
            this.AddRange(rtRange, inEx);
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class with two values which 
        /// specifies the R.T. range but for just-including ranges 
        /// </summary>
        /// <param name="rtRange">the range of R.T.</param>
        public RT_RANGE_SERIES(RT_RANGE rtRange)
            : this(rtRange, RDAM_RangeOpt_InEx.Include)
        {
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class with two values which 
        /// specifies the R.T. range and M/Z range
        /// </summary>
        /// <param name="rtRange">the range of R.T.</param>
        /// <param name="mzRange">the range of M/Z</param>
        /// <param name="inEx">Include or Exclude</param>
        public RT_RANGE_SERIES(RT_RANGE rtRange, MZ_RANGE mzRange, RDAM_RangeOpt_InEx inEx)
            : this(inEx == RDAM_RangeOpt_InEx.Include) // an include grows from nothing, an exclude cuts from the whole
        {
            this.AddRange(rtRange, mzRange, inEx);
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class with two values which 
        /// specifies the R.T. range and M/Z range but for just-including ranges 
        /// </summary>
        /// <param name="rtRange">the range of R.T.</param>
        /// <param name="mzRange">the range of M/Z</param>
        public RT_RANGE_SERIES(RT_RANGE rtRange, MZ_RANGE mzRange)
            : this(rtRange, mzRange, RDAM_RangeOpt_InEx.Include)
        {
        }

        /// <summary>
        /// The constructor of RT_RANGE_SERIES class with two values which 
        /// specifies the R.T. range and M/Z boundary which is converted into
        /// MZ_RANGE_SERIES class
        /// </summary>
        /// <param name="rtRange">the range of R.T.</param>
        /// <param name="mzBoundary">the boundary of the M/Z</param>
        /// <param name="mzDirection">the direction of M/Z (UpperSide or LowerSide)</param>
        public RT_RANGE_SERIES(RT_RANGE rtRange, double mzBoundary,
            RDAM_RangeOpt_Direction mzDirection)
            : this(true)
        {
            this.AddRange(rtRange, new MZ_RANGE_SERIES(mzBoundary, mzDirection),
                RDAM_RangeOpt_InEx.Include);
        }
        #endregion

        /// <summary>
        /// Gives a whole selection one explicit section spanning MinMinValue to MaxMinValue, so
        /// callers can iterate sections without a special case for "whole".
        /// </summary>
        internal void AddDummyIfWhole(bool alsoFillMzRange)
        {
            if (this.IsSelectedWhole)
            {
                // The full-span section uses an empty M/Z series; it is added only when the state
                // is whole, so an existing section list is never doubled.
                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue),
                    new MZ_RANGE_SERIES()));
                if (alsoFillMzRange)
                {
                    // Index 0 is the section just added, because the whole state had no sections
                    // before it.
                    ranges[0].MzSeries.AddDummyIfWhole();
                }
            }
        }

        internal void AddDummyIfWhole()
        {
            AddDummyIfWhole(false);
        }

        #region ==========  Actions on boundary (AddRange etc.) ==========
        /// <summary>
        /// Adds a boundary but without specifying M/Z.  
        /// </summary>
        /// <param name="boundary"></param>
        /// <param name="direction"></param>
        /// <param name="inEx"></param>
        public void AddRange(double boundary, RDAM_RangeOpt_Direction direction, RDAM_RangeOpt_InEx inEx)
        {
            // An empty M/Z series is passed, so the boundary applies to the retention time alone.
            AddRange(boundary, new MZ_RANGE_SERIES(), direction, inEx);
        }

        // Significance to use Includes is to remove the point where 
        // the retention time is exactly the same. The point is located where includes
        // the last ion before the special ion and the same number R.T. (but the next light ion) 

        /// <summary>
        /// Adds boundary with RDAM_RangeOpt_InEx option
        /// </summary>
        /// <param name="boundary"></param>
        /// <param name="mzSeries"></param>
        /// <param name="direction"></param>
        /// <param name="inEx"></param>
        public void AddRange(double boundary, MZ_RANGE_SERIES mzSeries, RDAM_RangeOpt_Direction direction, RDAM_RangeOpt_InEx inEx)
        {
            // The first three checks short-circuit no-op cases before the section list is rebuilt.
            if (IsSelectedWhole && inEx == RDAM_RangeOpt_InEx.Include) // Because it already selects all, current direction has no meaning.
                return;
            if (IsSelectedNone && inEx == RDAM_RangeOpt_InEx.Exclude) // Because it already selects none, current direction has no meaning.
                return;
            // Excluding from "whole" needs a concrete section to cut from, so a full-span section
            // with MZ_RANGE_SERIES(false) is added before the rebuild.
            if (IsSelectedWhole && inEx == RDAM_RangeOpt_InEx.Exclude) // Because it already selects all, a whole range is needed to exclude from.
            {
                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue),
                    new MZ_RANGE_SERIES(false)));
            }

            // The rebuild reads the old list and writes into a new one, so sections can be split
            // and reordered without changing the list being walked.
            var previous = ranges;
            ranges = new List<RT_RANGE_BOX>();
            if (direction == RDAM_RangeOpt_Direction.UpperSide)
            {
                if (inEx == RDAM_RangeOpt_InEx.Include)
                {
                    this.hasMinBoundary = false;
                    this.hasMaxBoundary = true;
                    // Including the upper side seeds a section from MinMinValue to the boundary;
                    // later steps widen or cut this last section, and they index ranges[Count - 1]
                    // on that basis.
                    ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, boundary),
                        mzSeries));
                }
                else // RDAM_RangeOpt_InEx.Exclude
                {
                    this.hasMinBoundary = true;
                }
            }
            else // RDAM_RangeOpt_Direction.LowerSide
            {
                if (inEx == RDAM_RangeOpt_InEx.Include)
                {
                    this.hasMinBoundary = true;
                    this.hasMaxBoundary = false;
                }
                else // RDAM_RangeOpt_InEx.Exclude
                {
                    this.hasMaxBoundary = true;
                }
            }
            // Only a lower-side include closes with a section that runs from the boundary to
            // MaxMinValue; the loop may move its start to the end of a combined piece.
            double? boundaryWhenEqual = null;
            if (inEx == RDAM_RangeOpt_InEx.Include && direction == RDAM_RangeOpt_Direction.LowerSide)
                boundaryWhenEqual = boundary;
            
            foreach (RT_RANGE_BOX eachRngBox in previous)
            {
                // The M/Z series this section would have after combining with the new one; a null
                // result means the overlap leaves no M/Z selection, so that piece is left out.
                MZ_RANGE_SERIES mzMixed = eachRngBox.MzSeries.MergeRanges(mzSeries, inEx);

                if (direction == RDAM_RangeOpt_Direction.UpperSide)
                {
                    if (inEx == RDAM_RangeOpt_InEx.Include) // Include UPPER-side
                    {
                        // A section wholly below the boundary: the seeded section is cut to end
                        // where this one starts, the section keeps its combined M/Z series, and a
                        // new filler continues up to the boundary.
                        if (eachRngBox.RtRange.MaxMin < boundary) // Earlier than RT 
                        {
                            double lastMin = ranges[ranges.Count - 1].RtRange.MinMin;
                            ranges[ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(lastMin, eachRngBox.RtRange.MinMin),
                                mzSeries);
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MaxMin, boundary),
                                mzSeries));
                        }
                        else if (eachRngBox.RtRange.MinMin <= boundary
                            && boundary < eachRngBox.RtRange.MaxMin)
                        {
                            // The boundary falls inside this section: the part below takes the
                            // combined M/Z series and the part above keeps the old series. For
                            // example, with a section 10-20 and a boundary of 15, this gives 10-15
                            // with the combined series and 15-20 with the old series.
                            double lastMin = ranges[ranges.Count - 1].RtRange.MinMin;
                            ranges[ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(lastMin, eachRngBox.RtRange.MinMin),
                                mzSeries);
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, boundary), mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, eachRngBox.RtRange.MaxMin),
                                eachRngBox.MzSeries));
                        }
                        else if (boundary < eachRngBox.RtRange.MinMin) // later than RT
                        {
                            // A section entirely past the boundary is copied unchanged.
                            ranges.Add(eachRngBox);
                        }
                    }
                    else // Exclude UPPER-side 
                    {
                        // When excluding the upper side, sections below the boundary survive only
                        // where the combined M/Z series is not null.
                        if (eachRngBox.RtRange.MaxMin < boundary) // Earlier than RT 
                        {
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                        }
                        else if (eachRngBox.RtRange.MinMin <= boundary
                            && boundary < eachRngBox.RtRange.MaxMin)
                        {
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, boundary), mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, eachRngBox.RtRange.MaxMin),
                                eachRngBox.MzSeries));
                        }
                        else if (boundary < eachRngBox.RtRange.MinMin) // Later than RT
                        {
                            ranges.Add(eachRngBox);
                        }
                    }
                }
                else // LOWER-side
                {
                    // For lower sides the comparisons are inclusive on the other end (MinMin < b
                    // <= MaxMin), so a section that ends exactly at the boundary is still split.
                    if (inEx == RDAM_RangeOpt_InEx.Include) // Include EXCEPT LOWER side 
                    {
                        if (eachRngBox.RtRange.MaxMin < boundary) // Earlier than RT 
                        {
                            ranges.Add(eachRngBox);
                        }
                        else if (eachRngBox.RtRange.MinMin < boundary
                            && boundary <= eachRngBox.RtRange.MaxMin)
                        {
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, boundary),
                                eachRngBox.MzSeries));
                            if (mzMixed != null)
                            {
                                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, eachRngBox.RtRange.MaxMin), mzMixed));
                                // Remembers where this combined piece ends, so the next filler, or
                                // the final open-ended section, starts there.
                                boundaryWhenEqual = eachRngBox.RtRange.MaxMin;
                            }
                        }
                        else if (boundary < eachRngBox.RtRange.MinMin) // Later than RT
                        {
                            // Fills the gap from the last combined piece up to this section's
                            // start with the new M/Z series.
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundaryWhenEqual.Value, eachRngBox.RtRange.MinMin),
                                mzSeries));
                            if (mzMixed != null)
                            {
                                ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                                boundaryWhenEqual = eachRngBox.RtRange.MaxMin;
                            }
                        }
                    }
                    else // Exclude EXCEPT LOWER side 
                    {
                        if (eachRngBox.RtRange.MaxMin < boundary) // Earlier than RT 
                        {
                            ranges.Add(eachRngBox);
                        }
                        else if (eachRngBox.RtRange.MinMin < boundary
                            && boundary <= eachRngBox.RtRange.MaxMin)
                        {
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, boundary),
                                eachRngBox.MzSeries));
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(boundary, eachRngBox.RtRange.MaxMin), mzMixed));
                        }
                        else if (boundary < eachRngBox.RtRange.MinMin // Later than RT
                            && mzMixed != null)
                        {
                            ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                        }
                    }
                }
            }
            // Appends the open-ended tail from the remembered point to MaxMinValue.
            if (boundaryWhenEqual != null)
            {
                ranges.Add(new RT_RANGE_BOX(
                    new RT_RANGE(boundaryWhenEqual.Value, RT_RANGE.MaxMinValue), mzSeries));
            }
            // Pieces can be appended out of order and may have zero width, so they are sorted out
            // before the method returns.
            sortOutRanges();
        }

        /// <summary>
        /// Sort by the time (low order)
        /// and eliminate overlapped unnecessary ranges
        /// </summary>
        private void sortOutRanges()
        {
            // Drops sections whose start equals their end, and joins a section to the previous one
            // when the two touch and have equal M/Z series.
            var previous = ranges;
            ranges = new List<RT_RANGE_BOX>();
            for (int i = 0; i < previous.Count; i++)
            {
                if (previous[i].RtRange.MinMin != previous[i].RtRange.MaxMin)
                {
                    // The join compares with the section that was last written, so a zero-width
                    // section dropped between them does not hide it.
                    if (0 < ranges.Count && previous[i].RtRange.MinMin == ranges[ranges.Count - 1].RtRange.MaxMin
                        && previous[i].MzSeries.Equals(ranges[ranges.Count - 1].MzSeries))
                    {
                        ranges[ranges.Count - 1] = new RT_RANGE_BOX(
                            new RT_RANGE(ranges[ranges.Count - 1].RtRange.MinMin, previous[i].RtRange.MaxMin),
                            previous[i].MzSeries);
                    }
                    else
                    {
                        ranges.Add(previous[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a range but only checking RT.
        /// </summary>
        /// <param name="rngAdd"></param>
        /// <param name="inEx"></param>
        public void AddRange(RT_RANGE rngAdd, RDAM_RangeOpt_InEx inEx)
        {
            // An empty M/Z series makes this a retention-time-only range.
            AddRange(rngAdd, new MZ_RANGE_SERIES(), inEx);
        }

        /// <summary>
        /// Adss a range of RT and MZ with inAx operation.
        /// </summary>
        /// <param name="rtRange"></param>
        /// <param name="mzRange"></param>
        /// <param name="inEx"></param>
        public void AddRange(RT_RANGE rtRange, MZ_RANGE mzRange, RDAM_RangeOpt_InEx inEx)
        {
            // A single M/Z range is wrapped in a series so it goes through the same merging path.
            MZ_RANGE_SERIES serieMix = new MZ_RANGE_SERIES(mzRange);
            this.AddRange(rtRange, serieMix, inEx);
        }

        /// <summary>
        /// Adds a range with inAx operation.
        /// </summary>
        /// <param name="rngAdd"></param>
        /// <param name="inEx"></param>
        public void AddRange(RT_RANGE rngAdd, MZ_RANGE_SERIES mzSeries, RDAM_RangeOpt_InEx inEx)
        {
            if (this.IsSelectedWhole && inEx == RDAM_RangeOpt_InEx.Include) // To select a value that is already included is unnecessary.
                return;
            if (this.IsSelectedNone && inEx == RDAM_RangeOpt_InEx.Exclude) // To remove a value that is already removed is unnecessary.
                return;

            // With both arguments null, the call is turned into a boundary at 0 on the upper side;
            // with only the range null, the full time span is used.
            if (rngAdd == null && mzSeries == null)
            {
                AddRange(0, RDAM_RangeOpt_Direction.UpperSide, inEx);
                return;
            }
            else if (rngAdd == null)
            {
                rngAdd = new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue);
            }

            // As with boundaries, excluding from "whole" first adds a full-span section with
            // MZ_RANGE_SERIES(false) to cut from.
            if (this.IsSelectedWhole && inEx == RDAM_RangeOpt_InEx.Exclude)
            {
                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(RT_RANGE.MinMinValue, RT_RANGE.MaxMinValue),
                    new MZ_RANGE_SERIES(false)));
            }
            var previous = ranges;
            ranges = new List<RT_RANGE_BOX>();
            // For includes, addFirst means the new range still has to be placed. addLast and
            // exceptFirstIfExcludingFirst are cleared once an existing section lies below or
            // inside the new range; if either is still set at the end, it sets a boundary flag.
            bool addFirst = inEx == RDAM_RangeOpt_InEx.Include,
                addLast = inEx == RDAM_RangeOpt_InEx.Include,
                exceptFirstIfExcludingFirst = inEx == RDAM_RangeOpt_InEx.Include;

            foreach (RT_RANGE_BOX eachRngBox in previous)
            {
                MZ_RANGE_SERIES mzMixed = eachRngBox.MzSeries.MergeRanges(mzSeries, inEx);

                if (inEx == RDAM_RangeOpt_InEx.Include)
                {
                    // A section wholly before the new range is kept as it is.
                    if (eachRngBox.RtRange.MaxMin < rngAdd.MinMin) // Earlier than NEW RT.
                    {
                        ranges.Add(eachRngBox);
                        addLast = false;
                        continue;
                    }
                    // A section wholly after the new range: the new range is inserted once, before
                    // the first such section.
                    if (rngAdd.MaxMin < eachRngBox.RtRange.MinMin) // Later than NEW RT.
                    {
                        if (addFirst)
                        {
                            ranges.Add(new RT_RANGE_BOX(rngAdd, mzSeries));
                            addFirst = false;
                        }
                        ranges.Add(eachRngBox);
                        exceptFirstIfExcludingFirst = false;
                        continue;
                    }
                    // The new range lies inside this section, which is split in three. For
                    // example, a section 10-20 with a new range 12-15 gives 10-12 (old series),
                    // 12-15 (combined series) and 15-20 (old series).
                    if (eachRngBox.RtRange.MinMin <= rngAdd.MinMin
                        && rngAdd.MaxMin <= eachRngBox.RtRange.MaxMin)
                    {
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MinMin),
                            eachRngBox.MzSeries));
                        if (mzMixed != null)
                            ranges.Add(new RT_RANGE_BOX(rngAdd, mzMixed));
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, eachRngBox.RtRange.MaxMin),
                            eachRngBox.MzSeries));
                        addLast = exceptFirstIfExcludingFirst = false;
                    }
                    else if (rngAdd.MinMin < eachRngBox.RtRange.MinMin
                        && eachRngBox.RtRange.MaxMin < rngAdd.MaxMin)
                    {
                        if (addFirst)
                        {
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, eachRngBox.RtRange.MinMin), mzSeries));
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MaxMin, rngAdd.MaxMin), mzSeries));
                        }
                        else
                        {
                            // When an earlier step already placed a piece, that piece is cut to
                            // end where this section starts instead of a new one being added.
                            RT_RANGE_BOX preRb = ranges[ranges.Count - 1];
                            ranges[ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(preRb.RtRange.MinMin, eachRngBox.RtRange.MinMin),
                                preRb.MzSeries);
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MaxMin, rngAdd.MaxMin), mzSeries));
                        }
                    }
                    else if (rngAdd.MinMin < eachRngBox.RtRange.MinMin)
                    {
                        if (addFirst)
                        {
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, eachRngBox.RtRange.MinMin), mzSeries));
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MaxMin), mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, eachRngBox.RtRange.MaxMin), eachRngBox.MzSeries));
                        }
                        else
                        {
                            RT_RANGE_BOX preRb = ranges[ranges.Count - 1];
                            ranges[ranges.Count - 1] = new RT_RANGE_BOX(new RT_RANGE(preRb.RtRange.MinMin, eachRngBox.RtRange.MinMin),
                                preRb.MzSeries);
                            if (mzMixed != null)
                                ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MaxMin), mzMixed));
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, eachRngBox.RtRange.MaxMin), eachRngBox.MzSeries));
                        }
                        exceptFirstIfExcludingFirst = false;
                    }
                    else if (eachRngBox.RtRange.MaxMin < rngAdd.MaxMin)
                    {
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MinMin), eachRngBox.MzSeries));
                        if (mzMixed != null)
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, eachRngBox.RtRange.MaxMin), mzMixed));
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MaxMin, rngAdd.MaxMin), mzSeries));
                        addLast = false;
                    }
                    else
                    {
                        // Every ordering of the four endpoints is covered above, so this branch is
                        // reached only if a range has its ends reversed or holds NaN.
                        throw new System.ApplicationException(
                            string.Format("Impossible case: old={0}-{1}; new={2}-{3}",
                            eachRngBox.RtRange.MinMin, eachRngBox.RtRange.MaxMin, rngAdd.MinMin, rngAdd.MaxMin));
                    }
                    addFirst = false;
                }
                else // when RDAM_RangeOpt_InEx.Exclude
                {
                    if (eachRngBox.RtRange.MaxMin < rngAdd.MinMin) // Earlier than NEW RT.
                    {
                        ranges.Add(eachRngBox);
                    }
                    else if (rngAdd.MaxMin < eachRngBox.RtRange.MinMin) // Later than NEW RT.
                    {
                        ranges.Add(eachRngBox);
                    }
                    else if (eachRngBox.RtRange.MinMin <= rngAdd.MinMin
                        && rngAdd.MaxMin <= eachRngBox.RtRange.MaxMin)
                    {
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MinMin),
                            eachRngBox.MzSeries));
                        if (mzMixed != null)
                            ranges.Add(new RT_RANGE_BOX(rngAdd, mzMixed));
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, eachRngBox.RtRange.MaxMin),
                            eachRngBox.MzSeries));
                    }
                    else if (rngAdd.MinMin < eachRngBox.RtRange.MinMin
                        && eachRngBox.RtRange.MaxMin < rngAdd.MaxMin)
                    {
                        // A section fully covered by the excluded range remains only as its
                        // combined M/Z part.
                        if (mzMixed != null)
                            ranges.Add(new RT_RANGE_BOX(eachRngBox.RtRange, mzMixed));
                    }
                    else if (rngAdd.MinMin < eachRngBox.RtRange.MinMin)
                    {
                        if (mzMixed != null)
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MaxMin), mzMixed));
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MaxMin, eachRngBox.RtRange.MaxMin), eachRngBox.MzSeries));
                    }
                    else if (eachRngBox.RtRange.MaxMin < rngAdd.MaxMin)
                    {
                        ranges.Add(new RT_RANGE_BOX(new RT_RANGE(eachRngBox.RtRange.MinMin, rngAdd.MinMin), eachRngBox.MzSeries));
                        if (mzMixed != null)
                            ranges.Add(new RT_RANGE_BOX(new RT_RANGE(rngAdd.MinMin, eachRngBox.RtRange.MaxMin), mzMixed));
                    }
                    else
                    {
                        throw new System.ApplicationException(
                            string.Format("Impossible case: old={0}-{1}; new={2}-{3}",
                            eachRngBox.RtRange.MinMin, eachRngBox.RtRange.MaxMin, rngAdd.MinMin, rngAdd.MaxMin));
                    }
                }
            }
            // The new range did not precede any existing section, so it is appended here;
            // sortOutRanges puts it in order.
            if (addFirst)
            {
                ranges.Add(new RT_RANGE_BOX(rngAdd, mzSeries));
            }
            if (addLast)
            {
                hasMinBoundary = true;
            }
            if (exceptFirstIfExcludingFirst)
            {
                hasMaxBoundary = true;
            }
            // Sorts out the rebuilt list so that sections stay ordered, non-overlapping and free
            // of zero-width pieces.
            sortOutRanges();
        }

        /// <summary>
        /// For DEBUG
        /// </summary>
        public void DUMP()
        {
            // Prints each flag on its own line, above and below the sections, with times to two
            // decimals.
            Console.WriteLine("RTRangeSeries: LowBound={0}", hasMinBoundary);
            for (int i = 0; i < ranges.Count; i++)
            {
                Console.Write(" {0:f2}/{1:f2}: ", ranges[i].RtRange.MinMin, ranges[i].RtRange.MaxMin);
                ranges[i].MzSeries.DUMP();
            }
            Console.WriteLine("RTRangeSeries: UpBound={0}\n", hasMaxBoundary);
        }
        #endregion
    }
}
