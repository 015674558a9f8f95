/*
 * Zips two cyclic contours together, reporting each connection through the delegate as a position
 * on one contour and a position on the other. Every point carries an original index, and each
 * contour is walked as alternating segments: runs of points sharing one index, and stitches
 * spanning to the next index. ConnectContours stores the callback and starts each contour at the
 * run of its lowest non-negative index. It then moves the lower-starting contour forward until its
 * segment covers the other's, and steps both around one lap. Equal segments are joined directly,
 * and segments that fit inside another are merged first.
 */
using System;
using Assets.Script.Common;

namespace Assets.Script.GlyphProccessing.ContourConnector
{
    internal class Connector
    {
        /// <summary>
        /// Called once per connection; edgeIsFrom is true when edgeContour is the from contour
        /// given to ConnectContours, and each position indexes into its own contour.
        /// </summary>
        public delegate void ConnectTriangleDelegate(
            int edge,
            ContourList<IndexedDoubleVector2> edgeContour,
            bool edgeIsFrom,
            int vertex,
            ContourList<IndexedDoubleVector2> vertexContour);

        /// <summary>
        /// Replaced by every ConnectContours call and read by ConnectSegments, so it always holds
        /// the latest call's callback.
        /// </summary>
        private ConnectTriangleDelegate Connect;

        /// <summary>
        /// Steps position backwards, wrapping from 0 to the last point, while the preceding point
        /// has the same original index, so it lands on the run's first point. Example: values
        /// [5,0,0,0,3] from position 2 stop at 1, because position 0 holds 5. At most Count steps
        /// are taken, so a contour whose points all share one index still ends.
        /// </summary>
        private void Withdraw(ContourList<IndexedDoubleVector2> contour, ref int position)
        {
            var start = OriginalIndexOf(contour[position]);
            if (start == -1)
                throw new Exception("can't withdraw from -1 value");
            for (int i = 0; i < contour.Count; i++)
            {
                var back = position - 1;
                if (back < 0)
                    back = contour.Count - 1;
                if (OriginalIndexOf(contour[back]) != start)
                    break;
                position = back;
            }
        }

        /// <summary>
        /// Callers treat a negative result as a point without an original index: they skip it, or
        /// reject -1.
        /// </summary>
        private static int OriginalIndexOf(IndexedDoubleVector2 v)
        {
            return v.Index.Index;
        }

        /// <summary>
        /// Keeps the first point holding the smallest non-negative value, since a tie fails the
        /// strict less-than; with no such point, position keeps its incoming value.
        /// </summary>
        private void FindMinPosition(ContourList<IndexedDoubleVector2> contour, ref int position)
        {
            int min =  Int32.MaxValue;
            for (int i = 0; i < contour.Count; i++)
            {
                var value = OriginalIndexOf(contour[i]);
                if(value >=0 && value < min)
                {
                    min = value;
                    position = i;
                }
            }
        }

        /// <summary>
        /// Builds a contour's first segment: the whole run of its lowest index, from the run's
        /// first point, with Beginning there. For [5,0,0,0,3] that is positions 1 to 3, Count 3,
        /// TotalAdvance 2.
        /// </summary>
        private void PlaceOnStartPosition(ContourList<IndexedDoubleVector2> contour, out ContourSegment current)
        {
            int position = -1;
            FindMinPosition(contour, ref position);
            if (position == -1)
                throw new Exception("can't find min position");
            Withdraw(contour, ref position);
            current = ContourSegment.MakeNonStitch(contour, position, 0, position);
        }

        /// <summary>
        /// When the start values differ, the contour that starts lower is advanced until its
        /// segment contains the other's start segment.
        /// </summary>
        private void FixStartPosition(ContourList<IndexedDoubleVector2> from, ref ContourSegment fromSegment,
                                      ContourList<IndexedDoubleVector2> to , ref ContourSegment toSegment)
        {
            var fromValue = fromSegment.StartOriginalPointValue;
            var toValue = toSegment.StartOriginalPointValue;
            if(fromValue == toValue)
                return;
            if(fromValue < toValue)
                FixHighContour(from, ref fromSegment, to, toSegment);
            else
                FixHighContour(to, ref toSegment, from, fromSegment);
        }

