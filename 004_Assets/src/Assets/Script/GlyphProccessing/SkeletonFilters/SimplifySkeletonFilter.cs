/*
 * Builds a new skeleton in which every input path is run through the indexed-vector simplifier at
 * a tolerance of half the pad spacing. The input's Original is passed on to the result.
 */
using Assets.Script.Common;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing.SkeletonFilters
{
    /// <summary>
    /// Simplify skeleton paths.
    /// </summary>
    class SimplifySkeletonFilter : AbstractSkeletonFilter
    {
        List<IndexedDoubleVector2> mTmpList = new List<IndexedDoubleVector2>();

        public override Skeleton FilterSkeleton(
            Skeleton input,
            Dictionary<string, object> settings)
        {
            Skeleton.Builder builder = new Skeleton.Builder();
            // VerticesPerUnit must be boxed as a double; a value of 4 gives 0.125.
            double distance =
                0.5 / (double)settings["VerticesPerUnit"];
            for (int contourIndex = 0; contourIndex < input.Paths.Count; contourIndex++)
            {
                ContourList<IndexedDoubleVector2> contour =
                    input.Paths[contourIndex];

                // The scratch list is reused across paths, so it is cleared before each simplifier
                // call writes into it.
                mTmpList.Clear();

                SimplifyCSharp.SimplificationHelpers.SimplifyIndexedVector(
                   mTmpList, contour, distance, false);

                builder.StartPath();
                for (int i = 0; i < mTmpList.Count; i++)
                {
                    builder.AddPoint(mTmpList[i]);
                }
                builder.EndPath();
            }
            return builder.Build(input.Original);
        }
    }
}
