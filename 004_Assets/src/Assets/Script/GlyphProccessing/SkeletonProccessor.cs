/*
 * Turns the edges of one type from a Voronoi diagram into a skeleton of polylines, and can later
 * thicken that skeleton into outline contours. CreateSkeleton loads the edges into a graph whose
 * points are merged by rounded coordinates. It then prunes dangling branches, starting from loose
 * ends off the clamp boundary and stopping at junctions or parallel edges. Finally it walks the
 * remaining live edges into paths between loose ends and junctions, and walks closed loops from
 * any leftover point. ComposeSkeleton accepts only the skeleton from the latest CreateSkeleton
 * call, because it looks graph points up by indices stored in that skeleton's points. The frontier
 * lists and mLinePoints are scratch state shared by several methods, so those methods must not be
 * interleaved.
 */
using Assets.Script.Common;

using Assets.Script.GlyphProccessing;
using Assets.Script.GlyphProccessing.VoronoiDiagram;
using ClipperLib;
using System;
using System.Linq;
using System.Collections.Generic;
namespace Assets.Script.GlyphProccessing
{
   
    internal class SkeletonProccessor
    {
        /// <summary>
        /// Graph edge between two merged points, wrapping one Voronoi edge; a trimmed transition
        /// stays in both points' Connected lists but no longer counts as live.
        /// </summary>
        public class GraphTrasition
        {
            public GraphPoint From;
            public GraphPoint To;
            public VoronoiEdge Edge;
            /// <summary>
            /// Copied from the Voronoi edge's TagParallel tag; RemoveEdge never trims such a
            /// transition, so pruning stops there.
            /// </summary>
            public bool IsParllel;

            /// <summary>
            /// Set once DoPointLines has written this transition into a path, so no transition is
            /// emitted twice.
            /// </summary>
            public bool IsAdded { get; set; }


            /// <summary>
            /// Idempotent: only the first call raises RemovedEdges on both ends, so repeated trims
            /// never push a point's live count below its real value.
            /// </summary>
            public void Trim()
            {
                if (!IsTrimmed)
                {
                    IsTrimmed = true;
                    From.RemovedEdges++;
                    To.RemovedEdges++;

                    
                }
            }


            /// <summary>
            /// True when either end has exactly one live edge, so the transition sits at a loose
            /// end.
            /// </summary>
            public bool IsFree
            {
                get
                {
                    return From.IsFree || To.IsFree;
                }
            }

            /// <summary>
            /// Returns To when given From, and From for any other argument, including a point not
            /// on this transition.
            /// </summary>
            public GraphPoint GetOtherPoint(GraphPoint p)
            {
                if (From == p)
                    return To;

                return From;
            }

            public bool IsPainted;

            public bool IsTrimmed { get; private set; }
        }


        /// <summary>
        /// Dictionary key for a vertex after rounding to PointDecimal places, so vertices that
        /// differ only past the fourth decimal merge into one GraphPoint; equality compares the
        /// rounded doubles exactly.
        /// </summary>
        private struct PointKey
        {
            public double X;
            public double Y;
            public PointKey(double x, double y)
            {
                X = x;
                Y = y;
            }

            public override int GetHashCode()
            {
                return X.GetHashCode() ^ Y.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj is PointKey)
                {
                    PointKey key = (PointKey)obj;
                    return key.X == X && key.Y == Y;
                }
                else
                    return false;
            }
            public class Comparer : IEqualityComparer<PointKey>
            {

                public bool Equals(PointKey x, PointKey y)
                {
                    return x.Equals(y);
                }

                public int GetHashCode(PointKey obj)
                {
                    return obj.GetHashCode();
                }

            }
        }


        /// <summary>
        /// A merged Voronoi vertex whose live degree is EdgeCount minus RemovedEdges. A live degree
        /// of 1 is free, more than 2 is a junction, 0 is blank, and exactly 2 is an inner point of
        /// a path.
        /// </summary>
        public class GraphPoint
        {
            /// <summary>
            /// Flags a point left with no live edges, or touched by an edge that arrived already
            /// trimmed, so CreateSkeleton can emit it as a one-point path when addSingularPoints is
            /// set.
            /// </summary>
            public bool AddBlank;