        /// <summary>
        /// Advances lowContour until its segment contains highPosition, and throws after roughly
        /// 5000 steps if the segments never line up.
        /// </summary>
        private void FixHighContour(ContourList<IndexedDoubleVector2> lowContour, ref ContourSegment lowPosition,
                                      ContourList<IndexedDoubleVector2> highContour, ContourSegment highPosition)
        {
            int protection = 5000;
            while (!lowPosition.Contains(highPosition))
            {
                Advance(lowContour, ref lowPosition);
                // Resets Beginning to each new start, so the wrap-around in Advance returns to this
                // shifted start rather than the original one.
                lowPosition.Beginning = lowPosition.StartIndex;
                if((protection--) < 0)
                    throw new Exception("unexpected infinite loop");
            }
        }

        /// <summary>
        /// Merges consecutive appendContour segments that toFillPosition contains, leaving
        /// appendPosition on the first one that is not contained, or on the closing segment after a
        /// finished lap. If even the first segment is not contained, it throws.
        /// </summary>
        private ContourSegment AdvanceToFillSegment(ContourList<IndexedDoubleVector2> toFillContour, ContourSegment toFillPosition,
                                      ContourList<IndexedDoubleVector2> appendContour, ref ContourSegment appendPosition)
        {
            int protection = 5000;
            ContourSegment? merged = null;
            while (toFillPosition.Contains(appendPosition))
            {
                if (merged == null)
                    merged = appendPosition;
                else
                    merged = ContourSegment.Append(appendContour, merged.Value, appendPosition);
                if (Advance(appendContour, ref appendPosition))
                    break;
                if((protection--) < 0)
                    throw new Exception("unexpected infinite loop ");
            }
            if (merged == null)
                throw new Exception("when callin this method , \"toFillPosition\" must contain \"appendPosition\"");
            return merged.Value;
        }

        /// <summary>
        /// The lap is over once the steps counted since the lap start reach the contour's point
        /// count.
        /// </summary>
        private bool IsEnded(ContourList<IndexedDoubleVector2> contour, ContourSegment segment)
        {
            if (segment.TotalAdvance >= contour.Count)
                return true;
            return false;
        }

        /// <summary>
        /// Steps to the next segment, alternating non-stitch runs (one original index) and stitches
        /// (between two indices). After a full lap it builds a closing segment back to Beginning and
        /// returns true.
        /// </summary>
        private bool Advance(ContourList<IndexedDoubleVector2> contour, ref ContourSegment segment)
        {
            // The closing segment runs from the current end back to Beginning; TotalAdvance is
            // left unchanged, so IsEnded keeps reporting the lap as finished.
            if (segment.TotalAdvance >= contour.Count)
            {
                segment = new ContourSegment(contour, segment.EndIndex, segment.Beginning,
                                             segment.EndOriginalPointValue, OriginalIndexOf(contour[segment.Beginning]), segment.TotalAdvance, segment.Beginning);
                return true;
            }
            if (segment.IsStitch)
                segment = ContourSegment.MakeNonStitch(contour, segment.EndIndex, segment.TotalAdvance, segment.Beginning);
            else
                segment = ContourSegment.MakeStitch(contour, segment.EndIndex, segment.TotalAdvance, segment.Beginning);
            return false;
        }

        /// <summary>
        /// The segment with more points becomes the long side; on a tie, the to segment does.
        /// </summary>
        private void ConnectSegments(ContourList<IndexedDoubleVector2> from, ContourSegment fromSegment,
                                     ContourList<IndexedDoubleVector2> to, ContourSegment toSegment)
        {
            if(fromSegment.Count > toSegment.Count)
                ConnectSegments(from, fromSegment, to, toSegment, true);
            else
                ConnectSegments(to, toSegment, from, fromSegment, false);
        }

