/*
 * Bundles glyph processing outputs: base and inner skeleton contours, two skeletons and the inner
 * contour connection. Setters are private, so values come only from the constructor; GlyphPipeline
 * supplies only the base contour and connection and passes null for the rest, so readers must
 * expect null.
 */
namespace Assets.Script.GlyphProccessing
{
    public class GlyphComposition
    {
        public IndexedContourData BaseGlyphContour { get; private set; }
        public IndexedContourData InnerSkeletonContour { get; private set; }
        public Skeleton InnerSkeletonData { get; private set; }
        public Skeleton OuterSkeletonData { get; private set; }
        public SimplifiedContourDataConnection InnerContourConnection { get; private set; }

        public GlyphComposition(IndexedContourData baseGlyphContour, IndexedContourData innerSkeletonContour, Skeleton innerSkeletonData, Skeleton outerSkeletonData, SimplifiedContourDataConnection innerContourConnection)
        {
            BaseGlyphContour = baseGlyphContour;
            InnerSkeletonContour = innerSkeletonContour;
            InnerSkeletonData = innerSkeletonData;
            OuterSkeletonData = outerSkeletonData;
            InnerContourConnection = innerContourConnection;
        }
    }
}
