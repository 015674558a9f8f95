// Stands in for SimplifyCSharp (a port of simplify.js) as the project called it: simplifying a
// path of indexed points by radial distance and then Douglas-Peucker, keeping each kept point's
// index. Written from the caller (SimplifySkeletonFilter) in 004_Assets.
using Assets.Script.Common;
using Assets.Script.GlyphProccessing;
using System.Collections.Generic;

namespace SimplifyCSharp
{
    public static class SimplificationHelpers
    {
        /// <summary>
        /// Appends to output the points of input that remain after simplifying with the given
        /// tolerance (a distance). The first and last points always stay. highestQuality skips the
        /// radial-distance pass and runs Douglas-Peucker alone.
        /// </summary>
        public static void SimplifyIndexedVector(List<IndexedDoubleVector2> output, ContourList<IndexedDoubleVector2> input,
            double tolerance, bool highestQuality)
        {
            if (input.Count <= 2)
            {
                output.AddRange(input);
                return;
            }
            double sqTolerance = tolerance * tolerance;
            var points = new List<IndexedDoubleVector2>(input.Count);
            if (highestQuality)
            {
                points.AddRange(input);
            }
            else
            {
                RadialDistance(input, sqTolerance, points);
            }
            DouglasPeucker(points, sqTolerance, output);
        }

        private static void RadialDistance(IList<IndexedDoubleVector2> input, double sqTolerance, List<IndexedDoubleVector2> output)
        {
            var last = input[0];
            output.Add(last);
            for (int i = 1; i < input.Count - 1; i++)
            {
                if ((input[i].Vector - last.Vector).sqrMagnitude > sqTolerance)
                {
                    last = input[i];
                    output.Add(last);
                }
            }
            output.Add(input[input.Count - 1]);
        }

        private static void DouglasPeucker(List<IndexedDoubleVector2> points, double sqTolerance, List<IndexedDoubleVector2> output)
        {
            var keep = new bool[points.Count];
            keep[0] = true;
            keep[points.Count - 1] = true;
            var stack = new Stack<KeyValuePair<int, int>>();
            stack.Push(new KeyValuePair<int, int>(0, points.Count - 1));
            while (stack.Count > 0)
            {
                var range = stack.Pop();
                double maxDistance = sqTolerance;
                int index = -1;
                for (int i = range.Key + 1; i < range.Value; i++)
                {
                    double d = SqSegmentDistance(points[i].Vector, points[range.Key].Vector, points[range.Value].Vector);
                    if (d > maxDistance)
                    {
                        maxDistance = d;
                        index = i;
                    }
                }
                if (index >= 0)
                {
                    keep[index] = true;
                    stack.Push(new KeyValuePair<int, int>(range.Key, index));
                    stack.Push(new KeyValuePair<int, int>(index, range.Value));
                }
            }
            for (int i = 0; i < points.Count; i++)
            {
                if (keep[i])
                {
                    output.Add(points[i]);
                }
            }
        }

        /// <summary>
        /// Squared distance from p to the segment a-b (to the point a when a equals b, as in a
        /// closed path).
        /// </summary>
        private static double SqSegmentDistance(DoubleVector2 p, DoubleVector2 a, DoubleVector2 b)
        {
            var ab = b - a;
            double lengthSq = ab.sqrMagnitude;
            var closest = a;
            if (lengthSq > 0)
            {
                double t = DoubleVector2.Dot(p - a, ab) / lengthSq;
                if (t > 1)
                {
                    closest = b;
                }
                else if (t > 0)
                {
                    closest = a + ab * t;
                }
            }
            return (p - closest).sqrMagnitude;
        }
    }
}
