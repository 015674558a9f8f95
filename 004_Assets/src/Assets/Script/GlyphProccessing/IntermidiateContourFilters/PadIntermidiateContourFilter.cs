/*
 * Densifies plain-vector contours so neighbouring points sit roughly 1 / VerticesPerUnit apart.
 * Each point is copied and evenly spaced points are inserted toward the next one, with the last
 * point joined back to the first. Similar returns false for every pair, so no run of points is
 * skipped and every original point is kept. A contour of fewer than three points comes out empty.
 * The static FindMinDistance reports the smallest distance between any two points across a list of
 * contours.
 */
using Assets.Script.Common;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Script.GlyphProccessing.IntermidiateContourFilters
{
    /// <summary>
    /// Insert intermediate points along contour edges.
    /// </summary>
    class PadIntermidiateContourFilter : AbstractIntermidiateContourFilter
    {
        double mPadDistance;

        protected override void PreFilter(IntermidiateContourData data)
        {
            base.PreFilter(data);
            // The setting must be boxed as a double for this unboxing cast to succeed;
            // VerticesPerUnit 4 gives a spacing of 0.25.
            mPadDistance =
                1.0 / (double)Settings["VerticesPerUnit"];
        }

        protected override void FilterOne(
            IntermidiateContourData data,
            int contourIndex,
            ContourList<DoubleVector2> from,
            ContourList<DoubleVector2> to)
        {
            BuildModifiedContour(from, mPadDistance, to);
        }

        public bool Similar(DoubleVector2 v1, DoubleVector2 v2)
        {
            return false;
        }

        private void BuildModifiedContour(
            ContourList<DoubleVector2> original,
            double dist,
            ContourList<DoubleVector2> writeTo)
        {
            int pointCount = 0;
            for (int i = 0; i < original.Count; i++)
            {
                DoubleVector2 v = original[i];
                int nextPoint = i + 1;
                while (nextPoint < original.Count)
                {
                    if (!Similar(v, original[nextPoint]))
                    {
                        break;
                    }
                    nextPoint++;
                }

                // With Similar always false, the while loop exits at once and i stays unchanged.
                // The modulo wraps the final index to 0, so the closing edge runs from the last
                // point to the first.
                i = nextPoint - 1;
                nextPoint %= original.Count;

                DoubleVector2 v2 = original[nextPoint];
                if (!Similar(v, v2))
                {
                    pointCount++;
                    writeTo.Add(v);
                    // Example: an edge of length 1.0 with dist 0.25 and a tiny PaddingEpsilon
                    // gives count 4, adding three points at 0.25, 0.5 and 0.75 of the way.
                    double count = System.Math.Ceiling((
                        (v - v2).magnitude - GlyphProccessingConfig.PaddingEpsilon) / dist);
                    for (int t = 1; t < count; t++)
                    {
                        double l = t / count;
                        double m = 1 - l;
                        double x = v.x * m + v2.x * l;
                        double y = v.y * m + v2.y * l;
                        DoubleVector2 res = new DoubleVector2(x, y);
                        writeTo.Add(res);
                    }
                }
            }
            // pointCount here equals the original point count, so one- or two-point inputs are
            // written and then cleared.
            if (pointCount < 3)
            {
                writeTo.Clear();
            }
        }

        /// <summary>
        /// Each point is compared with the later points of its own contour and with every point of
        /// later contours, so each pair is checked once, in quadratic time. With fewer than two
        /// points in total, the result is positive infinity.
        /// </summary>
        public static double FindMinDistance(
            List<ContourList<DoubleVector2>> points)
        {
            double min = double.PositiveInfinity;
            int i, j;
            for (i = 0; i < points.Count; i++)
            {
                ContourList<DoubleVector2> points1 = points[i];
                for (j = 0; j < points1.Count; j++)
                {
                    DoubleVector2 v1 = points1[j];

                    {
                        int m;
                        for (m = j + 1; m < points1.Count; m++)
                        {
                            DoubleVector2 v2 = points1[m];
                            double d = (v1 - v2).sqrMagnitude;
                            if (d < min)
                            {
                                min = d;
                            }
                        }
                    }

                    {
                        int k;
                        for (k = i + 1; k < points.Count; k++)
                        {
                            ContourList<DoubleVector2> points2 = points[k];
                            int m;
                            for (m = 0; m < points2.Count; m++)
                            {
                                DoubleVector2 v2 = points2[m];
                                double d = (v1 - v2).sqrMagnitude;
                                if (d < min)
                                {
                                    min = d;
                                }
                            }
                        }
                    }
                }
            }
            return System.Math.Sqrt(min);
        }
    }
}