        /// <summary>
        /// Maps each long point except the last onto the short segment by proportion. It emits a
        /// long-side connection per step, and a short-side one whenever the mapped short point
        /// moves on. Example: long Count 5 and short Count 3 map i = 0..3 to 0, 1, 1, 2, giving
        /// four long-side and two short-side connections.
        /// </summary>
        private void ConnectSegments(ContourList<IndexedDoubleVector2> longContour, ContourSegment longSegment,
                                     ContourList<IndexedDoubleVector2> shortContour, ContourSegment shortSegment,
                                     bool longIsFrom)
        {
            int lastShort = -1;
            int lastShortPosition = -1;
            for (int i = 0; i < longSegment.Count - 1; i++)
            {
                // With two long points the divisor is 0 and 0/0 is NaN, so the first step is
                // forced to 0.
                var local = i/(double) (longSegment.Count - 2);
                if (i == 0)
                    local = 0;
                int longIndex = (longSegment.StartIndex + i)%longContour.Count;

                int shortLocal = (int)Math.Round(local * (shortSegment.Count - 1));
                int shortIndex = (shortSegment.StartIndex + shortLocal)%shortContour.Count;
                // Each short step passed since the previous long point is connected to the current
                // long point before the new short point is used.
                if (shortLocal != lastShort && lastShort >= 0)
                {
                    for (; lastShort < shortLocal; ++lastShort )
                    {
                        Connect(lastShortPosition, shortContour, !longIsFrom,
                                longIndex, longContour);
                        lastShortPosition = (shortSegment.StartIndex + lastShort + 1)%shortContour.Count;
                    }
                }
                Connect(longIndex, longContour, longIsFrom,
                        shortIndex, shortContour);
                lastShort = shortLocal;
                lastShortPosition = shortIndex;
            }
            // If the walk ended before the short segment's last point, one more short-side
            // connection is made to the long segment's end point.
            if (lastShortPosition >= 0 && lastShort != shortSegment.Count - 1)
            {
                var longIndex = longSegment.EndIndex;
                Connect(lastShortPosition, shortContour, !longIsFrom,
                        longIndex, longContour);
            }
        }

        public void ConnectContours(ContourList<IndexedDoubleVector2> from, ContourList<IndexedDoubleVector2> to, ConnectTriangleDelegate connect)
        {
            this.Connect = connect;
            ContourSegment fromSegment;
            PlaceOnStartPosition(from, out fromSegment);
            ContourSegment toSegment;
            PlaceOnStartPosition(to , out toSegment);
            FixStartPosition(from, ref fromSegment, to, ref toSegment);
            // Advance counts again from the aligned start segment (its own points included), so
            // IsEnded measures one lap from the aligned start.
            fromSegment.TotalAdvance = fromSegment.Count - 1;
            toSegment.TotalAdvance = toSegment.Count - 1;
            // After both contours finish a lap, isLast allows one more pass to join the closing
            // segments built by Advance and then stops the loop; an unmatched state in that pass
            // does not throw.
            bool isLast = false;
            bool doWork = true;
            while (doWork)
            {
                // == compares only the two end values, so segments at different positions with
                // equal values count as equal.
                if (fromSegment == toSegment)
                {
                    ConnectSegments(from, fromSegment, to, toSegment);
                    Advance(from, ref fromSegment);
                    Advance(to, ref toSegment);
                }
                else if (fromSegment.Contains(toSegment))
                {
                    // AdvanceToFillSegment has already moved toSegment past the merged segments,
                    // so only the from side advances here.
                    var merged = AdvanceToFillSegment(from, fromSegment, to, ref toSegment);
                    ConnectSegments(from, fromSegment, to, merged);
                    Advance(from, ref fromSegment);
                }
                else if (toSegment.Contains(fromSegment))
                {
                    var merged = AdvanceToFillSegment(to, toSegment, from, ref fromSegment);
                    ConnectSegments(from, merged, to, toSegment);
                    Advance(to, ref toSegment);
                }
                else if (!isLast)
                    throw new Exception("Invalid state");
                if (!isLast)
                    isLast = IsEnded(from, fromSegment) && IsEnded(to, toSegment);
                else
                    doWork = false;
            }
        }