            /// <summary>
            /// Set at creation when a rounded coordinate equals plus or minus ClampTo.
            /// </summary>
            public bool IsEndPoint;
            /// <summary>
            /// Set only by MarkConnectedEndPoints.
            /// </summary>
            public bool IsConnectedToEndPoint;





            /// <summary>
            /// Both counters include trimmed transitions; only their difference gives the live
            /// degree.
            /// </summary>
            public int RemovedEdges;
            public int EdgeCount;

            public bool IsFree
            {
                get
                {
                    return EdgeCount - RemovedEdges == 1;
                }
            }

            public bool IsNodePoint
            {
                get
                {
                    return EdgeCount - RemovedEdges > 2;

                }
            }


            public bool IsBlank
            {
                get
                {
                    return EdgeCount == RemovedEdges;
                }
            }

            /// <summary>
            /// Set when DoPointLines visits the point; CreateLines uses it to find loop points that
            /// no key point reached.
            /// </summary>
            public bool IsAdded;
            public double X;
            public double Y;
            /// <summary>
            /// Position in mPoints, carried in each skeleton point's index so ComposeSkeleton and
            /// ModifyContourIndices can find the point again; stays -1 until EnsurePoint assigns
            /// it.
            /// </summary>
            public int Index = -1;
            public int Contour = -1;

            /// <summary>
            /// Offset of the skeleton point from this graph position, set by ComposeSkeleton; if
            /// the point occurs in several paths, the last occurrence wins.
            /// </summary>
            public DoubleVector2 Translation;
            /// <summary>
            /// All transitions touching the point, live and trimmed; DeclareEdge inserts at the
            /// front, so iteration runs from newest to oldest.
            /// </summary>
            public LinkedList<GraphTrasition> Connected = new LinkedList<GraphTrasition>();
        }

        /// <summary>
        /// Skeleton from the last CreateSkeleton call; ComposeSkeleton compares against it before
        /// trusting indices into mPoints.
        /// </summary>
        Skeleton mCurrent;
        Dictionary<PointKey, GraphPoint> mPointLookup = new Dictionary<PointKey, GraphPoint>();
        /// <summary>
        /// Same points as mPointLookup, in creation order, so GraphPoint.Index addresses a point
        /// directly.
        /// </summary>
        List<GraphPoint> mPoints = new List<GraphPoint>();

        List<GraphTrasition> mTransitions = new List<GraphTrasition>();

        /// <summary>
        /// Double-buffered breadth-first frontier: AddToFrontier writes only to mNextFrontier, and
        /// the additions reach loops over mFrontier only after SwapFrontier.
        /// </summary>
        List<GraphPoint> mFrontier = new List<GraphPoint>();
        List<GraphPoint> mNextFrontier = new List<GraphPoint>();

        HashSet<GraphPoint> mLinePoints = new HashSet<GraphPoint>();

        /// <summary>
        /// Contour numbers of the sites on both sides of every declared edge, as answered by
        /// HasContour.
        /// </summary>
        HashSet<int> mContours = new HashSet<int>();

        PolyTree mSolution = new PolyTree();

        const int PointDecimal = 4;

        /// <summary>
        /// Compared exactly against rounded vertex coordinates in isEndPoint.
        /// </summary>
        double ClampTo;

        public SkeletonProccessor(double clampTo){
            ClampTo = clampTo;
        }

        void ClearFrontier()
        {
            mFrontier.Clear();
            mNextFrontier.Clear();
        }

        /// <summary>
        /// Detaches each transition from its points, then empties every collection; mCurrent and
        /// mSolution are not reset.
        /// </summary>
        public void Clear()
        {
            foreach (var item in mTransitions)
            {
                item.To = null;
                item.From = null;
            }
            mTransitions.Clear();
            mPointLookup.Clear();
            mFrontier.Clear();
            mNextFrontier.Clear();
            mLinePoints.Clear();
            mPoints.Clear();
            mContours.Clear();
        }

        public bool HasContour(int contour)
        {
            return mContours.Contains(contour);
        }

        /// <summary>
        /// The old current list becomes the next list and is emptied, so a round that adds nothing
        /// leaves mFrontier empty and ends the caller's loop.
        /// </summary>
        void SwapFrontier()
        {
            var t = mFrontier;
            mFrontier = mNextFrontier;
            mNextFrontier = t;
            mNextFrontier.Clear();
        }

