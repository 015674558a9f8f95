/*
 * Densifies indexed contours so neighbouring points sit roughly 1 / VerticesPerUnit apart. A run
 * of nearly equal neighbours collapses to its first point, and each kept point is copied. Evenly
 * spaced points are then inserted up to the next distinct point, with the last point joined back
 * to the first. Each inserted point takes the source index of the nearer endpoint. A contour left
 * with fewer than three kept points comes out empty.
 */
using Assets.Script.Common;
using System.Linq;

namespace Assets.Script.GlyphProccessing.IndexedContourFilters
{
    /// <summary>
    /// Insert intermediate points along contour edges.
    /// </summary>
    class PadIndexedContourFilter : AbstractIndexedContourFilter
    {
        double mPadDistance;

        protected override void PreFilter(IndexedContourData data)
        {
            base.PreFilter(data);
            // The setting must be boxed as a double or this unboxing cast throws; VerticesPerUnit
            // 4 gives a spacing of 0.25.
            mPadDistance =
                1.0 / (double)Settings["VerticesPerUnit"];
        }

        protected override void FilterOne(
            IndexedContourData data,
            int contourIndex,
            ContourList<IndexedDoubleVector2> from,
            ContourList<IndexedDoubleVector2> to)
        {
            BuildModifiedContour(from, mPadDistance, to);
        }

        public bool Similar(DoubleVector2 v1, DoubleVector2 v2)
        {
            // The squared distance is compared with SimilarMargin directly.
            return (v1 - v2).sqrMagnitude < GlyphProccessingConfig.SimilarMargin;
        }

        private void BuildModifiedContour(
            ContourList<IndexedDoubleVector2> original,
            double dist,
            ContourList<IndexedDoubleVector2> writeTo)
        {
            int pointCount = 0;
            for (int i = 0; i < original.Count; i++)
            {
                IndexedDoubleVector2 v = original[i];
                int nextPoint = i + 1;
                while (nextPoint < original.Count)
                {
                    if (!Similar(v.Vector, original[nextPoint].Vector))
                    {
                        break;
                    }
                    nextPoint++;
                }

                // i jumps to the end of the run of similar points, and the modulo wraps the end of
                // the list to index 0 to close the contour. If that closing point is similar to v,
                // v is not written.
                i = nextPoint - 1;
                nextPoint %= original.Count;

                IndexedDoubleVector2 v2 = original[nextPoint];
                if (!Similar(v.Vector, v2.Vector))
                {
                    pointCount++;
                    writeTo.Add(v);
                    // Example: an edge of length 1.0 with dist 0.25 and a tiny PaddingEpsilon
                    // gives count 4, so t = 1..3 inserts points at 0.25, 0.5 and 0.75 of the way.
                    double count = System.Math.Ceiling(((v.Vector - v2.Vector).magnitude - GlyphProccessingConfig.PaddingEpsilon) / dist);
                    for (int t = 1; t < count; t++)
                    {
                        double l = t / count;
                        double m = 1 - l;
                        double x = v.Vector.x * m + v2.Vector.x * l;
                        double y = v.Vector.y * m + v2.Vector.y * l;
                        DoubleVector2 res = new DoubleVector2(x, y);
                        // Points before halfway take v's index; the midpoint and beyond take v2's,
                        // so 0.5 and 0.75 above belong to v2.
                        if (l < 0.5)
                        {
                            writeTo.Add(new IndexedDoubleVector2(res, v.Index));
                        }
                        else
                        {
                            writeTo.Add(new IndexedDoubleVector2(res, v2.Index));
                        }
                    }
                }
            }
            if (pointCount < 3)
            {
                writeTo.Clear();
            }
        }
    }
}
