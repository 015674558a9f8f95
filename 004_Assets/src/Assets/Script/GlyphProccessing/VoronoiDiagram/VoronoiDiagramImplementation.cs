/*
 * Builds a VoronoiDiagramData from indexed contours by running VoronoiLib's Fortune's algorithm
 * over every contour point and wrapping the library's edges, vertices and sites in the project's
 * own types. Each point becomes a site tagged with its list position in data.AllItems and its
 * point index. The diagram is clipped to a square of half-width VoronoiClamp. Wrapping goes
 * through per-call caches so that shared library objects become shared wrappers, and the pooled
 * site list goes back to the pool once the wrappers exist.
 */
using Assets.Script.GlyphProccessing;
using Assets.Script.GlyphProccessing.VoronoiDiagram.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using VoronoiLib;
using VoronoiLib.Structures;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram
{
    class VoronoiDiagramImplementation : IVoronoiDiagarmCreator
    {
        /// <summary>
        /// Pool shared by all instances; its second delegate clears a list.
        /// </summary>
        protected static ObjectPooler<List<FortuneSite>> ListPool = new ObjectPooler<List<FortuneSite>>(() => new List<FortuneSite>(),x => x.Clear());

        public void CreateVoronoi(IndexedContourData data, VoronoiDiagramData createInto)
        {
            List<FortuneSite> sites = ListPool.Get();


            for (int i = 0; i < data.AllItems.Count; i++)
			{
			     var item = data.AllItems[i];
                for (int j = 0; j < item.Count; j++)
                {
                    var point = item[j];


                    var fortune = new FortuneSite(point.Vector.x, point.Vector.y);
                    fortune.Index = point.Index.Index;
                    // Contour is the list's position in AllItems, not a value read from the point.
                    fortune.Contour = i;
                    sites.Add(fortune);

                }
   


            }

            // Edges are clipped to the box from -VoronoiClamp to VoronoiClamp on both axes.
            var edges = FortunesAlgorithm.Run(sites, -GlyphProccessingConfig.VoronoiClamp, -GlyphProccessingConfig.VoronoiClamp, GlyphProccessingConfig.VoronoiClamp, GlyphProccessingConfig.VoronoiClamp);
            // Set enumerates both projections here, edges first, so sites reached through edges
            // are wrapped once and the same wrappers then fill Sites. The caches must still be
            // filled at this point and are cleared only afterwards.
            createInto.Set(edges.Select(x => EdgeFromImplementation(x)), sites.Select(x => SiteFromImplementation(x)));
            mVertexDictionary.Clear();
            mEdgeDictionary.Clear();
            mSiteDictionary.Clear();



            // The site wrappers hold copies of X, Y, Contour and Index, so the library sites can
            // go back to the pool.
            ListPool.Claim(sites);
        }


        /// <summary>
        /// Within one call the same VPoint, VEdge or FortuneSite maps to the same wrapper; the
        /// caches are cleared after each call, since the library makes new objects every run.
        /// </summary>
        private Dictionary<VPoint, VoronoiVertex> mVertexDictionary = new Dictionary<VPoint, VoronoiVertex>();
        private Dictionary<VEdge, VoronoiEdge> mEdgeDictionary = new Dictionary<VEdge, VoronoiEdge>();
        private Dictionary<FortuneSite, VoronoiSite> mSiteDictionary = new Dictionary<FortuneSite, VoronoiSite>();

        private VoronoiVertex VertexFromImplementation(VPoint point)
        {

            VoronoiVertex result;
            if (!mVertexDictionary.TryGetValue(point, out result))
            {
                result = new VoronoiVertex(point.X, point.Y);
                mVertexDictionary.Add(point, result);
            }
            return result;

        }

        private VoronoiSite SiteFromImplementation(FortuneSite site)
        {
            VoronoiSite result;
            if (!mSiteDictionary.TryGetValue(site, out result))
            {
                result = new VoronoiSite(site.X, site.Y, site.Contour, site.Index);
                mSiteDictionary.Add(site, result);
            }
            return result;

        }

        /// <summary>
        /// Resolves both vertices and both sites through their caches, so edges that reference the
        /// same library vertex or site share one wrapper object.
        /// </summary>
        private VoronoiEdge EdgeFromImplementation(VEdge edge)
        {

            VoronoiEdge result;
            if (!mEdgeDictionary.TryGetValue(edge, out result))
            {
                result = new VoronoiEdge(VertexFromImplementation(edge.Start), VertexFromImplementation(edge.End), SiteFromImplementation(edge.Left), SiteFromImplementation(edge.Right));
                mEdgeDictionary.Add(edge, result);
            }
            return result;

        }
    }
}
