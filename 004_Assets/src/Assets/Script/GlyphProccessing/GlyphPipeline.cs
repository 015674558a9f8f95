/*
 * Runs a glyph outline through processing steps to produce a GlyphComposition. RunPipeline
 * flattens the outline with GlyphMeshTranslator, wraps the polygon tree as intermediate contour
 * data, applies each intermediate filter in array order with a shared settings dictionary, then
 * builds indexed contour data, tessellates it and creates a SimplifiedContourDataConnection from
 * it. Only the base contour and that connection are set in the result; the other three members are
 * null.
 */
using Assets.Script.GlyphProccessing.IndexedContourFilters;
using Assets.Script.GlyphProccessing.IntermidiateContourFilters;
using Assets.Script.GlyphProccessing.SkeletonFilters;
using Assets.Script.GlyphProccessing.VoronoiDiagram;
using Assets.Script.GlyphProccessing.VoronoiDiagram.Filters;
using System.Collections.Generic;
using Typography.OpenFont;

namespace Assets.Script.GlyphProccessing
{
    public class GlyphPipeline
    {
        GlyphMeshTranslator mTranslator = new GlyphMeshTranslator();
        AbstractVoronoiDiagramFilter[] mVoronoiDiagramFilters = new AbstractVoronoiDiagramFilter[] {
            new EdgeFilter()
        };
        AbstractIntermidiateContourFilter[] mIntermidateFilters = new AbstractIntermidiateContourFilter[]
        {
            new CleanTinyIntermidiateContourFilter(),
            new RemoveEmptyIntermidiateContourFilter(),
            new PadIntermidiateContourFilter()
        };
        AbstractSkeletonFilter[] mSkeletonFilters = new AbstractSkeletonFilter[] {
            new SmoothSkeletonFilter(),
            new SmoothSkeletonFilter()
        };
        IVoronoiDiagarmCreator mVoronoiDiagramCreator = new VoronoiDiagramImplementation();
        VoronoiDiagramData mVoronoiData = new VoronoiDiagramData();
        SkeletonProccessor mSkeletonProcessor = new SkeletonProccessor(GlyphProccessingConfig.VoronoiClamp);
        PadIndexedContourFilter mSkeletonPadder = new PadIndexedContourFilter();
        Dictionary<string, object> mSettings = new Dictionary<string, object>();

        /// <summary>
        /// Reads and writes the translator's value directly, so the pipeline holds no separate
        /// copy.
        /// </summary>
        public double VerticesPerUnit { get { return mTranslator.VerticesPerUnit; } set { mTranslator.VerticesPerUnit = value; } }

        public GlyphComposition RunPipeline(GlyphPointF[] glyphPoints, ushort[] contourEndPoints, float scale = 1)
        {
            mTranslator.VerticesPerUnit = VerticesPerUnit;
            mTranslator.Read(glyphPoints, contourEndPoints, scale);
            var intermidiatePolyTree = mTranslator.GlyphData;
            // Filters get the density through the settings dictionary, which is reused on every
            // run, so this key is overwritten each time.
            mSettings["VerticesPerUnit"] = VerticesPerUnit;
            IntermidiateContourData intermidiateContourData = new IntermidiateContourData(intermidiatePolyTree);
            foreach (var filter in mIntermidateFilters)
            {
                filter.RunFilter(intermidiateContourData, mSettings);
            }
            IndexedContourData contourData = new IndexedContourData(intermidiateContourData, true);
            contourData.Tessalte();
            SimplifiedContourDataConnection contourDataConnection = new SimplifiedContourDataConnection(contourData, null);
            return new GlyphComposition(contourData, null, null, null, contourDataConnection);
        }
    }
}