        /// <summary>
        /// A stretch of a contour from StartIndex to EndIndex inclusive, wrapping past the last
        /// point, holding the original values at both ends. Equal end values make it a run;
        /// different ones make it a stitch. Beginning is the lap start that Advance closes back to,
        /// and TotalAdvance counts steps since it.
        /// </summary>
        private struct ContourSegment
        {
            /// <summary>
            /// Steps forward from startIndex until it meets a non-negative value that differs from
            /// the start value, so negative points in between become part of the stitch. Example:
            /// values 3, -1, 4 give a stitch from 3 to 4, with Count 3 and two steps added.
            /// </summary>
            public static ContourSegment MakeStitch(ContourList<IndexedDoubleVector2> contour, int startIndex,
                                                    int totalAdvance, int beginning )
            {
                var startValue = OriginalIndexOf(contour[startIndex]);
                int index = startIndex;
                int value = startValue;
                for (int i = 0; i < contour.Count; ++i)
                {
                    totalAdvance++;
                    index = (index + 1)%contour.Count;
                    value = OriginalIndexOf(contour[index]);
                    if (value != startValue && value >= 0)
                        break;
                }
                return new ContourSegment(contour, startIndex, index, startValue, value, totalAdvance, beginning);
            }

            /// <summary>
            /// Needs current to end exactly where toAdd starts; the result spans from current's
            /// start to toAdd's end.
            /// </summary>
            public static ContourSegment Append(ContourList<IndexedDoubleVector2> contour, ContourSegment current,
                                                ContourSegment toAdd)
            {
                if(current.EndIndex != toAdd.StartIndex)
                    throw new Exception("Can't append value");
                return new ContourSegment(contour, current.StartIndex, toAdd.EndIndex,
                                          current.StartOriginalPointValue, toAdd.EndOriginalPointValue,
                                          toAdd.TotalAdvance + current.TotalAdvance, current.StartIndex);
            }

            /// <summary>
            /// Extends while the next point has the same value and stops on the run's last point; a
            /// lone point gives Count 1.
            /// </summary>
            public static ContourSegment MakeNonStitch(ContourList<IndexedDoubleVector2> contour, int startIndex, int totalAdvance, int beginning )
            {
                var startValue = OriginalIndexOf(contour[startIndex]);
                int index = startIndex;
                int value = startValue;
                for (int i = 0; i < contour.Count; ++i)
                {
                    int nextIndex = (index + 1)%contour.Count;
                    int nextValue = OriginalIndexOf(contour[nextIndex]);
                    if (nextValue != startValue)
                        break;
                    totalAdvance++;
                    index = nextIndex;
                    value = nextValue;
                }
                return new ContourSegment(contour, startIndex, index, startValue, value, totalAdvance, beginning);
            }

            public static bool operator == (ContourSegment seg1, ContourSegment seg2)
            {
                return seg1.StartOriginalPointValue == seg2.StartOriginalPointValue &&
                       seg1.EndOriginalPointValue == seg2.EndOriginalPointValue;
            }

            public static bool operator !=(ContourSegment seg1, ContourSegment seg2)
            {
                return seg1.StartOriginalPointValue != seg2.StartOriginalPointValue ||
                       !(seg1.EndOriginalPointValue == seg2.EndOriginalPointValue);
            }

