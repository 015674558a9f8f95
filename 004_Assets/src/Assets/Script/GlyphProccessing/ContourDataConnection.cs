/*
 * Builds lines that each join a vertex of a From contour to a vertex of the paired To contour,
 * then uses them to emit mesh positions and triangle indices for an outline moved along those
 * lines by an offset. The constructor fills mLines through the Connect callback, sets and smooths
 * each line's Factor, and caches four triangle index lists built with base index 0. Later calls
 * read that cached state: WriteOffsetVertices or WriteOriginal emit positions, WriteTransition
 * copies one cached list shifted by a base index, and WriteOffsetFill emits cap triangles,
 * retessellating the moved outline when the offset is not zero.
 */
using Assets.Script.Common;
using Assets.Script.GlyphProccessing.ContourConnector;
using LibTessDotNet;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.GlyphProccessing
{
    class ContourDataConnection
    {
        /// <summary>
        /// Cached index lists, one per transition case, all written with base index 0 in the
        /// constructor; WriteTransition adds the caller's base when copying them out.
        /// </summary>
        private List<int> mTrivialTransition = new List<int>();
        private List<int> mFromTransition = new List<int>();
        private List<int> mToTransition = new List<int>();
        private List<int> mFromToTransition = new List<int>();
        /// <summary>
        /// Fill triangles of the moved outline, rebuilt by every TessalteOffset call, so they match
        /// only the most recent offset.
        /// </summary>
        private List<int> mOffsetTessalation = new List<int>();

        /// <summary>
        /// Lines over all contours; offset vertices are numbered 0 to mLinesTotalCount - 1, so this
        /// is also the size of one offset vertex ring.
        /// </summary>
        int mLinesTotalCount;
        IndexedContourData From;
        IndexedContourData To;
        /// <summary>
        /// Vertex totals for each side; mFromVertexCount is where the second ring starts in the
        /// trivial and From transitions.
        /// </summary>
        int mFromVertexCount;
        int mToVertexCount;

        /// <summary>
        /// Pairs an index with a flag telling whether it refers to the From side.
        /// </summary>
        struct ConnectionIndex
        {
            public int Index;
            public bool IsFrom;

            public ConnectionIndex(int index, bool isFrom)
            {
                Index = index;
                IsFrom = isFrom;
            }
        }

        /// <summary>
        /// One connecting line from a From-side point to a To-side point, kept as start, unit
        /// direction and length. Example: from (0,0) to (3,4) gives Limit 5 and Direction (0.6,
        /// 0.8); with normal (0,1) the dot is 0.8, so Factor is 1.25.
        /// </summary>
        class OffsetLine
        {
            double Limit;
            DoubleVector2 Direction;
            DoubleVector2 From;

            public OffsetLine(int fromIndex, int toIndex, int offsetIndex, DoubleVector2 from, DoubleVector2 to, DoubleVector2 normal)
            {
                FromIndex = fromIndex;
                ToIndex = toIndex;
                From = from;
                OffsetIndex = offsetIndex;
                var direction = to - from;
                Limit = direction.magnitude;
                Direction = direction.normalized;
                // Dividing by the cosine between normal and line turns a distance measured along
                // the normal into a distance along the line; MakeLineFactors and SmoothFactors
                // later replace this value.
                Factor = 1 / DoubleVector2.Dot(normal, Direction);
            }

            public int FromIndex { get; private set; }
            public int ToIndex { get; private set; }
            public int OffsetIndex { get; private set; }

            public double Factor { get; set; }

            /// <summary>
            /// The far end of the line, which is the To-side point.
            /// </summary>
            public DoubleVector2 LimitVector()
            {
                return From + (Direction * Limit);
            }

            /// <summary>
            /// Moves offset * Factor along the line, capped at its length: with the example above,
            /// DoVector(2) travels 2.5 and returns (1.5, 2), while DoVector(10) stops at (3, 4);
            /// negative values are not capped.
            /// </summary>
            public DoubleVector2 DoVector(double offset)
            {
                offset = Math.Min(offset * Factor, Limit);
                return From + (Direction * offset);
            }

            /// <summary>
            /// Places the point by fraction of the line: 0 gives the From point, 1 the To point,
            /// 0.5 the middle; nothing clamps values outside 0 to 1.
            /// </summary>
            public DoubleVector2 DoBlend(double blend)
            {
                var magnitude = Limit * blend;
                return From + (Direction * magnitude);
            }
        }

        struct ConnectionType
        {
            public bool IsStrip;
            public int startIndex;
            public int count;
        }

        /// <summary>
        /// One list of lines per contour pair, in the order the connector reported them; the
        /// methods below treat each list as a closed loop.
        /// </summary>
        List<List<OffsetLine>> mLines = new List<List<OffsetLine>>();

        public ContourDataConnection(IndexedContourData from, IndexedContourData to)
        {
            From = from;
            To = to;
            // Contours are paired by position, so both sides need the same count; a mismatch
            // throws before any lines are built.
            if (from.AllItems.Count != to.AllItems.Count)
            {
                throw new ArgumentException("contour count is not equal");
            }
            mFromVertexCount = from.TotalVertexCount();
            mToVertexCount = to.TotalVertexCount();
            mLinesTotalCount = 0;
            for (int i = 0; i < from.AllItems.Count; ++i)
            {
                // A fresh list must exist before ConnectContours runs, because Connect appends to
                // the last list in mLines.
                mLines.Add(new List<OffsetLine>());
                CommonInstances.ContourConnector.ConnectContours(from.AllItems[i], to.AllItems[i], Connect);
                // Updated only after the contour finishes, so during Connect it still holds the
                // lines of earlier contours and serves as this contour's first offset index.
                mLinesTotalCount += mLines[mLines.Count - 1].Count;
            }
            MakeLineFactors();
            SmoothFactors();
            WriteTrivialTransition(mTrivialTransition, 0);
            WriteFromTransition(mFromTransition, 0);
            WriteToTransition(mToTransition, 0);
            WriteFromToTransition(mFromToTransition, 0);
        }

        /// <summary>
        /// Case where both offsets are zero: joins two copies of the From vertices, the second
        /// mFromVertexCount after the first, with two triangles per edge. Vertex f pairs with f +
        /// 1, wrapping to 0, so with 10 From vertices the edge from 3 to 0 of a 4-vertex contour
        /// yields (13, 3, 0) and (10, 13, 0).
        /// </summary>
        public void WriteTrivialTransition(List<int> indices, int baseIndex)
        {
            int startBase = baseIndex;
            for (int i = 0; i < From.AllItems.Count; ++i)
            {
                var from = From.AllItems[i];
                for (int f = 0; f < from.Count; ++f)
                {
                    var leftFrom = startBase + f;
                    var rightFrom = startBase + ((f + 1) % from.Count);

                    var leftOffset = leftFrom + mFromVertexCount;
                    var rightOffset = rightFrom + mFromVertexCount;

                    indices.Add(leftOffset);
                    indices.Add(leftFrom);
                    indices.Add(rightFrom);

                    indices.Add(rightOffset);
                    indices.Add(leftOffset);
                    indices.Add(rightFrom);
                }
                // From vertices are taken as numbered contour after contour, each block following
                // the previous one.
                startBase += from.Count;
            }
        }

        /// <summary>
        /// Case where only the From offset is zero: stitches original From vertices, at baseIndex +
        /// FromIndex, to the offset ring at baseIndex + mFromVertexCount + OffsetIndex, walking
        /// each contour as a loop that starts with the pair (last, first).
        /// </summary>
        public void WriteFromTransition(List<int> indices, int baseIndex)
        {
            var offsetBase = baseIndex + mFromVertexCount;
            for (int l = 0; l < mLines.Count; ++l)
            {
                var lines = mLines[l];
                // Each contour needs at least one line, since the walk begins with the last one.
                var lastLine = lines[lines.Count - 1];
                for (int i = 0; i < lines.Count; ++i)
                {
                    var line = lines[i];
                    // Lines leaving the same From vertex fan out from it, so one triangle fills
                    // the gap; otherwise two From and two offset vertices form a quad split into
                    // two triangles.
                    if (line.FromIndex == lastLine.FromIndex)
                    {
                        indices.Add(baseIndex + line.FromIndex);
                        indices.Add(offsetBase + line.OffsetIndex);
                        indices.Add(offsetBase + lastLine.OffsetIndex);
                    }
                    else
                    {
                        indices.Add(baseIndex + lastLine.FromIndex);
                        indices.Add(offsetBase + line.OffsetIndex);
                        indices.Add(offsetBase + lastLine.OffsetIndex);

                        indices.Add(baseIndex + lastLine.FromIndex);
                        indices.Add(baseIndex + line.FromIndex);
                        indices.Add(offsetBase + line.OffsetIndex);
                    }

                    lastLine = line;
                }
            }
        }

        /// <summary>
        /// Case where only the To offset is zero: the offset ring comes first at baseIndex +
        /// OffsetIndex, the second ring starts at baseIndex + mLinesTotalCount and is addressed by
        /// FromIndex; triangles are chosen as in WriteFromTransition.
        /// </summary>
        public void WriteToTransition(List<int> indices, int baseIndex)
        {
            var offsetBase = baseIndex + mLinesTotalCount;
            for (int l = 0; l < mLines.Count; ++l)
            {
                var lines = mLines[l];
                var lastLine = lines[lines.Count - 1];
                for (int i = 0; i < lines.Count; ++i)
                {
                    var line = lines[i];
                    if (line.FromIndex == lastLine.FromIndex)
                    {
                        indices.Add(baseIndex + lastLine.OffsetIndex);
                        indices.Add(baseIndex + line.OffsetIndex);
                        indices.Add(offsetBase + line.FromIndex);
                    }
                    else
                    {
                        indices.Add(baseIndex + lastLine.OffsetIndex);
                        indices.Add(baseIndex + line.OffsetIndex);
                        indices.Add(offsetBase + lastLine.FromIndex);

                        indices.Add(baseIndex + line.OffsetIndex);
                        indices.Add(offsetBase + line.FromIndex);
                        indices.Add(offsetBase + lastLine.FromIndex);
                    }

                    lastLine = line;
                }
            }
        }

        public void WriteFromToTransition(List<int> indices, int baseIndex)
        {
            var offsetBase = baseIndex + mLinesTotalCount;
            for (int l = 0; l < mLines.Count; ++l)
            {
                var lines = mLines[l];
                var lastLine = lines[lines.Count - 1];
                for (int i = 0; i < lines.Count; ++i)
                {
                    var line = lines[i];
                    indices.Add(offsetBase + lastLine.OffsetIndex);
                    indices.Add(baseIndex + line.OffsetIndex);
                    indices.Add(baseIndex + lastLine.OffsetIndex);

                    indices.Add(offsetBase + lastLine.OffsetIndex);
                    indices.Add(offsetBase + line.OffsetIndex);
                    indices.Add(baseIndex + line.OffsetIndex);

                    lastLine = line;
                }
            }
        }

        /// <summary>
        /// Picks the cached list by which offsets are exactly zero and appends it shifted by
        /// baseIndex. Example: fromOffset 0 and toOffset 0.2 select the From list; fromOffset 0.3
        /// and toOffset 0.1 select the From-To list, reversed.
        /// </summary>
        public void WriteTransition(List<int> indices, double fromOffset, double toOffset, int baseIndex)
        {
            List<int> indicesToWrite = null;
            bool reverseOrder = false;
            if (fromOffset == 0 && toOffset == 0)
            {
                indicesToWrite = mTrivialTransition;
            }
            else if (fromOffset == 0)
            {
                indicesToWrite = mFromTransition;
            }
            else if (toOffset == 0)
            {
                indicesToWrite = mToTransition;
            }
            else
            {
                indicesToWrite = mFromToTransition;
                // Reversing a triangle list also reverses each triangle's corner order, flipping
                // its winding, so the strip faces the other way.
                reverseOrder = toOffset < fromOffset;
            }

            if (reverseOrder)
            {
                for (int i = indicesToWrite.Count - 1; i >= 0; --i)
                {
                    indices.Add(indicesToWrite[i] + baseIndex);
                }
            }
            else
            {
                for (int i = 0; i < indicesToWrite.Count; ++i)
                {
                    indices.Add(indicesToWrite[i] + baseIndex);
                }
            }
        }

        /// <summary>
        /// Cap triangles: the From tessellation at offset zero, otherwise the outline placed at
        /// -offset, whose indices point into the ring WriteOffsetVertices writes for the same
        /// offset.
        /// </summary>
        public void WriteOffsetFill(List<int> indices, double offset, int baseIndex, bool backface)
        {
            var offsetIndices = From.Tessalation;
            if (offset != 0)
            {
                TessalteOffset(-offset);
                offsetIndices = mOffsetTessalation;
            }
            // Reading the list backwards flips every triangle's winding for a back face.
            if (backface)
            {
                for (int i = offsetIndices.Count - 1; i >= 0; --i)
                {
                    indices.Add(offsetIndices[i] + baseIndex);
                }
            }
            else
            {
                for (int i = 0; i < offsetIndices.Count; ++i)
                {
                    indices.Add(offsetIndices[i] + baseIndex);
                }
            }
        }

        /// <summary>
        /// LibTessDotNet calls this for vertices it creates where edges meet; returning the first
        /// source vertex's data gives the new vertex an existing offset index.
        /// </summary>
        private object CombineCallback(Vec3 position, object[] data, double[] weights)
        {
            return data[0];
        }

        /// <summary>
        /// Adds one contour per line list, each point placed by DoBlend(offset) and tagged with its
        /// OffsetIndex, tessellates with the non-zero rule into triangles, and maps each corner
        /// back to its offset index.
        /// </summary>
        public void TessalteOffset(double offset)
        {
            var tess = new Tess();
            // Shared scratch list, cleared before each contour is filled.
            var Vertices = CommonInstances.mTessList;
            for (int i = 0; i < mLines.Count; ++i)
            {
                Vertices.Clear();
                var lines = mLines[i];
                for (int j = 0; j < lines.Count; ++j)
                {
                    var line = lines[j];
                    var position = line.DoBlend(offset);
                    Vertices.Add(new ContourVertex(new Vec3(position.x, position.y, 0), line.OffsetIndex));
                }
                tess.AddContour(Vertices, ContourOrientation.Original);
            }
            tess.Tessellate(WindingRule.NonZero, ElementType.Polygons, 3, CombineCallback, null);
            if (mOffsetTessalation == null)
            {
                mOffsetTessalation = new List<int>();
            }
            mOffsetTessalation.Clear();
            for (int i = 0; i < tess.Elements.Count; i += 3)
            {
                var p0 = tess.Elements[i];
                var p1 = tess.Elements[i + 1];
                var p2 = tess.Elements[i + 2];
                var d0 = tess.Vertices[p0].Data;
                var d1 = tess.Vertices[p1].Data;
                var d2 = tess.Vertices[p2].Data;

                // Triangles with any corner lacking an offset index are dropped; the rest are
                // written in reverse corner order, flipping the winding LibTessDotNet produced.
                if (d0 != null && d1 != null && d2 != null)
                {
                    mOffsetTessalation.Add((int)d2);
                    mOffsetTessalation.Add((int)d1);
                    mOffsetTessalation.Add((int)d0);
                }
            }
        }

        /// <summary>
        /// Writes one position per line, contour by contour, matching the OffsetIndex numbering the
        /// index lists use; at offset zero it writes the original From vertices instead.
        /// </summary>
        public void WriteOffsetVertices(List<Vector3> positions, double offset, Vector3 translate, Quaternion rotate, Vector3 scale)
        {
            if (offset == 0)
            {
                WriteOriginal(positions, translate, rotate, scale);
                return;
            }
            var points = CommonInstances.SmoothList;
            for (int i = 0; i < mLines.Count; ++i)
            {
                var lines = mLines[i];
                points.Clear();
                for (int j = 0; j < lines.Count; ++j)
                {
                    var line = lines[j];
                    // Translate is added before the component-wise scale and rotation comes last,
                    // so translate is in unscaled glyph units.
                    var point = rotate * CommonMethods.MemberwiseMultiply(scale, CommonMethods.DoubleVectorToMeshVector(line.DoBlend(-offset)) + translate);
                    points.Add(point);
                }

                // Each point is pulled toward the mean of its two neighbours on each side,
                // excluding itself, wrapping around the contour.
                for (int j = 0; j < points.Count; ++j)
                {
                    // For j = 0 in a 6-point contour this averages points 4, 5, 1 and 2.
                    int inner0 = j - 2;
                    if (inner0 < 0)
                        inner0 += points.Count;
                    int inner1 = (inner0 + 1) % points.Count;
                    int inner2 = (j + 1) % points.Count;
                    int inner3 = (j + 2) % points.Count;
                    Vector3 innerAverage = (points[inner0] + points[inner1] + points[inner2] + points[inner3]) * 0.25f;
                    // Weight is 0.5 - 0.5 * offset: offset -0.2 gives 0.6, mostly the point;
                    // offset -1 gives the point exactly; offset 1 gives the neighbour mean;
                    // Vector3.Lerp clamps the weight to 0..1.
                    positions.Add(Vector3.Lerp(innerAverage, points[j], 0.5f + 0.5f * (float)(-offset)));
                }
            }
        }

        /// <summary>
        /// Writes every From vertex in contour order with the same transform, mFromVertexCount
        /// positions in all.
        /// </summary>
        public void WriteOriginal(List<Vector3> positions, Vector3 translate, Quaternion rotate, Vector3 scale)
        {
            for (int i = 0; i < From.AllItems.Count; ++i)
            {
                var contour = From.AllItems[i];
                for (int j = 0; j < contour.Count; ++j)
                {
                    var point = rotate * CommonMethods.MemberwiseMultiply(scale, CommonMethods.DoubleVectorToMeshVector(contour[j].Vector) + translate);
                    positions.Add(point);
                }
            }
        }

        /// <summary>
        /// Connector callback adding one line to the pair being connected; whichever side owns the
        /// edge, the line runs from the From point to the To point and takes the From contour's
        /// normal at that point.
        /// </summary>
        private void Connect(int edge, ContourList<IndexedDoubleVector2> edgeContour, bool edgeIsFrom, int vertex, ContourList<IndexedDoubleVector2> vertexContour)
        {
            var latestContour = mLines[mLines.Count - 1];
            // Lines in earlier contours plus lines already in this one, a running number across
            // all contours.
            var offsetIndex = mLinesTotalCount + latestContour.Count;

            int fromIndex;
            int toIndex;
            if (edgeIsFrom)
            {
                fromIndex = From.GetAbsoluteIndex(edgeContour, edge);
                toIndex = To.GetAbsoluteIndex(vertexContour, vertex);
                latestContour.Add(new OffsetLine(fromIndex, toIndex, offsetIndex, edgeContour[edge].Vector, vertexContour[vertex].Vector, edgeContour.Normals[edge]));
            }
            else
            {
                fromIndex = From.GetAbsoluteIndex(vertexContour, vertex);
                toIndex = To.GetAbsoluteIndex(edgeContour, edge);
                latestContour.Add(new OffsetLine(fromIndex, toIndex, offsetIndex, vertexContour[vertex].Vector, edgeContour[edge].Vector, vertexContour.Normals[vertex]));
            }
        }

        public void MakeLineFactors()
        {
            for (int l = 0; l < mLines.Count; ++l)
            {
                var lines = mLines[l];
                bool isPrevious = false;
                for (int i = 0; i < lines.Count; ++i)
                {
                    var nexti = (i + 1) % lines.Count;
                    bool shouldAdd = false;
                    // isPrevious carries a match to the next line so both lines of the pair are
                    // set.
                    if (isPrevious)
                    {
                        shouldAdd = true;
                        isPrevious = false;
                    }
                    if (lines[i].FromIndex == lines[nexti].FromIndex)
                    {
                        shouldAdd = true;
                        isPrevious = true;
                    }
                    if (shouldAdd)
                    {
                        lines[i].Factor = 1;
                    }
                }
                if (isPrevious)
                {
                    lines[0].Factor = 1;
                }
            }
        }

        /// <summary>
        /// Replaces each Factor with the mean of its two loop neighbours, excluding itself,
        /// buffering results so every mean reads unsmoothed values. Example: [1, 2, 3] becomes
        /// [2.5, 2, 1.5]; a single line keeps its own value.
        /// </summary>
        public void SmoothFactors()
        {
            var smoothedFactor = CommonInstances.mDoubleList;
            for (int l = 0; l < mLines.Count; ++l)
            {
                var lines = mLines[l];
                smoothedFactor.Clear();
                var prev = lines.Count - 1;
                for (int i = 0; i < lines.Count; ++i)
                {
                    var next = (i + 1) % lines.Count;
                    var avg = (lines[prev].Factor + lines[next].Factor) / 2;
                    smoothedFactor.Add(avg);
                    prev = i;
                }
                for (int i = 0; i < lines.Count; ++i)
                {
                    lines[i].Factor = smoothedFactor[i];
                }
            }
        }

    }
}
