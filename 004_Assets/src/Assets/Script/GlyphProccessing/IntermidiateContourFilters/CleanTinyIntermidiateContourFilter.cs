/*
 * Drops contours whose spread is below TinyContourThershold. Filter is overridden so the whole
 * list is pruned in one call, and the empty FilterOne is not reached through it.
 */
using Assets.Script.Common;
using ThetaList;

namespace Assets.Script.GlyphProccessing.IntermidiateContourFilters
{
    /// <summary>
    /// Remove contours that are too small.
    /// </summary>
    class CleanTinyIntermidiateContourFilter : AbstractIntermidiateContourFilter
    {
        /// <summary>
        /// Filter all items at once
        /// </summary>
        protected override void Filter(IntermidiateContourData data)
        {
            data.RemoveAll(
                (x) => GetContourBoundingSize(x) < GlyphProccessingConfig.TinyContourThershold);
        }

        /// <summary>
        /// Measures spread as the largest distance from the mean of the points, a radius rather
        /// than a width. For (0,0), (2,0), (2,2), (0,2), the mean is (1,1), the largest squared
        /// distance is 2, and the result is about 1.414.
        /// </summary>
        private double GetContourBoundingSize(SimpleList<DoubleVector2> contour)
        {
            // An empty contour scores 0.
            if (contour.Count <= 0)
            {
                return 0;
            }
            DoubleVector2 center = new DoubleVector2();
            for(int i = 0; i < contour.Count; i++)
            {
                center.x += contour[i].x;
                center.y += contour[i].y;
            }
            center.x /= contour.Count;
            center.y /= contour.Count;

            double result = 0;
            for(int i = 0; i < contour.Count; i++)
            {
                // Only squared distances are compared in the loop; the single square root is taken
                // on return.
                double d = (center - contour[i]).sqrMagnitude;
                if(d > result)
                {
                    result = d;
                }
            }

            return System.Math.Sqrt(result);
        }

        /// <summary>
        /// Filter one element
        /// </summary>
        protected override void FilterOne(
            IntermidiateContourData data,
            int contourIndex,
            ContourList<DoubleVector2> from,
            ContourList<DoubleVector2> to)
        {
        }
    }
}