        void AddToFrontier(GraphPoint point)
        {
            mNextFrontier.Add(point);
        }

        /// <summary>
        /// Rounds both coordinates to four decimals; for example, 1.23456 and 1.23459 both become
        /// 1.2346 and map to one point.
        /// </summary>
        PointKey keyFromVPoint(VoronoiVertex p)
        {
            var x = Math.Round(p.X, PointDecimal);
            var y = Math.Round(p.Y, PointDecimal);

            return new PointKey(x, y);

        }

        /// <summary>
        /// Creates the point on first sight of a key, taking its coordinates from the key,
        /// computing its boundary flag and giving it the next mPoints index.
        /// </summary>
        GraphPoint EnsurePoint(PointKey key)
        {
            GraphPoint result;
            if (!mPointLookup.TryGetValue(key, out result))
            {
                result = new GraphPoint();
                result.X = key.X;
                result.Y = key.Y;
                result.IsEndPoint = isEndPoint(result);
                mPointLookup.Add(key, result);
                result.Index = mPoints.Count;
                mPoints.Add(result);
            }


            return result;

        }

        /// <summary>
        /// Exact comparison on rounded values; for example, with ClampTo 1000, x = 999.99999 rounds
        /// to 1000 and counts as a boundary point.
        /// </summary>
        bool isEndPoint(GraphPoint point)
        {
            if (point.X == ClampTo || point.Y == ClampTo || point.X == -ClampTo || point.Y == -ClampTo)
                return true;

            return false;
        }

        /// <summary>
        /// One pruning step for a frontier point. Only a point that still has one live edge is
        /// handled, since an earlier step may have trimmed that edge from its other side. For two
        /// loose ends joined by one edge, the first trim leaves the second blank and flags it
        /// AddBlank, and the second's own turn returns early. After the trim, the far end joins the
        /// next round only if it now has one live edge, so junctions halt pruning.
        /// </summary>
        void RemoveEdge(GraphPoint point)
        {
            if (!point.IsFree)
                return;

            if (point.Connected.Count == 0)
                return;

            GraphTrasition edge = null;

            foreach (var e in point.Connected)
            {
                if (!e.IsTrimmed)
                {
                    edge = e;
                    break;
                }
            }
            if (edge == null)
                return;

            if (edge.IsParllel)
                return;

            edge.Trim();
            var other = edge.From;
            if (other == point)
                other = edge.To;

            if (other.IsBlank)
            {
                other.AddBlank = true;
            }
            else if (other.IsFree)
                AddToFrontier(other);

        }


        /// <summary>
        /// Adds one Voronoi edge as a transition between the points at its rounded ends; both ends
        /// count the edge even when it is created already trimmed.
        /// </summary>
        void DeclareEdge(VoronoiEdge edge)
        {

            var pointFromKey = keyFromVPoint(edge.Start);
            var pointToKey = keyFromVPoint(edge.End);

            var from = EnsurePoint(pointFromKey);
            var to = EnsurePoint(pointToKey);

            from.EdgeCount++;
            to.EdgeCount++;
            mContours.Add(edge.Left.Contour);
            mContours.Add(edge.Right.Contour);

            var trans = new GraphTrasition()
            {
                From = from,
                To = to,
                Edge = edge,
                IsParllel = edge.Tag == VoronoiEdge.TagParallel,
            };

            from.Connected.AddFirst(trans);
            to.Connected.AddFirst(trans);
            mTransitions.Add(trans);
            // EdgeCount here counts only the edges declared so far. For example, if a point's
            // pre-trimmed edge arrives first, its count is 1 and it is not flagged; if the same
            // edge arrives second, the point is flagged.
            if (edge.IsTrimmed)
            {
                trans.Trim();
                if (trans.From.EdgeCount > 1)
                    trans.From.AddBlank = true;
                if (trans.To.EdgeCount > 1)
                    trans.To.AddBlank = true;

            }

        }







