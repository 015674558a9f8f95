/*
 * Produces triangle indices and vertex data for a layered mesh built from one IndexedContourData.
 * Side walls join two rings of the same outline, or the outline and a Clipper offset copy of it,
 * and the caps reuse the outline's Tessalation. Index lists assume vertices written ring by ring
 * in the contour order the position methods use, with baseIndex giving where a ring pair starts in
 * the caller's buffer. Offset geometry is built once per offset value and cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ClipperLib;
using LibTessDotNet;

namespace Assets.Script.GlyphProccessing
{
    public class SimplifiedContourDataConnection
    {
        /// <summary>
        /// Cached result for one offset: mPreTransform holds the offset points of all paths end to
        /// end, mPathCounts each path's length, and mFromTo and mToFrom the wall triangles from the
        /// outline to the offset ring and back.
        /// </summary>
        class OffsetConnection
        {
            public List<Vector3> mPreTransform = new List<Vector3>();
            public List<int> mFromTo = new List<int>();
            public List<int> mToFrom = new List<int>();
            public List<int> mPathCounts = new List<int>();
        }

        private int mLinesTotalCount;
        IndexedContourData From;
        IndexedContourData To;
        int mFromVertexCount;
        int mToVertexCount;
        private List<int> mTrivialTransition = new List<int>();
        private Dictionary<double, OffsetConnection> mConnections = new Dictionary<double, OffsetConnection>();
        private List<int> mOffsetTessalation = new List<int>();

        /// <summary>
        /// To is optional; when given, it must have as many contours as From. The zero-offset wall
        /// is precomputed once with base 0.
        /// </summary>
        public SimplifiedContourDataConnection(IndexedContourData from, IndexedContourData to)
        {
            From = from;
            To = to;
            if (to != null && from.AllItems.Count != to.AllItems.Count)
            {
                throw new ArgumentException("contour count is not equal");
            }
            mFromVertexCount = from.TotalVertexCount();
            if (to != null)
            {
                mToVertexCount = to.TotalVertexCount();
            }
            WriteTrivialTransition(mTrivialTransition, 0);
        }

        /// <summary>
        /// Each edge a1→a2 of the first ring is joined to the same edge b1→b2 of a second ring
        /// written right after it, mFromVertexCount vertices later, by two triangles. With a
        /// 4-point contour and mFromVertexCount 4, j = 3 gives a1 3, a2 0, b1 7, b2 4 and triangles
        /// (7,3,0) and (4,7,0).
        /// </summary>
        public void WriteTrivialTransition(List<int> indices, int baseIndex)
        {
            int prevBaseIndex = baseIndex;
            for (int i = 0; i < From.AllItems.Count; i++)
            {
                var contour = From.AllItems[i];
                for (int j = 0; j < contour.Count; j++)
                {
                    int a1 = prevBaseIndex + j;
                    int a2 = prevBaseIndex + ((j + 1) % contour.Count);
                    int b1 = a1 + mFromVertexCount;
                    int b2 = a2 + mFromVertexCount;
                    indices.Add(b1);
                    indices.Add(a1);
                    indices.Add(a2);
                    indices.Add(b2);
                    indices.Add(b1);
                    indices.Add(a2);
                }
                prevBaseIndex += contour.Count;
            }
        }

        /// <summary>
        /// Keyed by the exact double value, so offsets that differ slightly build separate
        /// connections.
        /// </summary>
        private OffsetConnection GetOffsetConnection(double offset)
        {
            OffsetConnection connection;
            if (!mConnections.TryGetValue(offset, out connection))
            {
                connection = CreateOffsetConnection(offset);
                mConnections.Add(offset, connection);
            }
            return connection;
        }

        /// <summary>
        /// Offsets every From contour as a closed polygon with square joins in the shared
        /// ClipperOffset. Result path i is taken as the offset of contour i, so a differing path
        /// count throws. Each offset point's Z.Index names the source point within its contour.
        /// </summary>
        private OffsetConnection CreateOffsetConnection(double offset)
        {
            var clipOffset = CommonInstances.ClipperOffset;
            var clipPath = CommonInstances.mClipperList;
            clipOffset.Clear();
            for (int i = 0; i < From.AllItems.Count; i++)
            {
                var contour = From.AllItems[i];
                clipPath.Clear();
                for (int j = 0; j < contour.Count; j++)
                {
                    clipPath.Add(CommonMethods.IntPointFromIndexedDoubleVector2(contour[j]));
                }
                clipOffset.AddPath(clipPath, JoinType.jtSquare, EndType.etClosedPolygon);
            }
            var result = CommonInstances.mSolutions;
            clipOffset.ExecuteRaw(ref result, CommonMethods.DoubleToClipperSpace(offset));
            var conn = new OffsetConnection();

            if (result.Count != From.AllItems.Count)
            {
                throw new Exception("contour conut not matching");
            }
            for (int i = 0; i < result.Count; i++)
            {
                var path = result[i];
                conn.mPathCounts.Add(path.Count);
                for (int j = 0; j < path.Count; j++)
                {
                    conn.mPreTransform.Add((Vector3)CommonMethods.IntPointToVector2(path[j]));
                }
            }
            // In mFromTo the original vertices come first and the offset ring starts at
            // vertexBaseIndex; mToFrom puts the offset ring first and the originals after
            // mPreTransform.Count. Each offset edge j→j1 forms a triangle with its source point
            // r1, and when r1 and r2 differ a second triangle covers the original edge r1→r2. With
            // 4 original vertices, 6 offset points, j 2 on Z.Index 1 and j1 on 2, mFromTo gets
            // (6,1,7) and (7,1,2) and mToFrom gets (2,3,7) and (3,8,7).
            int vertexBaseIndex = From.TotalVertexCount();
            int absPathIndex = 0;
            int relPathIndex = 0;
            for (int i = 0; i < result.Count; i++)
            {
                var path = result[i];
                for (int j = 0; j < path.Count; j++)
                {
                    int j1 = (j + 1) % path.Count;
                    var r1 = path[j].Z;
                    var r2 = path[j1].Z;
                    conn.mFromTo.Add(vertexBaseIndex + absPathIndex + j);
                    conn.mFromTo.Add(relPathIndex + r1.Index);
                    conn.mFromTo.Add(vertexBaseIndex + absPathIndex + j1);
                    conn.mToFrom.Add(absPathIndex + j);
                    conn.mToFrom.Add(absPathIndex + j1);
                    conn.mToFrom.Add(conn.mPreTransform.Count + relPathIndex + r1.Index);
                    if (r2.Index != r1.Index)
                    {
                        conn.mFromTo.Add(vertexBaseIndex + absPathIndex + j1);
                        conn.mFromTo.Add(relPathIndex + r1.Index);
                        conn.mFromTo.Add(relPathIndex + r2.Index);
                        conn.mToFrom.Add(absPathIndex + j1);
                        conn.mToFrom.Add(conn.mPreTransform.Count + relPathIndex + r2.Index);
                        conn.mToFrom.Add(conn.mPreTransform.Count + relPathIndex + r1.Index);
                    }
                }
                absPathIndex += path.Count;
                // relPathIndex tracks where contour i starts among the original vertices, and
                // absPathIndex where its offset path starts.
                relPathIndex += From.AllItems[i].Count;
            }
            return conn;
        }

        /// <summary>
        /// Picks the wall between two layers: zero to zero uses the plain wall, zero to an offset
        /// uses mFromTo, and an offset back to zero uses mToFrom. Two equal non-zero offsets write
        /// nothing, and two different ones throw.
        /// </summary>
        public void WriteTransition(List<int> indices, double fromOffset, double toOffset, int baseIndex)
        {
            if (fromOffset != 0 && toOffset != 0)
            {
                if (fromOffset != toOffset)
                {
                    throw new Exception("invalid transition");
                }
                return;
            }
            List<int> indicesToWrite;
            if (fromOffset == 0 && toOffset == 0)
                indicesToWrite = mTrivialTransition;
            else if (fromOffset == 0)
                indicesToWrite = GetOffsetConnection(toOffset).mFromTo;
            else
                indicesToWrite = GetOffsetConnection(fromOffset).mToFrom;
            for (int i = 0; i < indicesToWrite.Count; i++)
            {
                indices.Add(indicesToWrite[i] + baseIndex);
            }
            return;
        }

        /// <summary>
        /// At offset zero it copies From.Tessalation, which Tessalte must have filled. Reading
        /// backwards for backface reverses every triple and so flips each triangle: [a,b,c,d,e,f]
        /// becomes [f,e,d,c,b,a].
        /// </summary>
        public void WriteOffsetFill(List<int> indices, double offset, int baseIndex, bool backface)
        {
            var tesselation = From.Tessalation;
            if (offset == 0)
            {
                if (backface)
                {
                    for (int i = tesselation.Count - 1; i >= 0; i--)
                    {
                        indices.Add(tesselation[i] + baseIndex);
                    }
                }
                else
                {
                    for (int i = 0; i < tesselation.Count; i++)
                    {
                        indices.Add(tesselation[i] + baseIndex);
                    }
                }
                return;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        object CombineCallback(Vec3 position, object[] data, double[] weights)
        {
            return data[0];
        }

        /// <summary>
        /// Offset points are scaled per component, rotated, then translated. Outside transitions
        /// the UV is the position's x and y; in transitions UVs run along each path's perimeter at
        /// height textureV.
        /// </summary>
        public void WriteOffsetVertices(List<Vector3> positions, List<Vector2> uvs, double offset, Vector3 translate, Quaternion rotate, Vector3 scale, bool isTransition, float textureV)
        {
            if (offset == 0)
            {
                WriteOriginal(positions, uvs, translate, rotate, scale, isTransition, textureV);
                return;
            }
            var conn = GetOffsetConnection(offset);
            int start = positions.Count;
            for (int i = 0; i < conn.mPreTransform.Count; i++)
            {
                positions.Add(rotate * CommonMethods.MemberwiseMultiply(scale, conn.mPreTransform[i]) + translate);
                if (!isTransition)
                    uvs.Add(positions[positions.Count - 1]);
            }
            if (isTransition)
            {
                foreach (var count in conn.mPathCounts)
                {
                    AddPerimeterUVs(uvs, positions, start, count, textureV);
                    start += count;
                }
            }
        }

        /// <summary>
        /// U is the fraction of the ring's perimeter travelled from its first vertex.
        /// </summary>
        private static void AddPerimeterUVs(List<Vector2> uvs, List<Vector3> positions, int start, int count, float textureV)
        {
            // A unit square gives tot 4 and U 0, 0.25, 0.5, 0.75; the closing edge counts in tot,
            // so U never reaches 1. A zero-length ring gets U 0 throughout.
            float tot = 0;
            for (int j = 0; j < count; j++)
            {
                tot += (positions[start + (j + 1) % count] - positions[start + j]).magnitude;
            }
            float p = 0;
            for (int j = 0; j < count; j++)
            {
                uvs.Add(new Vector2(tot > 0 ? p / tot : 0, textureV));
                p += (positions[start + (j + 1) % count] - positions[start + j]).magnitude;
            }
        }

        /// <summary>
        /// Writes From's points contour by contour in AllItems order, the layout the Tessalation
        /// and wall indices address. Empty contours add nothing.
        /// </summary>
        public void WriteOriginal(List<Vector3> positions, List<Vector2> uvs, Vector3 translate, Quaternion rotate, Vector3 scale, bool isTransition, float textureV)
        {
            for (int i = 0; i < From.AllItems.Count; i++)
            {
                var contour = From.AllItems[i];
                float tot = 0;
                if (contour.Count > 0)
                {
                    var prev = rotate * CommonMethods.MemberwiseMultiply(scale, CommonMethods.DoubleVectorToMeshVector(contour[0].Vector)) + translate;
                    for (int j = 0; j < contour.Count; j++)
                    {
                        var cur = rotate * CommonMethods.MemberwiseMultiply(scale, CommonMethods.DoubleVectorToMeshVector(contour[j].Vector)) + translate;
                        tot += (cur - prev).magnitude;
                        prev = cur;
                        positions.Add(cur);
                        if (!isTransition)
                            uvs.Add(cur);
                    }
                    // Adds the closing edge from the last point back to this contour's first
                    // position, so tot is the full perimeter.
                    tot += (positions[positions.Count - contour.Count] - prev).magnitude;
                    if (isTransition)
                    {
                        // The second pass recomputes the same points so that U is the distance
                        // travelled over tot, starting at 0 for the first point.
                        float p = 0;
                        prev = rotate * CommonMethods.MemberwiseMultiply(scale, CommonMethods.DoubleVectorToMeshVector(contour[0].Vector)) + translate;
                        for (int j = 0; j < contour.Count; j++)
                        {
                            var cur = rotate * CommonMethods.MemberwiseMultiply(scale, CommonMethods.DoubleVectorToMeshVector(contour[j].Vector)) + translate;
                            p += (cur - prev).magnitude / tot;
                            uvs.Add(new Vector2(p, textureV));
                            prev = cur;
                        }
                    }
                }
            }
        }
    }
}