            public override bool Equals(object obj)
            {
                if (obj != null && obj is ContourSegment)
                {
                    var other = (ContourSegment) obj;
                    return StartOriginalPointValue == other.StartOriginalPointValue &&
                           EndOriginalPointValue == other.EndOriginalPointValue;
                }
                return false;
            }

            public override int GetHashCode()
            {
                if (IsStitch)
                    return IsStitch.GetHashCode() ^ StartOriginalPointValue.GetHashCode()
                           ^ EndOriginalPointValue.GetHashCode();
                else
                    return IsStitch.GetHashCode() ^ StartOriginalPointValue.GetHashCode();
            }

            public int StartIndex { get; private set; }
            public int Beginning { get; set; }

            public int StartOriginalPointValue { get; private set; }
            public int EndIndex { get; private set; }
            public int EndOriginalPointValue { get; private set; }
            public int TotalAdvance { get; set; }
            public int Count { get; private set; }
            /// <summary>
            /// Contains treats a segment whose start value exceeds its end value as covering values
            /// from its start upward and from its end downward.
            /// </summary>
            public bool IsCrossingZero { get { return StartOriginalPointValue > EndOriginalPointValue; } }

            /// <summary>
            /// Checks whether another segment's value range lies within this one's. A stitch never
            /// contains a run at its own start or end value. A non-wrapping range never contains a
            /// wrapping one. Two ranges of the same kind need start ≤ other start and end ≥ other
            /// end. A wrapping range contains a non-wrapping one lying wholly at or above its
            /// start, or wholly at or below its end. Example: 8→2 contains 9→10 and 0→1 but not
            /// 4→5.
            /// </summary>
            public bool Contains(ContourSegment segment)
            {
                if(IsStitch && !segment.IsStitch)
                    if (StartOriginalPointValue == segment.StartOriginalPointValue ||
                        EndOriginalPointValue == segment.EndOriginalPointValue)
                        return false;
                if (!IsCrossingZero)
                {
                    if (segment.IsCrossingZero)
                        return false;
                    if (StartOriginalPointValue <= segment.StartOriginalPointValue &&
                         EndOriginalPointValue >= segment.EndOriginalPointValue)
                        return true;
                    return false;
                }
                if (segment.IsCrossingZero)
                {
                    if (StartOriginalPointValue <= segment.StartOriginalPointValue &&
                         EndOriginalPointValue >= segment.EndOriginalPointValue)
                        return true;
                    return false;
                }
                if (StartOriginalPointValue <= segment.StartOriginalPointValue &&
                    StartOriginalPointValue <= segment.EndOriginalPointValue)
                    return true;
                if (EndOriginalPointValue >= segment.StartOriginalPointValue &&
                    EndOriginalPointValue >= segment.EndOriginalPointValue)
                    return true;
                return false;
            }

            /// <summary>
            /// Count is inclusive and wraps: on a 10-point contour, start 8 and end 1 give 1 + 10 -
            /// 8 + 1 = 4 points (8, 9, 0, 1). An end value of -1 throws.
            /// </summary>
            public ContourSegment(ContourList<IndexedDoubleVector2> contour, int startIndex, int endIndex,
                                  int startOriginalPointValue, int endOriginalPointValue, int totalAdvance, int beginning)
                : this()
            {
                StartIndex = startIndex;
                StartOriginalPointValue = startOriginalPointValue;
                EndOriginalPointValue = endOriginalPointValue;
                EndIndex = endIndex;
                TotalAdvance = totalAdvance;
                Beginning = beginning;
                if (startOriginalPointValue == -1 || endOriginalPointValue == -1)
                    throw new Exception("invalid contour segment");
                if (startIndex <= endIndex)
                    Count = (endIndex - startIndex) + 1;
                else
                    Count = (endIndex + contour.Count - startIndex) + 1;
            }

            public bool IsStitch
            {
                get { return StartOriginalPointValue != EndOriginalPointValue; }
            }
        }
    }
}