        /// <summary>
        /// Skeleton points carry contour -1 and the graph point's mPoints index, which
        /// ComposeSkeleton later reads back.
        /// </summary>
        IndexedDoubleVector2 IndexedVectorFromPoint(GraphPoint point)
        {
            var p = new DoubleVector2(point.X, point.Y);
            return new IndexedDoubleVector2(p, new ZType(-1, point.Index));
        }


        /// <summary>
        /// Emits one path for each live, not yet emitted transition at point, following inner
        /// points with two live edges until a key point is reached. A path between key points A and
        /// B is emitted once: when the second end is processed, its first transition is already
        /// marked. Reaching a free, blank or junction point outside keyPoints, or an already
        /// emitted onward transition, throws.
        /// </summary>
        void DoPointLines(Skeleton.Builder builder, GraphPoint point,HashSet<GraphPoint> keyPoints)
        {
            foreach (var edge in point.Connected)
            {
                if (edge.IsAdded ||edge.IsTrimmed)
                    continue;

                builder.StartPath();
                builder.AddPoint(IndexedVectorFromPoint(point));

                var other = edge.From;

                if (other == point)
                    other = edge.To;

                GraphTrasition currentTransition = edge;


                edge.IsAdded = true;
                other.IsAdded = true;

                while (!keyPoints.Contains(other))
                {

                    if (other.IsFree ||other.IsBlank || other.IsNodePoint)
                        throw new Exception("Unexpected edge type");

                    foreach (var nextTransition in other.Connected)
                    {
                        if (nextTransition == currentTransition || nextTransition.IsTrimmed)
                            continue;
                        else
                        {
                            if (nextTransition.IsAdded)
                                throw new Exception("Unexpected transition type");

                            nextTransition.IsAdded = true;

                            builder.AddPoint(IndexedVectorFromPoint(other));

                            if (other == nextTransition.From)
                                other = nextTransition.To;
                            else
                                other = nextTransition.From;

                            other.IsAdded = true;
                            currentTransition = nextTransition;

                            break;
                        }
                    }
                }
                builder.AddPoint(IndexedVectorFromPoint(other));
                builder.EndPath();
            }

            point.IsAdded = true;

        }

        void CreateLines(Skeleton.Builder builder)
        {
            // keyPoints is the same set object as mLinePoints, not a copy; paths start and end
            // only at loose ends and junctions.
            var keyPoints = mLinePoints;
            mLinePoints.Clear();

            foreach (var point in mPointLookup.Values)
            {
                if (point.IsFree ||point.IsNodePoint)
                {
                    keyPoints.Add(point);
                }


            }

            foreach (var item in keyPoints)
            {
                
                        DoPointLines(builder, item, keyPoints);
                    
                
            }

            // Points still live and unvisited here lie on closed loops made only of two-edge
            // points. One such point is promoted to a key point, so the walk circles the loop and
            // ends back at it, marking the rest of the loop visited.
            foreach (var point in mPointLookup.Values)
            {
                if (!point.IsBlank && !point.IsAdded)
                {
                    keyPoints.Add(point);
                    DoPointLines(builder, point, keyPoints);


                }
            }
        }


        /// <summary>
        /// Breadth-first search from startFrom over all transitions, trimmed ones included; returns
        /// the first transition found whose far end is endIn, or null if endIn is unreachable. It
        /// overwrites mLinePoints and both frontier lists.
        /// </summary>
        GraphTrasition GetEdge(GraphPoint startFrom, GraphPoint endIn)
        {
            var result = mLinePoints;
            result.Clear();
            ClearFrontier();
            AddToFrontier(startFrom);
            result.Add(startFrom);
            SwapFrontier();
            while (mFrontier.Count > 0)
            {
                for (int i = 0; i < mFrontier.Count; i++)
                {
                    var item = mFrontier[i];
                    foreach (var edge in item.Connected)
                    {
                        var p = edge.From;
                        if (p == item)
                            p = edge.To;

                        if (p == endIn)
                        {
                            return edge;
                        }
                        else if (!result.Contains(p))
                        {
                            result.Add(p);
                            AddToFrontier(p);
                        }
                    }
                }
                SwapFrontier();
            }
            return null;
        }


