/*
 * Builds a new skeleton with each path smoothed point for point. Endpoints stay fixed, and every
 * other point is replaced by an average of its neighbours while keeping its own Index. Each output
 * path has as many points as its input path: 3 gives p0, (p0+p2)/2, p2.
 */
using Assets.Script.Common;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing.SkeletonFilters
{

    /// <summary>
    /// Smooth skeleton paths.
    /// </summary>
    class SmoothSkeletonFilter : AbstractSkeletonFilter
    {
        List<IndexedDoubleVector2> mTmpList = new List<IndexedDoubleVector2>();

        public override Skeleton FilterSkeleton(
            Skeleton input,
            Dictionary<string, object> settings)
        {
            Skeleton.Builder builder = new Skeleton.Builder();
            for (int contourIndex = 0; contourIndex < input.Paths.Count; contourIndex++)
            {
                ContourList<IndexedDoubleVector2> contour =
                    input.Paths[contourIndex];

                builder.StartPath();

                if (contour.Count > 0)
                {
                    builder.AddPoint(contour[0]);

                    if (contour.Count >= 3)
                    {
                        // The second point becomes the midpoint of its two neighbours, because a
                        // four-point window does not fit there.
                        builder.AddPoint(new IndexedDoubleVector2(
                            (contour[0].Vector + contour[2].Vector) * 0.5,
                            contour[1].Index));
                        int end = contour.Count - 2;
                        for (int i = 2; i < end; i++)
                        {
                            // Interior points average the two points on each side and leave out
                            // the point itself; for five points, point 2 becomes (p0 + p1 + p3 +
                            // p4) / 4.
                            builder.AddPoint(
                                new IndexedDoubleVector2(
                                    (contour[i - 2].Vector +
                                    contour[i - 1].Vector +
                                    contour[i + 1].Vector +
                                    contour[i + 2].Vector) * 0.25,
                                    contour[i].Index));
                        }
                        // This branch runs only above three points; with three, index 1 is both
                        // second and second-to-last and was already handled above.
                        if (contour.Count > 3)
                        {
                            builder.AddPoint(new IndexedDoubleVector2(
                                (contour[contour.Count - 1].Vector + contour[contour.Count - 3].Vector) * 0.5,
                                contour[contour.Count - 2].Index));
                        }
                    }

                    // A single-point path keeps its one point, so it stays a line.
                    if (contour.Count > 1)
                        builder.AddPoint(contour[contour.Count - 1]);
                    builder.EndPath();
                }
            }
            return builder.Build(input.Original);
        }
    }
}
