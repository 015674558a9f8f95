/*
 * Tests for GlyphPipeline.RunPipeline, fed either DejaVuSans 'O' or squares built here. They check
 * which contours are solids or holes, that the cap triangles cover the glyph's signed area, and
 * that InnerContourConnection writes a closed mesh. Square builds the input outlines. Run flattens
 * them into one point array with end indices. Area gives a shoelace signed area, and Edges welds
 * equal positions and counts directed edges for the closure check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Script.Common;
using Assets.Script.GlyphProccessing;
using Typography.OpenFont;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 28: GlyphPipeline.RunPipeline turns a glyph outline into contours and cap triangles, and
    // the returned connection writes the vertices, UVs, walls and caps of a 3D text mesh.
    public class GlyphPipelineTests
    {
        /// <summary>
        /// The corner order (x0,y0), (x0,y1), (x1,y1), (x1,y0) runs clockwise with y up, which
        /// gives a negative Area. For Square(0,0,2,2): (0 - 4 - 4 + 0) / 2 = -4. The pipeline's
        /// output contours come back with solids positive and holes negative.
        /// </summary>
        internal static GlyphPointF[] Square(float x0, float y0, float x1, float y1, bool clockwise = true)
        {
            // TrueType solids run clockwise.
            var points = new[] { new GlyphPointF(x0, y0, true), new GlyphPointF(x0, y1, true), new GlyphPointF(x1, y1, true), new GlyphPointF(x1, y0, true) };
            return clockwise ? points : points.Reverse().ToArray();
        }

        internal static GlyphComposition Run(double verticesPerUnit, params GlyphPointF[][] contours)
        {
            // Each end index is the running point count minus one. For two 4-point squares the
            // ends are 3 and 7.
            var ends = new List<ushort>();
            int count = 0;
            foreach (var c in contours)
                ends.Add((ushort)((count += c.Length) - 1));
            var pipeline = new GlyphPipeline { VerticesPerUnit = verticesPerUnit };
            return pipeline.RunPipeline(contours.SelectMany(c => c).ToArray(), ends.ToArray());
        }

        internal static double Area(IList<IndexedDoubleVector2> c)
        {
            double a = 0;
            for (int i = 0; i < c.Count; i++)
                a += c[i].Vector.x * c[(i + 1) % c.Count].Vector.y - c[(i + 1) % c.Count].Vector.x * c[i].Vector.y;
            return a / 2;
        }

        /// <summary>Directed edges after welding equal positions, with how often each occurs.</summary>
        internal static Dictionary<(int, int), int> Edges(List<Vector3> positions, List<int> triangles)
        {
            var ids = new Dictionary<Vector3, int>();
            // The first occurrence of a position gets the next id, and later equal positions reuse
            // it. This lets coincident vertices from different copies share edges.
            var weld = positions.Select(p => ids.TryGetValue(p, out var id) ? id : ids[p] = ids.Count).ToArray();
            var edges = new Dictionary<(int, int), int>();
            for (int i = 0; i < triangles.Count; i += 3)
                for (int k = 0; k < 3; k++)
                {
                    // Directed edge from each triangle corner to the next, so (a,b) and (b,a) are
                    // counted separately.
                    var e = (weld[triangles[i + k]], weld[triangles[i + (k + 1) % 3]]);
                    edges[e] = edges.TryGetValue(e, out var n) ? n + 1 : 1;
                }
            return edges;
        }

        [Fact]
        public void RunPipelineOnOGivesSolidHoleCapsAndClosedWalls()
        {
            Typeface font;
            using (var stream = File.OpenRead("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"))
                font = new OpenFontReader().Read(stream);
            var glyph = font.GetGlyph(font.GetGlyphIndex('O'));

            // The third argument scales font units by 1 / UnitsPerEm.
            var composition = new GlyphPipeline().RunPipeline(glyph.GlyphPoints, glyph.EndPoints, 1f / font.UnitsPerEm);

            var contours = composition.BaseGlyphContour;
            Assert.Equal(1, contours.SolidCount);
            Assert.Equal(1, contours.HoleCount);
            Assert.True(contours.AllItems[1].IsHole);
            Assert.Contains(contours.AllItems[0], contours.AllItems[1].Parent);
            // Cap triangle indices refer to all contours' points concatenated in AllItems order.
            var all = contours.AllItems.SelectMany(c => c).ToList();
            var caps = contours.Tessalation;
            double capArea = 0;
            for (int i = 0; i < caps.Count; i += 3)
                capArea -= Area(new[] { all[caps[i]], all[caps[i + 1]], all[caps[i + 2]] });
            Assert.Equal(contours.AllItems.Sum(c => Area(c)), capArea, 9);

            // Front and back caps, then the walls between two more copies of the outline.
            var connection = composition.InnerContourConnection;
            // Vertex count of one copy of the outline, used to offset indices into the later
            // copies.
            int layer = contours.TotalVertexCount();
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            var back = new Vector3(0, 0, 0.2f);
            // Four copies are written in order at indices 0, layer, 2*layer and 3*layer. The first
            // two are front and back without the flag; the last two repeat them with it set.
            connection.WriteOffsetVertices(positions, uvs, 0, Vector3.zero, Quaternion.identity, Vector3.one, false, 0);
            connection.WriteOffsetVertices(positions, uvs, 0, back, Quaternion.identity, Vector3.one, false, 0);
            connection.WriteOffsetVertices(positions, uvs, 0, Vector3.zero, Quaternion.identity, Vector3.one, true, 0);
            connection.WriteOffsetVertices(positions, uvs, 0, back, Quaternion.identity, Vector3.one, true, 1);
            connection.WriteOffsetFill(triangles, 0, 0, false);
            connection.WriteOffsetFill(triangles, 0, layer, true);
            connection.WriteTransition(triangles, 0, 0, 2 * layer);

            Assert.Equal(positions.Count, uvs.Count);
            // Closed and consistently wound: every edge is met once in each direction.
            var edges = Edges(positions, triangles);
            // A closed, consistently wound surface has each directed edge exactly once and its
            // reverse exactly once.
            Assert.All(edges, e => Assert.True(e.Value == 1 && edges.TryGetValue((e.Key.Item2, e.Key.Item1), out var n) && n == 1));
        }

        [Fact]
        public void RunPipelineResolvesOverlapsHolesAndTinyContours()
        {
            // Overlapping solids merge (non-zero fill).
            var merged = Run(1, Square(0, 0, 2, 2), Square(1, 1, 3, 3)).BaseGlyphContour;
            Assert.Equal(1, merged.AllItems.Count);
            // The union of two 2 x 2 squares overlapping in a 1 x 1 square: 4 + 4 - 1 = 7.
            Assert.Equal(7, Area(merged.AllItems[0]), 9);

            // A contour wound the other way inside a solid is its hole, and stays one after padding.
            var ring = Run(4, Square(0, 0, 3, 3), Square(1, 1, 2, 2, false)).BaseGlyphContour;
            Assert.Equal(1, ring.SolidCount);
            Assert.Equal(1, ring.HoleCount);
            Assert.True(ring.AllItems[1].IsHole);
            Assert.Equal(new[] { ring.AllItems[0] }, ring.AllItems[1].Parent);
            // The hole keeps its 1 x 1 size but a negative sign after the padding at 4 vertices
            // per unit.
            Assert.Equal(-1, Area(ring.AllItems[1]), 9);

            // A speck below the tiny-contour size is dropped.
            var speck = Run(1, Square(0, 0, 1, 1), Square(5, 5, 5.004f, 5.004f)).BaseGlyphContour;
            Assert.Equal(1, speck.AllItems.Count);
        }

        [Fact]
        public void ConnectionWritesWallUVsOffsetRingsAndTransitions()
        {
            // A 4 x 1 rectangle padded every unit: 10 outline points, 1 apart.
            var connection = Run(1, Square(0, 0, 4, 1)).InnerContourConnection;
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            connection.WriteOriginal(positions, uvs, Vector3.zero, Quaternion.identity, Vector3.one, true, 0.5f);
            Assert.Equal(10, positions.Count);
            // U is the share of the perimeter (closing edge included) travelled to each point.
            Assert.Equal(Enumerable.Range(0, 10).Select(i => i / 10.0), uvs.Select(uv => Math.Round(uv.x, 5)));
            Assert.All(uvs, uv => Assert.Equal(0.5f, uv.y));

            // An offset ring lies 0.1 outside the outline and gets a UV for each vertex too.
            connection.WriteOffsetVertices(positions, uvs, 0.1, Vector3.zero, Quaternion.identity, Vector3.one, false, 0);
            // The offset ring is appended after the 10 original points.
            var ring = positions.Skip(10).ToList();
            Assert.Equal(positions.Count, uvs.Count);
            Assert.Equal(-0.1f, ring.Min(p => p.x), 4);
            Assert.Equal(4.1f, ring.Max(p => p.x), 4);
            Assert.Equal(1.1f, ring.Max(p => p.y), 4);
            var walls = new List<int>();
            connection.WriteTransition(walls, 0, 0.1, 0);
            Assert.NotEmpty(walls);
            Assert.All(walls, i => Assert.InRange(i, 0, positions.Count - 1));

            var none = new List<int>();
            connection.WriteTransition(none, 0.1, 0.1, 0);
            Assert.Empty(none);
            // Assert.Throws requires exactly System.Exception, not a subclass, for an offset of
            // 0.2, which no WriteOffsetVertices call wrote.
            Assert.Throws<Exception>(() => connection.WriteTransition(none, 0.1, 0.2, 0));
        }
    }
}
