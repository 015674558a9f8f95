// Stands in for LibTessDotNet (speps' C# port of the GLU tessellator, the project's double build
// with Elements as a list and an enumerable AddContour). Written from the callers in 004_Assets:
// it resolves the contours by winding rule (handed on to Clipper2's union) and gives back either
// the boundary contours (inside on the left: outer contours counter-clockwise, holes clockwise)
// or counter-clockwise triangles. Output vertices keep the Data of the input vertex at the same
// place; a vertex made where edges cross gets its Data from the CombineCallback (or null).
// The delegates and enums are the project's fragment in 004_Assets/src/LibTessDotNet.
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace LibTessDotNet
{
    public struct Vec3
    {
        public double X, Y, Z;

        public Vec3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    public struct ContourVertex
    {
        public Vec3 Position;
        public object Data;

        public ContourVertex(Vec3 position, object data)
        {
            Position = position;
            Data = data;
        }

        public override string ToString() { return Position + " " + Data; }
    }

    /// <summary>
    /// The pool named by the fragment's Pooled&lt;T&gt;; this tessellator pools nothing.
    /// </summary>
    public interface IPool
    {
    }

    public class Tess
    {
        private readonly List<List<ContourVertex>> mContours = new List<List<ContourVertex>>();
        private readonly List<ContourVertex> mVertices = new List<ContourVertex>();
        private readonly Dictionary<C2.Point64, int> mVertexIndex = new Dictionary<C2.Point64, int>();
        private double mScale;

        /// <summary>
        /// Triangles: three vertex indices each. Boundary contours: a (start, count) pair each.
        /// </summary>
        public List<int> Elements { get; private set; }
        public int ElementCount { get; private set; }
        public ContourVertex[] Vertices { get; private set; }
        public int VertexCount { get { return Vertices == null ? 0 : Vertices.Length; } }

        public Tess()
        {
            Elements = new List<int>();
        }

        public void AddContour(IList<ContourVertex> vertices, ContourOrientation forceOrientation = ContourOrientation.Original)
        {
            AddContourEnumerable(vertices, forceOrientation);
        }

        public void AddContourEnumerable(IEnumerable<ContourVertex> vertices, ContourOrientation forceOrientation = ContourOrientation.Original)
        {
            var contour = new List<ContourVertex>(vertices);
            if (contour.Count == 0)
            {
                return;
            }
            double area = SignedArea(contour);
            bool reverse = forceOrientation == ContourOrientation.Reverse
                || (forceOrientation == ContourOrientation.Clockwise && area > 0)
                || (forceOrientation == ContourOrientation.CounterClockwise && area < 0);
            if (reverse)
            {
                contour.Reverse();
            }
            mContours.Add(contour);
        }

        private static double SignedArea(List<ContourVertex> contour)
        {
            double area = 0;
            for (int i = 0; i < contour.Count; i++)
            {
                var a = contour[i].Position;
                var b = contour[(i + 1) % contour.Count].Position;
                area += a.X * b.Y - b.X * a.Y;
            }
            return area / 2;
        }

        /// <summary>
        /// Only polySize 3 is made for polygons. edgeVertexTouch is part of the project's signature
        /// (its only caller passes null); a vertex lying on an edge keeps its own Data here.
        /// </summary>
        public void Tessellate(WindingRule windingRule, ElementType elementType, int polySize = 3,
            CombineCallback combineCallback = null, EdgeVertexTouchCallback edgeVertexTouch = null)
        {
            if (elementType == ElementType.Polygons && polySize != 3)
            {
                throw new NotSupportedException("Tess: only triangles are made (polySize 3)");
            }
            Elements.Clear();
            mVertices.Clear();
            mVertexIndex.Clear();

            mScale = ChooseScale();
            var input = new Dictionary<C2.Point64, ContourVertex>();
            var edges = new List<KeyValuePair<ContourVertex, ContourVertex>>();
            var clipper = new C2.Clipper64();
            clipper.PreserveCollinear = true;
            foreach (var contour in mContours)
            {
                var path = new C2.Path64(contour.Count);
                for (int i = 0; i < contour.Count; i++)
                {
                    var p = ToPoint(contour[i].Position);
                    if (!input.ContainsKey(p))
                    {
                        input.Add(p, contour[i]);
                    }
                    path.Add(p);
                    edges.Add(new KeyValuePair<ContourVertex, ContourVertex>(contour[i], contour[(i + 1) % contour.Count]));
                }
                clipper.AddSubject(path);
            }
            var tree = new C2.PolyTree64();
            clipper.Execute(C2.ClipType.Union, ToFillRule(windingRule), tree);

            Func<C2.Point64, int> vertexOf = p => VertexOf(p, input, edges, combineCallback);
            if (elementType == ElementType.BoundaryContours)
            {
                WriteBoundaries(tree, p => MakeVertex(p, input, edges, combineCallback));
                ElementCount = Elements.Count / 2;
            }
            else
            {
                WriteTriangles(tree, vertexOf);
                ElementCount = Elements.Count / 3;
            }
            Vertices = mVertices.ToArray();
        }

        private static C2.FillRule ToFillRule(WindingRule windingRule)
        {
            switch (windingRule)
            {
                case WindingRule.EvenOdd: return C2.FillRule.EvenOdd;
                case WindingRule.NonZero: return C2.FillRule.NonZero;
                case WindingRule.Positive: return C2.FillRule.Positive;
                case WindingRule.Negative: return C2.FillRule.Negative;
                default: throw new NotSupportedException("Tess: winding rule " + windingRule);
            }
        }

        /// <summary>
        /// A power of two that puts the largest coordinate near 2^29, so the integer geometry
        /// tests of the triangulation stay exact in 64 bits.
        /// </summary>
        private double ChooseScale()
        {
            double max = 0;
            foreach (var contour in mContours)
            {
                foreach (var v in contour)
                {
                    max = Math.Max(max, Math.Max(Math.Abs(v.Position.X), Math.Abs(v.Position.Y)));
                }
            }
            if (max == 0)
            {
                return 1;
            }
            return Math.Pow(2, Math.Floor(29 - Math.Log(max, 2)));
        }

        private C2.Point64 ToPoint(Vec3 v)
        {
            return new C2.Point64((long)Math.Round(v.X * mScale), (long)Math.Round(v.Y * mScale));
        }

        /// <summary>
        /// The triangles share one vertex per place.
        /// </summary>
        private int VertexOf(C2.Point64 p, Dictionary<C2.Point64, ContourVertex> input,
            List<KeyValuePair<ContourVertex, ContourVertex>> edges, CombineCallback combineCallback)
        {
            int index;
            if (!mVertexIndex.TryGetValue(p, out index))
            {
                index = mVertices.Count;
                mVertices.Add(MakeVertex(p, input, edges, combineCallback));
                mVertexIndex.Add(p, index);
            }
            return index;
        }

        private ContourVertex MakeVertex(C2.Point64 p, Dictionary<C2.Point64, ContourVertex> input,
            List<KeyValuePair<ContourVertex, ContourVertex>> edges, CombineCallback combineCallback)
        {
            ContourVertex vertex;
            if (!input.TryGetValue(p, out vertex))
            {
                vertex = new ContourVertex(new Vec3(p.X / mScale, p.Y / mScale, 0), null);
                if (combineCallback != null)
                {
                    vertex.Data = Combine(vertex.Position, edges, combineCallback);
                }
            }
            return vertex;
        }

        /// <summary>
        /// A new vertex lies where two input edges cross: the two edges nearest to it give the
        /// four source vertices, weighted by how close the vertex is to each end of its edge.
        /// </summary>
        private static object Combine(Vec3 position, List<KeyValuePair<ContourVertex, ContourVertex>> edges, CombineCallback combineCallback)
        {
            int first = -1, second = -1;
            double firstDistance = double.MaxValue, secondDistance = double.MaxValue;
            var t = new double[edges.Count];
            for (int i = 0; i < edges.Count; i++)
            {
                var a = edges[i].Key.Position;
                var b = edges[i].Value.Position;
                double abx = b.X - a.X, aby = b.Y - a.Y;
                double lengthSq = abx * abx + aby * aby;
                t[i] = lengthSq > 0 ? Math.Max(0, Math.Min(1, ((position.X - a.X) * abx + (position.Y - a.Y) * aby) / lengthSq)) : 0;
                double dx = a.X + abx * t[i] - position.X, dy = a.Y + aby * t[i] - position.Y;
                double d = dx * dx + dy * dy;
                if (d < firstDistance)
                {
                    second = first;
                    secondDistance = firstDistance;
                    first = i;
                    firstDistance = d;
                }
                else if (d < secondDistance)
                {
                    second = i;
                    secondDistance = d;
                }
            }
            if (second < 0)
            {
                second = first;
            }
            var data = new object[]
            {
                edges[first].Key.Data, edges[first].Value.Data, edges[second].Key.Data, edges[second].Value.Data
            };
            var weights = new double[]
            {
                (1 - t[first]) / 2, t[first] / 2, (1 - t[second]) / 2, t[second] / 2
            };
            return combineCallback(position, data, weights);
        }

        private void WriteBoundaries(C2.PolyPathBase node, Func<C2.Point64, ContourVertex> vertexOf)
        {
            foreach (C2.PolyPath64 child in node)
            {
                var path = child.Polygon;
                // Inside on the left: outer contours counter-clockwise, holes clockwise.
                bool reverse = C2.Clipper.IsPositive(path) == child.IsHole;
                Elements.Add(mVertices.Count);
                Elements.Add(path.Count);
                for (int i = 0; i < path.Count; i++)
                {
                    var p = path[reverse ? path.Count - 1 - i : i];
                    // Each boundary gets its own run of vertices.
                    mVertices.Add(vertexOf(p));
                }
                WriteBoundaries(child, vertexOf);
            }
        }

        private void WriteTriangles(C2.PolyPathBase node, Func<C2.Point64, int> vertexOf)
        {
            foreach (C2.PolyPath64 outer in node)
            {
                var rings = new List<C2.Path64> { outer.Polygon };
                foreach (C2.PolyPath64 hole in outer)
                {
                    rings.Add(hole.Polygon);
                }
                EarClipper.Triangulate(rings, Elements, vertexOf);
                foreach (C2.PolyPath64 hole in outer)
                {
                    WriteTriangles(hole, vertexOf);
                }
            }
        }
    }
}
