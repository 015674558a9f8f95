/*
 * Wraps one Voronoi edge: its start and end vertices and the sites on its left and right. Type,
 * Tag and IsTrimmed start as undefined, undefined and false, and are changed by later passes.
 * SkeletonProccessor selects edges by Type, keeps TagParallel edges from pruning and trims edges
 * marked IsTrimmed at once.
 */
using System;
using VoronoiLib.Structures;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram
{
    class VoronoiEdge
    {
        public const int EdgeTypeUndefiend = -1;
        public const int EdgeTypeIgnore = 0;
        public const int EdgeTypeInner = 1;
        public const int EdgeTypeOuter = 2;
        public const int TagUndefiend = -1;
        public const int TagParallel = 1;
        public const int TagMargin = 2;

        public int Type {get;set;}
        public int Tag { get; set; }

        public bool IsTrimmed { get; set; }

        public VoronoiVertex Start { get; internal set; }
        public VoronoiVertex End { get; private set; }
        public VoronoiSite Left { get; internal set; }
        public VoronoiSite Right { get; internal set; }


        public VoronoiEdge(VoronoiVertex start, VoronoiVertex end, VoronoiSite left, VoronoiSite right)
        {
            IsTrimmed = false;
            Tag = TagUndefiend;
            Type = EdgeTypeUndefiend;
            Start = start;
            End = end;
            Left = left;
            Right = right;
        }
    }
}
