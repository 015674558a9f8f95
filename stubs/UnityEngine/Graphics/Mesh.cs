// Stand-in for UnityEngine.Mesh: keeps vertices, triangles (per sub-mesh), UVs, normals, colours, tangents
// and blend shapes; RecalculateNormals/RecalculateBounds compute them. Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
}

namespace UnityEngine
{
    public partial class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        readonly Vector4[][] m_UVs = new Vector4[8][];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        List<MeshTopology> m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
        Bounds m_Bounds;

        class BlendShape
        {
            public string Name;
            public List<float> Weights = new List<float>();
            public List<Vector3[]> Deltas = new List<Vector3[]>();
            public List<Vector3[]> Normals = new List<Vector3[]>();
            public List<Vector3[]> Tangents = new List<Vector3[]>();
        }
        readonly List<BlendShape> m_BlendShapes = new List<BlendShape>();

        public Mesh() { name = ""; }

        /// <summary>
        /// Stored only: no limit follows from it, whereas with UInt16 Unity refuses meshes of more
        /// than 65535 vertices.
        /// </summary>
        public Rendering.IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Always true here, also after UploadMeshData(true), after which Unity reports false and
        /// no longer lets the mesh data be read.
        /// </summary>
        public bool isReadable { get { return true; } }

        public int vertexCount { get { return m_Vertices.Length; } }
        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set
            {
                if (value < 0) value = 0;
                while (m_SubMeshes.Count < value) { m_SubMeshes.Add(new int[0]); m_Topologies.Add(MeshTopology.Triangles); }
                while (m_SubMeshes.Count > value) { m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); m_Topologies.RemoveAt(m_Topologies.Count - 1); }
            }
        }
        public Bounds bounds { get { return m_Bounds; } set { m_Bounds = value; } }

        // Per-vertex arrays whose length must match the vertex count (Unity logs an error otherwise).
        bool CheckLength(int length, string what)
        {
            if (length == 0 || length == m_Vertices.Length) return true;
            Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
            return false;
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { SetVertexArray(value ?? new Vector3[0]); }
        }
        void SetVertexArray(Vector3[] v)
        {
            bool grew = v.Length > m_Vertices.Length;
            // Shrinking the vertex array while triangles index past it is an error in Unity.
            if (!grew && m_SubMeshes.Any(s => s.Any(i => i >= v.Length)))
            {
                Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                return;
            }
            m_Vertices = (Vector3[])v.Clone();
            if (m_Normals.Length != 0 && m_Normals.Length != v.Length) Array.Resize(ref m_Normals, v.Length);
            if (m_Tangents.Length != 0 && m_Tangents.Length != v.Length) Array.Resize(ref m_Tangents, v.Length);
            if (m_Colors.Length != 0 && m_Colors.Length != v.Length) Array.Resize(ref m_Colors, v.Length);
            for (int c = 0; c < m_UVs.Length; c++)
                if (m_UVs[c] != null && m_UVs[c].Length != v.Length) Array.Resize(ref m_UVs[c], v.Length);
        }

        public Vector3[] normals { get { return (Vector3[])m_Normals.Clone(); } set { if (CheckLength(value?.Length ?? 0, "normals")) m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public Vector4[] tangents { get { return (Vector4[])m_Tangents.Clone(); } set { if (CheckLength(value?.Length ?? 0, "tangents")) m_Tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; } }
        public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { if (CheckLength(value?.Length ?? 0, "colors")) m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; } }
        public Color32[] colors32
        {
            get { return m_Colors.Select(c => (Color32)c).ToArray(); }
            set { if (CheckLength(value?.Length ?? 0, "colors32")) m_Colors = value != null ? value.Select(c => (Color)c).ToArray() : new Color[0]; }
        }

        Vector2[] GetUV2(int channel) { var a = m_UVs[channel]; return a == null ? new Vector2[0] : a.Select(v => new Vector2(v.x, v.y)).ToArray(); }
        void SetUV2(int channel, Vector2[] value)
        {
            if (!CheckLength(value?.Length ?? 0, "uv")) return;
            m_UVs[channel] = value == null || value.Length == 0 ? null : value.Select(v => new Vector4(v.x, v.y, 0f, 0f)).ToArray();
        }
        public Vector2[] uv { get { return GetUV2(0); } set { SetUV2(0, value); } }
        public Vector2[] uv2 { get { return GetUV2(1); } set { SetUV2(1, value); } }
        public Vector2[] uv3 { get { return GetUV2(2); } set { SetUV2(2, value); } }
        public Vector2[] uv4 { get { return GetUV2(3); } set { SetUV2(3, value); } }

        public void SetUVs(int channel, List<Vector2> uvs) { SetUV2(channel, uvs?.ToArray()); }
        public void SetUVs(int channel, Vector2[] uvs) { SetUV2(channel, uvs); }
        public void SetUVs(int channel, List<Vector3> uvs) { if (CheckLength(uvs?.Count ?? 0, "uv")) m_UVs[channel] = uvs == null || uvs.Count == 0 ? null : uvs.Select(v => (Vector4)v).ToArray(); }
        public void SetUVs(int channel, List<Vector4> uvs) { if (CheckLength(uvs?.Count ?? 0, "uv")) m_UVs[channel] = uvs == null || uvs.Count == 0 ? null : uvs.ToArray(); }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(GetUV2(channel)); }
        public void GetUVs(int channel, List<Vector3> uvs) { uvs.Clear(); if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel].Select(v => (Vector3)v)); }
        public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); if (m_UVs[channel] != null) uvs.AddRange(m_UVs[channel]); }

        public void SetVertices(List<Vector3> inVertices) { SetVertexArray(inVertices?.ToArray() ?? new Vector3[0]); }
        public void SetVertices(Vector3[] inVertices) { SetVertexArray(inVertices ?? new Vector3[0]); }
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals?.ToArray(); }
        public void SetNormals(Vector3[] inNormals) { normals = inNormals; }
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> inTangents) { tangents = inTangents?.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors?.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors?.ToArray(); }
        public void SetColors(Color[] inColors) { colors = inColors; }
        public void GetColors(List<Color> colors) { colors.Clear(); colors.AddRange(m_Colors); }

        // ---- indices ----
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_SubMeshes.Count; i++) if (m_Topologies[i] == MeshTopology.Triangles) all.AddRange(m_SubMeshes[i]);
                return all.ToArray();
            }
            set
            {
                m_SubMeshes = new List<int[]>();
                m_Topologies = new List<MeshTopology>();
                m_SubMeshes.Add(new int[0]);
                m_Topologies.Add(MeshTopology.Triangles);
                SetTriangles(value ?? new int[0], 0, true);
            }
        }

        bool CheckIndices(int[] indices, MeshTopology topology)
        {
            if (topology == MeshTopology.Triangles && indices.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in indices)
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + m_Vertices.Length);
                    return false;
                }
            return true;
        }

        public int[] GetTriangles(int submesh) { return submesh >= 0 && submesh < m_SubMeshes.Count ? (int[])m_SubMeshes[submesh].Clone() : new int[0]; }
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
        public MeshTopology GetTopology(int submesh) { return m_Topologies[submesh]; }
        public uint GetIndexCount(int submesh) { return (uint)m_SubMeshes[submesh].Length; }

        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh, true); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) { SetTriangles(triangles.ToArray(), submesh, calculateBounds); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            indices = indices ?? new int[0];
            if (!CheckIndices(indices, topology)) return;
            m_SubMeshes[submesh] = (int[])indices.Clone();
            m_Topologies[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) { SetIndices(indices.ToArray(), topology, submesh, true); }

        // ---- recalculation ----
        /// <summary>Bounds of the vertices (Unity recalculates them when triangles are set, not when vertices are).</summary>
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted normals from the triangles; vertices are not welded (as in Unity).</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                if (m_Topologies[s] != MeshTopology.Triangles) continue;
                int[] t = m_SubMeshes[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
                    Vector3 fn = Vector3.Cross(b - a, c - a);
                    n[t[i]] += fn; n[t[i + 1]] += fn; n[t[i + 2]] += fn;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateTangents()
        {
            var tan = new Vector3[m_Vertices.Length];
            var bit = new Vector3[m_Vertices.Length];
            var uvs = m_UVs[0];
            if (uvs == null || m_Normals.Length != m_Vertices.Length) { m_Tangents = new Vector4[m_Vertices.Length]; return; }
            foreach (var t in m_SubMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int i0 = t[i], i1 = t[i + 1], i2 = t[i + 2];
                    Vector3 e1 = m_Vertices[i1] - m_Vertices[i0], e2 = m_Vertices[i2] - m_Vertices[i0];
                    float s1 = uvs[i1].x - uvs[i0].x, s2 = uvs[i2].x - uvs[i0].x, t1 = uvs[i1].y - uvs[i0].y, t2 = uvs[i2].y - uvs[i0].y;
                    float d = s1 * t2 - s2 * t1;
                    float r = Math.Abs(d) < 1e-12f ? 0f : 1f / d;
                    Vector3 sdir = (e1 * t2 - e2 * t1) * r, tdir = (e2 * s1 - e1 * s2) * r;
                    tan[i0] += sdir; tan[i1] += sdir; tan[i2] += sdir;
                    bit[i0] += tdir; bit[i1] += tdir; bit[i2] += tdir;
                }
            m_Tangents = new Vector4[m_Vertices.Length];
            for (int i = 0; i < m_Vertices.Length; i++)
            {
                Vector3 nn = m_Normals[i];
                Vector3 tt = (tan[i] - nn * Vector3.Dot(nn, tan[i])).normalized;
                float w = Vector3.Dot(Vector3.Cross(nn, tt), bit[i]) < 0f ? -1f : 1f;
                m_Tangents[i] = new Vector4(tt.x, tt.y, tt.z, w);
            }
        }

        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            for (int i = 0; i < m_UVs.Length; i++) m_UVs[i] = null;
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Topologies = new List<MeshTopology> { MeshTopology.Triangles };
            m_BlendShapes.Clear();
            m_Bounds = default(Bounds);
        }

        public void MarkDynamic() { }
        /// <summary>
        /// Empty here, so the mesh stays readable; with markNoLongerReadable true Unity frees the
        /// CPU copy of the data.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// These leave vertices and indices as they are, while Unity's Optimize reorders them for
        /// GPU caching, so index and vertex order can differ from Unity after the call.
        /// </summary>
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }

        public void CombineMeshes(CombineInstance[] combine) { CombineMeshes(combine, true, true); }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) { CombineMeshes(combine, mergeSubMeshes, true); }
        /// <summary>
        /// Only positions, normals and the first UV channel are combined: colours, tangents, the
        /// other UV channels and blend shapes are dropped by the Clear below, and every sub-mesh
        /// becomes Triangles, where Unity carries those vertex attributes over.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uv0 = new List<Vector2>();
            var subs = new List<int[]>(); var merged = new List<int>();
            foreach (var ci in combine)
            {
                if (ci.mesh == null) continue;
                int baseIndex = verts.Count;
                Matrix4x4 m = useMatrices ? ci.transform : Matrix4x4.identity;
                verts.AddRange(ci.mesh.m_Vertices.Select(v => m.MultiplyPoint3x4(v)));
                if (ci.mesh.m_Normals.Length == ci.mesh.m_Vertices.Length) norms.AddRange(ci.mesh.m_Normals.Select(v => m.MultiplyVector(v).normalized));
                else norms.AddRange(new Vector3[ci.mesh.m_Vertices.Length]);
                uv0.AddRange(ci.mesh.uv.Length == ci.mesh.m_Vertices.Length ? ci.mesh.uv : new Vector2[ci.mesh.m_Vertices.Length]);
                int[] tris = ci.mesh.GetTriangles(ci.subMeshIndex).Select(i => i + baseIndex).ToArray();
                if (mergeSubMeshes) merged.AddRange(tris); else subs.Add(tris);
            }
            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            SetUV2(0, uv0.ToArray());
            if (mergeSubMeshes) subs.Add(merged.ToArray());
            m_SubMeshes = subs.Count > 0 ? subs : new List<int[]> { new int[0] };
            m_Topologies = m_SubMeshes.Select(_ => MeshTopology.Triangles).ToList();
            RecalculateBounds();
        }

        // ---- blend shapes ----
        public int blendShapeCount { get { return m_BlendShapes.Count; } }
        public string GetBlendShapeName(int shapeIndex)
        {
            if (shapeIndex < 0 || shapeIndex >= m_BlendShapes.Count) throw new ArgumentOutOfRangeException("shapeIndex");
            return m_BlendShapes[shapeIndex].Name;
        }
        public int GetBlendShapeIndex(string blendShapeName) { return m_BlendShapes.FindIndex(b => b.Name == blendShapeName); }
        public int GetBlendShapeFrameCount(int shapeIndex) { return m_BlendShapes[shapeIndex].Weights.Count; }
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) { return m_BlendShapes[shapeIndex].Weights[frameIndex]; }
        public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            if (deltaVertices == null || deltaVertices.Length != m_Vertices.Length)
                throw new ArgumentException("Mesh.AddBlendShapeFrame: the number of delta vertices must match the vertex count");
            var shape = m_BlendShapes.FirstOrDefault(b => b.Name == shapeName);
            if (shape == null) { shape = new BlendShape { Name = shapeName }; m_BlendShapes.Add(shape); }
            else if (shape.Weights.Count > 0 && frameWeight <= shape.Weights[shape.Weights.Count - 1])
                throw new ArgumentException("Mesh.AddBlendShapeFrame: frame weights must be ascending");
            shape.Weights.Add(frameWeight);
            shape.Deltas.Add((Vector3[])deltaVertices.Clone());
            shape.Normals.Add(deltaNormals != null ? (Vector3[])deltaNormals.Clone() : null);
            shape.Tangents.Add(deltaTangents != null ? (Vector3[])deltaTangents.Clone() : null);
        }
        public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
        {
            var s = m_BlendShapes[shapeIndex];
            if (deltaVertices != null) Array.Copy(s.Deltas[frameIndex], deltaVertices, Math.Min(deltaVertices.Length, s.Deltas[frameIndex].Length));
            if (deltaNormals != null && s.Normals[frameIndex] != null) Array.Copy(s.Normals[frameIndex], deltaNormals, Math.Min(deltaNormals.Length, s.Normals[frameIndex].Length));
            if (deltaTangents != null && s.Tangents[frameIndex] != null) Array.Copy(s.Tangents[frameIndex], deltaTangents, Math.Min(deltaTangents.Length, s.Tangents[frameIndex].Length));
        }
        public void ClearBlendShapes() { m_BlendShapes.Clear(); }

        /// <summary>The vertices with the blend shapes applied at the given weights (0-100, as on SkinnedMeshRenderer).</summary>
        internal Vector3[] BlendedVertices(IList<float> weights)
        {
            var result = (Vector3[])m_Vertices.Clone();
            for (int s = 0; s < m_BlendShapes.Count && s < weights.Count; s++)
            {
                float w = weights[s];
                if (w == 0f) continue;
                var shape = m_BlendShapes[s];
                // Frames are reached at their weights; below the first frame the delta scales from zero.
                int f = 0;
                while (f + 1 < shape.Weights.Count && shape.Weights[f] < w) f++;
                Vector3[] a = f > 0 ? shape.Deltas[f - 1] : null, b = shape.Deltas[f];
                float wa = f > 0 ? shape.Weights[f - 1] : 0f, wb = shape.Weights[f];
                float t = wb != wa ? (w - wa) / (wb - wa) : 1f;
                for (int i = 0; i < result.Length; i++)
                {
                    Vector3 da = a != null ? a[i] : Vector3.zero;
                    result[i] += da + (b[i] - da) * t;
                }
            }
            return result;
        }

        internal Mesh CloneMesh()
        {
            var m = new Mesh();
            m.name = name;
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Tangents = (Vector4[])m_Tangents.Clone();
            m.m_Colors = (Color[])m_Colors.Clone();
            for (int i = 0; i < m_UVs.Length; i++) m.m_UVs[i] = m_UVs[i] != null ? (Vector4[])m_UVs[i].Clone() : null;
            m.m_SubMeshes = m_SubMeshes.Select(s => (int[])s.Clone()).ToList();
            m.m_Topologies = new List<MeshTopology>(m_Topologies);
            m.m_Bounds = m_Bounds;
            m.indexFormat = indexFormat;
            foreach (var b in m_BlendShapes)
                m.m_BlendShapes.Add(new BlendShape { Name = b.Name, Weights = new List<float>(b.Weights), Deltas = new List<Vector3[]>(b.Deltas), Normals = new List<Vector3[]>(b.Normals), Tangents = new List<Vector3[]>(b.Tangents) });
            return m;
        }
    }

    public partial struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }
}
