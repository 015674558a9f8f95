/*
 * Base for passes that receive the contour data and an already built diagram.
 */
namespace Assets.Script.GlyphProccessing.VoronoiDiagram.Filters
{
    internal abstract class AbstractVoronoiDiagramFilter
    {
        public abstract void FilterDiagram(IndexedContourData data, VoronoiDiagramData diagram);
    }
}
