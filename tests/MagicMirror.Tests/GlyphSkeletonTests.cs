/*
 * Runs the glyph pipeline on a 4 by 1 rectangle. The rectangle goes through Voronoi diagram
 * creation, edge filtering, skeleton building, smoothing and composition. ContourDataConnection
 * then joins the outline to the composed contour, and the test checks that the wall triangles form
 * a band. Two further tests check SmoothSkeletonFilter on hand-built paths and check that
 * Connector reports each edge of two rings once. The Run, Square and Edges helpers come from
 * GlyphPipelineTests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Script.Common;
using Assets.Script.GlyphProccessing;
using Assets.Script.GlyphProccessing.ContourConnector;
using Assets.Script.GlyphProccessing.SkeletonFilters;
using Assets.Script.GlyphProccessing.VoronoiDiagram;
using Assets.Script.GlyphProccessing.VoronoiDiagram.Filters;
using UnityEngine;
using Xunit;

namespace MagicMirror.Tests
{
    // Job 28, smooth edges: Voronoi diagram, edge filter, skeleton, composed contours and the
    // ContourDataConnection between the outline and the composed contour.
    public class GlyphSkeletonTests
    {
        [Fact]
        public void SkeletonOfRectangleIsItsMidLineAndConnectsToTheOutline()
        {
            // The expected mid-line is y = 0.5, running from x = 0.5 to 3.5. Each end stops half
            // the height in from a short side: 0 + 0.5 and 4 − 0.5.
            var outline = GlyphPipelineTests.Run(4, GlyphPipelineTests.Square(0, 0, 4, 1)).BaseGlyphContour;
            var settings = new Dictionary<string, object> { ["VerticesPerUnit"] = 4.0 };
            var diagram = new VoronoiDiagramData();
            var creator = new VoronoiDiagramImplementation();
            creator.CreateVoronoi(outline, diagram);
            // The creator keeps no wrappers of a past diagram.
            Assert.All(typeof(VoronoiDiagramImplementation).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(f => f.GetValue(creator)).OfType<IDictionary>(), cache => Assert.Equal(0, cache.Count));
            new EdgeFilter().FilterDiagram(outline, diagram);
            var processor = new SkeletonProccessor(5000);

            // Only inner edges are used, so the single skeleton line lies inside the rectangle.
            var skeleton = processor.CreateSkeleton(diagram, VoronoiEdge.EdgeTypeInner, false);

            Assert.Equal(1, skeleton.LineCount);
            Assert.Equal(0, skeleton.LoopCount);
            // Points are sorted by x, so the ends can be checked as first and last.
            var line = skeleton.Paths[0].Select(p => p.Vector).OrderBy(p => p.x).ToList();
            Assert.All(line, p => Assert.Equal(0.5, p.y, 6));
            Assert.Equal(0.5, line[0].x, 6);
            Assert.Equal(3.5, line[line.Count - 1].x, 6);

            var smoothed = new SmoothSkeletonFilter().FilterSkeleton(skeleton, settings);
            var composed = processor.ComposeSkeleton(smoothed, 0.2);
            Assert.Single(composed);
            Assert.All(composed[0], p => Assert.InRange(p.Vector.y, 0.29, 0.71));
            // Every composed point must carry contour index 0, the rectangle's only outline.
            Assert.All(composed[0], p => Assert.Equal(0, p.Index.ContourIndex));

            var inner = new IndexedContourData(composed);
            var connection = new ContourDataConnection(outline, inner);
            var positions = new List<Vector3>();
            var walls = new List<int>();
            // Both rings go into one position list: the outline at offset 0, then the inner ring
            // at −0.5. WriteTransition is then asked for the walls between offsets 0 and 0.5.
            connection.WriteOffsetVertices(positions, 0, Vector3.zero, Quaternion.identity, Vector3.one);
            connection.WriteOffsetVertices(positions, -0.5, Vector3.zero, Quaternion.identity, Vector3.one);
            connection.WriteTransition(walls, 0, 0.5, 0);
            AssertBand(positions, walls);

            // Between two offset rings too.
            positions.Clear();
            walls.Clear();
            // Neither ring here is the outline itself: both are offset copies, at −0.25 and −0.5.
            connection.WriteOffsetVertices(positions, -0.25, Vector3.zero, Quaternion.identity, Vector3.one);
            connection.WriteOffsetVertices(positions, -0.5, Vector3.zero, Quaternion.identity, Vector3.one);
            connection.WriteTransition(walls, 0.25, 0.5, 0);
            AssertBand(positions, walls);
        }

        /// <summary>A band: each edge of both rings once, no triangle twice.</summary>
        static void AssertBand(List<Vector3> positions, List<int> walls)
        {
            // Edges is read as counting each directed edge of the wall triangles, keyed by its two
            // vertex indices.
            var edges = GlyphPipelineTests.Edges(positions, walls);
            Assert.All(edges, e => Assert.Equal(1, e.Value));
            // An edge with no reverse lies on the band's border. Each ring vertex starts exactly
            // one such edge, so n outer plus m inner vertices give n + m border edges, the size of
            // positions.
            Assert.Equal(positions.Count, edges.Count(e => !edges.ContainsKey((e.Key.Item2, e.Key.Item1))));
        }

        [Fact]
        public void SmoothedSkeletonKeepsASinglePointALineAndFindsLoopsAfterLines()
        {
            // Builds one path holding a single point, then a closed square path whose first point
            // is repeated at the end, five points in all.
            var builder = new Skeleton.Builder();
            builder.StartPath();
            builder.AddPoint(new IndexedDoubleVector2(new DoubleVector2(1, 1), new ZType(0, 0)));
            builder.EndPath();
            builder.StartPath();
            foreach (var (x, y) in new[] { (0, 0), (0, 2), (2, 2), (2, 0), (0, 0) })
                builder.AddPoint(new IndexedDoubleVector2(new DoubleVector2(x, y), new ZType(0, 0)));
            builder.EndPath();

            // An empty settings dictionary makes the filter run without VerticesPerUnit.
            var smoothed = new SmoothSkeletonFilter().FilterSkeleton(builder.Build(null), new Dictionary<string, object>());

            Assert.Equal(1, smoothed.LineCount);
            Assert.Single(smoothed.Paths[0]);
            Assert.Equal(1, smoothed.LoopCount);
            // GetLoopAbsoluteIndex maps loop 0 to its place in Paths after the lines. The loop
            // keeps all five points.
            Assert.Equal(5, smoothed.Paths[smoothed.GetLoopAbsoluteIndex(0)].Count);
        }

        [Fact]
        public void ConnectorStitchesEveryEdgeOnce()
        {
            // Two rings of 9 points whose source indices come in runs of three: 0,0,0,1,1,1,2,2,2.
            ContourList<IndexedDoubleVector2> Ring(double radius)
            {
                var ring = new ContourList<IndexedDoubleVector2>();
                for (int i = 0; i < 9; i++)
                    ring.Add(new IndexedDoubleVector2(new DoubleVector2(radius * Math.Cos(i * Math.PI * 2 / 9), radius * Math.Sin(i * Math.PI * 2 / 9)), new ZType(0, i / 3)));
                return ring;
            }
            var stitched = new List<string>();

            // The callback records each edge index and whether it lies on the from ring or the to
            // ring. The other arguments are ignored.
            new Connector().ConnectContours(Ring(2), Ring(1), (edge, edgeContour, edgeIsFrom, vertex, vertexContour) =>
                stitched.Add((edgeIsFrom ? "from" : "to") + edge));

            // Every edge 0..8 of each ring is expected once. Sorting both sides ignores the order
            // the connector visits them in.
            var expected = Enumerable.Range(0, 9).SelectMany(i => new[] { "from" + i, "to" + i }).OrderBy(s => s);
            Assert.Equal(expected, stitched.OrderBy(s => s));
        }
    }
}
