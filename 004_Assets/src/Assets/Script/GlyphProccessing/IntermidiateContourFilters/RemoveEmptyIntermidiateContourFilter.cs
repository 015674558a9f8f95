using Assets.Script.Common;
using ThetaList;

namespace Assets.Script.GlyphProccessing.IntermidiateContourFilters
{
    /// <summary>
    /// Remove empty contours.
    /// </summary>
    class RemoveEmptyIntermidiateContourFilter : AbstractIntermidiateContourFilter
    {
        /// <summary>
        /// Filter all items at once
        /// </summary>
        protected override void Filter(IntermidiateContourData data)
        {
            // Contours emptied by the pad filters are dropped here.
            data.RemoveAll((x) => x.Count == 0);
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
