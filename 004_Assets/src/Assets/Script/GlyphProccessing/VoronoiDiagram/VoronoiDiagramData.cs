/*
 * Holds one diagram's edges and sites; edges are kept in a HashSet, so an edge object given twice
 * is stored once.
 */
using System.Collections.Generic;
using VoronoiLib.Structures;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram
{
    internal class VoronoiDiagramData
    {
        public HashSet<VoronoiEdge> Edges { get; private set; }
        public List<VoronoiSite> Sites { get; private set; }

        public VoronoiDiagramData()
        {
            Edges = new HashSet<VoronoiEdge>();
            Sites = new List<VoronoiSite>();
        }

        /// <summary>
        /// Replaces both collections and reads the given sequences during this call, so lazy
        /// queries over caches see those caches as they are now.
        /// </summary>
        public void Set(IEnumerable<VoronoiEdge> edges, IEnumerable<VoronoiSite> sites)
        {
            Edges.Clear();
            Sites.Clear();

            foreach (var item in edges)
            {
                Edges.Add(item);
            }


            

            Sites.AddRange(sites);

            

            
        }

    }
}
