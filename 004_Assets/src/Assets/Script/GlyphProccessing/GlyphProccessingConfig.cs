/*
 * Shared numeric tolerances and limits for glyph processing; GlyphPipeline passes VoronoiClamp to
 * its SkeletonProccessor.
 */
namespace Assets.Script.GlyphProccessing
{
    class GlyphProccessingConfig
    {
        public const double ParallelConstant = -0.422;
        /// <summary>
        /// As static readonly rather than const, this value is read at run time instead of being
        /// copied into callers when they compile.
        /// </summary>
        public static readonly double TinyContourThershold = 0.005;
        public const double RetractEpsilon = 0.001;
        public const double SimilarMargin = 0.001;
        public const double InnerOutLineSize = 0.001;
        public const double PaddingEpsilon = 0.05;
        public const double OuterOutLineSize = 0.01;
        public const double MinDistanceThreshold = 0.01;
        public const double OffsetEpsilon = 0.001;
        public const double VoronoiClamp = 5000;
    }
}
