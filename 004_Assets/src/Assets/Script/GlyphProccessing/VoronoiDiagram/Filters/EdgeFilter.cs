/*
 * Labels the edges of a Voronoi diagram built over contour points; each edge names the two sites
 * it separates by contour and point index. Edges between sites that are not neighbours get an
 * inner or outer Type from the hole flags, parent links and corner tests, and a parallel or margin
 * Tag from the edge normals. A contour with no edge of its expected kind (no outer edge for a
 * hole, no inner edge for a solid) then has the edges between its neighbouring points trimmed and
 * typed to that kind.
 */
using Assets.Script.Common;
using System;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram.Filters
{
    /// <summary>
    /// Triming contours
    /// </summary>
    class EdgeFilter : AbstractVoronoiDiagramFilter
    {
        /// <summary>
        /// Returns true when i and j are the same index or consecutive indices on a closed contour
        /// of count points; with count 5, the pair 4 and 0 counts as adjacent.
        /// </summary>
        private bool IsAdjacentEdge(int count, int i, int j)
        {
            if (i == j)
            {
                return true;
            }
            if ((i + 1) % count == j)
            {
                return true;
            }
            if ((j + 1) % count == i)
            {
                return true;
            }
            return false;
        }

        private bool IsInner(
            ContourList<IndexedDoubleVector2> contour,
            int from, int to)
        {
            DoubleVector2 source = contour[from].Vector;
            DoubleVector2 target = contour[to].Vector;

            int aIndex = from - 1;
            if (aIndex < 0)
            {
                aIndex = contour.Count - 1;
            }

            DoubleVector2 a = contour[aIndex].Vector;
            DoubleVector2 b = contour[(from + 1) % contour.Count].Vector;

            return CommonMethods.IsInside(
                source, a, b, target);
        }

        /// <summary>
        /// Passes CommonMethods.IsInside the vertex at from, its previous and next neighbours
        /// (wrapping at both ends) and the other site's point.
        /// </summary>
        private bool IsInner(
            ContourList<IndexedDoubleVector2> contour,
            int from,
            IndexedDoubleVector2 toPoint)
        {
            DoubleVector2 source = contour[from].Vector;

            int aIndex = from - 1;
            if (aIndex < 0)
            {
                aIndex = contour.Count - 1;
            }

            DoubleVector2 a = contour[aIndex].Vector;
            DoubleVector2 b = contour[(from + 1) % contour.Count].Vector;

            return CommonMethods.IsInside(
                source, a, b, toPoint.Vector);
        }

        /// <summary>
        /// Reads the edge normals at both sites and at the entry before each, wrapping index 0 to
        /// the last entry, and normalises all four. Returns true if any left–right pair has a dot
        /// product (the cosine between them) below ParallelConstant.
        /// </summary>
        private bool CheckParallel(
            IndexedContourData data,
            int leftContour,
            int rightContour,
            int leftIndex,
            int rightIndex)
        {
            // EdgeNormals needs one list per contour of AllItems, indexed like that contour's
            // points.
            List<ContourList<DoubleVector2>> edges = data.EdgeNormals;

            DoubleVector2 normalLeft = edges[leftContour][leftIndex];
            DoubleVector2 normalRight = edges[rightContour][rightIndex];

            leftIndex--;
            rightIndex--;

            if (leftIndex < 0)
            {
                leftIndex = edges[leftContour].Count - 1;
            }
            if (rightIndex < 0)
            {
                rightIndex = edges[rightContour].Count - 1;
            }

            DoubleVector2 normalPrevLeft = edges[leftContour][leftIndex];
            DoubleVector2 normalPrevRight = edges[rightContour][rightIndex];

            DoubleVector2 a = normalLeft.normalized;
            DoubleVector2 b = normalRight.normalized;
            DoubleVector2 c = normalPrevLeft.normalized;
            DoubleVector2 d = normalPrevRight.normalized;

            if (DoubleVector2.Dot(a, b) < GlyphProccessingConfig.ParallelConstant)
            {
                return true;
            }

            if (DoubleVector2.Dot(a, d) < GlyphProccessingConfig.ParallelConstant)
            {
                return true;
            }

            if (DoubleVector2.Dot(c, b) < GlyphProccessingConfig.ParallelConstant)
            {
                return true;
            }

            if (DoubleVector2.Dot(c, d) < GlyphProccessingConfig.ParallelConstant)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Holds the contours lacking an edge of their expected kind; it is rebuilt on each call.
        /// </summary>
        private HashSet<int> mFreeContours = new HashSet<int>();

        HashSet<VoronoiEdge> toRemove = new HashSet<VoronoiEdge>();

        /// <summary>
        /// Indices of contours that touch at least one inner edge; mOuterContour does the same for
        /// outer edges.
        /// </summary>
        HashSet<int> mInnerContour = new HashSet<int>();

        HashSet<int> mOuterContour = new HashSet<int>();

        private void PaintEdge(HashSet<int> contour, int index1, int index2)
        {
            contour.Add(index1);
            contour.Add(index2);
        }

        public override void FilterDiagram(
            IndexedContourData data,
            VoronoiDiagramData diagram)
        {
            mInnerContour.Clear();
            mOuterContour.Clear();

            List<ContourList<IndexedDoubleVector2>> allData =
                data.AllItems;

            foreach (var pair in diagram.Edges)
            {
                // Edges between a point and itself or its neighbour on the same contour are
                // skipped in this pass. They keep their Type and Tag unless the trimming pass
                // below sets them.
                if (pair.Left.Contour == pair.Right.Contour &&
                    IsAdjacentEdge(allData[pair.Left.Contour].Count,
                    pair.Left.Index,
                    pair.Right.Index))
                {
                    continue;
                }

                // Every edge starts as outer and becomes inner only through one of the cases
                // below.
                int type = VoronoiEdge.EdgeTypeOuter;
                bool parallelEdge;
                bool aHole = allData[pair.Left.Contour].IsHole;

                if (pair.Left.Contour != pair.Right.Contour) 
                {
                    bool bHole = allData[pair.Right.Contour].IsHole;

                    if (aHole && bHole)
                    {
                        // Two holes
                        type = VoronoiEdge.EdgeTypeInner;
                    }
                    else if (aHole || bHole)
                    {
                        // Hole against solid is inner only when the solid is among the hole's
                        // parents.
                        int solidData = aHole ? pair.Right.Contour : pair.Left.Contour;
                        int holeData = aHole ? pair.Left.Contour : pair.Right.Contour;

                        if (allData[holeData].Parent.Contains(allData[solidData]))
                        {
                            type = VoronoiEdge.EdgeTypeInner;
                        }
                    }
                    else if (IsInner(allData[pair.Left.Contour],
                        pair.Left.Index,
                        allData[pair.Right.Contour][pair.Right.Index]) ||
                        IsInner(allData[pair.Right.Contour],
                        pair.Right.Index,
                        allData[pair.Left.Contour][pair.Left.Index]))
                    {
                        // Two solids form an inner edge when either site's point lies inside the
                        // corner at the other site.
                        type = VoronoiEdge.EdgeTypeInner;
                    }
                }
                else
                {
                    // Non-adjacent points of one contour use the same corner test in both
                    // directions.
                    if (IsInner(allData[pair.Left.Contour],
                        pair.Left.Index,
                        allData[pair.Right.Contour][pair.Right.Index]) ||
                        IsInner(allData[pair.Right.Contour],
                        pair.Right.Index,
                        allData[pair.Left.Contour][pair.Left.Index]))
                    {
                        type = VoronoiEdge.EdgeTypeInner;
                    }
                }

                parallelEdge = CheckParallel(
                    data,
                    pair.Left.Contour,
                    pair.Right.Contour,
                    pair.Left.Index,
                    pair.Right.Index);

                // Outer edges are always tagged parallel, whatever CheckParallel returned.
                if (type == VoronoiEdge.EdgeTypeOuter)
                {
                    parallelEdge = true;
                    PaintEdge(mOuterContour, pair.Left.Contour, pair.Right.Contour);
                }
                else
                {
                    PaintEdge(mInnerContour, pair.Left.Contour, pair.Right.Contour);
                }

                // Type and Tag are written onto the edge object held by the diagram.
                pair.Type = type;
                pair.Tag = (parallelEdge)? VoronoiEdge.TagParallel : VoronoiEdge.TagMargin;
            }

            mFreeContours.Clear();
            // Example: a solid that appears only in outer edges, or a hole that appears only in
            // inner ones, lands in mFreeContours.
            for (int i = 0; i < allData.Count; i++)
            {
                ContourList<IndexedDoubleVector2> item = allData[i];
                if (item.IsHole)
                {
                    if (!mOuterContour.Contains(i))
                    {
                        mFreeContours.Add(i);
                    }
                }
                else
                {
                    if (!mInnerContour.Contains(i))
                    {
                        mFreeContours.Add(i);
                    }
                }
            }

            if (mFreeContours.Count > 0)
            {
                foreach (var pair in diagram.Edges)
                {
                    // Only edges between neighbouring points of a free contour are changed. They
                    // are marked trimmed, tagged margin and given the kind the contour lacked:
                    // outer for a hole, inner for a solid.
                    if (pair.Left.Contour == pair.Right.Contour &&
                        IsAdjacentEdge(
                        allData[pair.Left.Contour].Count,
                        pair.Left.Index,
                        pair.Right.Index) &&
                        mFreeContours.Contains(pair.Left.Contour))
                    {
                        ContourList<IndexedDoubleVector2> contour = allData[pair.Left.Contour];
                        pair.IsTrimmed = true;
                        pair.Tag = VoronoiEdge.TagMargin;
                        if (contour.IsHole)
                        {
                            pair.Type = VoronoiEdge.EdgeTypeOuter;
                        }
                        else
                        {
                            pair.Type = VoronoiEdge.EdgeTypeInner;
                        }
                    }
                }
            }
        }
    }
}
