/*
 * Declares one operation: creating a Voronoi diagram from indexed contour data into a supplied
 * target.
 */
using VoronoiLib.Structures;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram
{
    internal interface IVoronoiDiagarmCreator
    {
        void CreateVoronoi(IndexedContourData data, VoronoiDiagramData createInto);
    }
}