        /// <summary>
        /// Multi-source breadth-first search from every boundary point that sets
        /// IsConnectedToEndPoint on each point reachable through any transition, live or trimmed,
        /// using mLinePoints as the visited set.
        /// </summary>
        void MarkConnectedEndPoints()
        {
            {
                var result = mLinePoints;
                result.Clear();
                ClearFrontier();

                foreach (var item in mPointLookup.Values)
                {
                    if (item.IsEndPoint)
                    {
                        AddToFrontier(item);
                        item.IsConnectedToEndPoint = true;
                        result.Add(item);
                    }
                }

                SwapFrontier();
                while (mFrontier.Count > 0)
                {
                    for (int i = 0; i < mFrontier.Count; i++)
                    {
                        var item = mFrontier[i];
                        foreach (var edge in item.Connected)
                        {

                            var p = edge.From;
                            if (p == item)
                                p = edge.To;

                            if (!result.Contains(p))
                            {
                                p.IsConnectedToEndPoint = true;
                                result.Add(p);
                                AddToFrontier(p);
                            }
                        }
                    }
                    SwapFrontier();
                }
            }
        }







        /// <summary>
        /// Squared distances order sites the same as true distances; only a strictly smaller value
        /// replaces the current site, so on a tie the first site checked is kept.
        /// </summary>
        void CheckMin(ref double minDist, ref VoronoiSite current, IndexedDoubleVector2 point, VoronoiSite check)
        {
            var dist = (new DoubleVector2(check.X, check.Y) - point.Vector).sqrMagnitude;
            if (dist < minDist)
            {
                minDist = dist;
                current = check;
            }
        }

        /// <summary>
        /// Thickens each path as an open polyline with round joins and caps, with size converted
        /// into Clipper's integer space as the offset delta. The Original check rejects skeletons
        /// from older CreateSkeleton calls, whose indices would address a different mPoints.
        /// </summary>
        public List<ContourList<IndexedDoubleVector2>> ComposeSkeleton(Skeleton skeleton, double size)
        {
            if (mCurrent != skeleton.Original)
                throw new Exception("skeleton cannot be composed because a newer skeleton has been created");

            var offset = CommonInstances.ClipperOffset;

            offset.Clear();

            for (int i = 0; i < skeleton.Paths.Count; i++)
            {
                var item = skeleton.Paths[i];


                // Each path is added separately to the shared ClipperOffset, which was emptied
                // above.
                offset.AddPathEnumerable(skeleton.Paths[i].Select((x) => CommonMethods.IntPointFromIndexedDoubleVector2(x)), JoinType.jtRound, EndType.etOpenRound);

                // Records how far each skeleton point sits from its graph point, so
                // ModifyContourIndices can compare outline points with sites in graph coordinates;
                // points with a negative index are skipped.
                for (int j = 0; j < item.Count; j++)
                {
                    var point = item[j];

                    var currentIndex = point.Index.Index;
                    if (currentIndex >= 0)
                    {
                        var current = mPoints[currentIndex];

                        current.Translation = point.Vector - new DoubleVector2(current.X, current.Y);
                    }
                }
            }
            // The offset result lands in the reused PolyTree mSolution, which is then flattened
            // into pooled contour lists and re-indexed.
            offset.Execute(ref mSolution, CommonMethods.DoubleToClipperSpace(size), null, false);
            var result = CommonInstances.IndexedVectorContourPool.ContourPool.Get();
            TraverseTreeContour(mSolution, null, result);
            ModifyContourIndices(result);

            return result;
        }

        /// <summary>
        /// Flattens the tree depth-first. Each child of the node is an outer contour with the given
        /// parent, and each of that child's children is a hole parented to it. Outer contours
        /// nested inside a hole are reached by recursing with the hole as parent.
        /// </summary>
        void TraverseTreeContour(PolyNode tree, ContourList<IndexedDoubleVector2> parent, List<ContourList<IndexedDoubleVector2>> addTo)
        {
            for (int i = 0; i < tree.ChildCount; i++)
            {
                var child = tree.Childs[i];
                var polygon = child.Contour;
                var addedContour = AddContour(polygon, parent, false, addTo);

                for (int j = 0; j < child.ChildCount; j++)
                {
                    var childHole = child.Childs[j];

                    var childHolePolygon = childHole.Contour;

                    var addedHoleContour = AddContour(childHolePolygon, addedContour, true, addTo);

                    TraverseTreeContour(childHole, addedHoleContour, addTo);

                }
            }


        }

        /// <summary>
        /// Converts Clipper's integer points back to doubles, keeping each point's Z as its index.
        /// Parent is emptied first so the contour ends up with at most the one parent given here.
        /// </summary>
        ContourList<IndexedDoubleVector2> AddContour(List<IntPoint> toAdd, ContourList<IndexedDoubleVector2> parent, bool isHole, List<ContourList<IndexedDoubleVector2>> addTo)
        {
            var contour = CommonInstances.IndexedVectorContourPool.ListPool.Get();

            for (int j = 0; j < toAdd.Count; j++)
            {
                contour.Add(new IndexedDoubleVector2(CommonMethods.IntPointToDoubleVector2(toAdd[j]), toAdd[j].Z));
            }
            contour.IsHole = isHole;
            contour.Parent.Clear();
            if (parent != null)
                contour.Parent.Add(parent);

            addTo.Add(contour);


            return contour;

        }


        /// <summary>
        /// Replaces the graph-point index on each outline point with the contour and index of the
        /// nearest site on either side of any transition, live or trimmed, touching that graph
        /// point. The point is shifted back by Translation for the comparison and then restored, so
        /// only the index changes. For example, with Translation (2, 0), a point at (10, 5) is
        /// compared as (8, 5) and kept at (10, 5). If no site is found, the index becomes (-1, -1).
        /// </summary>
        public void ModifyContourIndices(List<ContourList<IndexedDoubleVector2>> points)
        {

            for (int i = 0; i < points.Count; i++)
            {
                var item = points[i];
                for (int j = 0; j < item.Count; j++)
                {
                    var point = item[j];

                    var currentIndex = point.Index.Index;
                    if (currentIndex >= 0)
                    {
                        var current = mPoints[currentIndex];

                        point.Vector -= current.Translation;

                        VoronoiSite site = null;
                        var dist = double.MaxValue;

                        foreach (var edge in current.Connected)
                        {
                            CheckMin(ref dist, ref site, point, edge.Edge.Left);
                            CheckMin(ref dist, ref site, point, edge.Edge.Right);
                        }

                        int contour = -1;
                        int index = -1;

                        if (site != null)
                        {
                            contour = site.Contour;
                            index = site.Index;
                        }

                        point.Index = new ZType(contour, index);

                        point.Vector += current.Translation;


                        item[j] = point;
                    }

                }
            }
        }


        /// <summary>
        /// Resets all graph state and declares only edges whose Type equals edgeType.
        /// </summary>
        void TakeVoronoiDiagram(VoronoiDiagramData diagram, int edgeType)
        {
            Clear();
            foreach (var item in diagram.Edges)
            {
                if (item.Type == edgeType)
                    DeclareEdge(item);
            }
        }



        /// <summary>
        /// Builds the graph, prunes it, walks it into paths and keeps the result in mCurrent for
        /// ComposeSkeleton's check.
        /// </summary>
        public Skeleton CreateSkeleton(VoronoiDiagramData diagram, int edgeType, bool addSingularPoints)
        {
            TakeVoronoiDiagram(diagram, edgeType);


            ClearFrontier();

            // Loose ends on the clamp boundary are not seeded, so a branch ending there is not
            // pruned from that end.
            foreach (var item in mPointLookup.Values)
            {
                if (item.IsFree && !item.IsEndPoint)
                {
                    AddToFrontier(item);
                }

            }
            SwapFrontier();

            // Each round trims at most one edge per frontier point, so a dangling chain of n edges
            // takes up to n rounds to shrink back to its junction.
            while (mFrontier.Count > 0)
            {
                for (int i = 0; i < mFrontier.Count; i++)
                {
                    var point = mFrontier[i];
                    RemoveEdge(point);
                }
                SwapFrontier();
            }




            var builder = new Skeleton.Builder();
            CreateLines(builder);

            if (addSingularPoints)
            {
                foreach (var item in mPointLookup.Values)
                {
                    if (item.AddBlank)
                    {
                        builder.StartPath();
                        builder.AddPoint(IndexedVectorFromPoint(item));
                        builder.EndPath();
                    }

                }
            }

            mCurrent = builder.Build(null);

            return mCurrent;


        }


    }
}
