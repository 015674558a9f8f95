// Part of the VoronoiLib stand-in (see Structures.cs). The diagram is built as the dual of the
// Delaunay triangulation of the sites: every Delaunay edge between two sites gives the Voronoi
// edge joining the centres of the circles around its two triangles, cut to the box.
using System;
using System.Collections.Generic;
using VoronoiLib.Structures;

namespace VoronoiLib
{
    public static class FortunesAlgorithm
    {
        public static LinkedList<VEdge> Run(List<FortuneSite> sites, double minX, double minY, double maxX, double maxY)
        {
            var edges = new LinkedList<VEdge>();
            if (sites.Count < 2)
            {
                return edges;
            }
            var triangulation = new Delaunay(sites, minX, minY, maxX, maxY);
            var vertices = new Dictionary<long, VPoint>();
            var centers = new VPoint[triangulation.Triangles.Count];
            for (int i = 0; i < centers.Length; i++)
            {
                double x, y;
                triangulation.Circumcenter(i, out x, out y);
                centers[i] = Shared(vertices, x, y, maxX - minX);
            }
            foreach (var pair in triangulation.EdgeTriangles())
            {
                int a = pair.Key.Key, b = pair.Key.Value;
                if (triangulation.IsFar(a) || triangulation.IsFar(b))
                {
                    continue;
                }
                var start = centers[pair.Value.Key];
                var end = centers[pair.Value.Value];
                if (start == end)
                {
                    continue;
                }
                double x0 = start.X, y0 = start.Y, x1 = end.X, y1 = end.Y;
                if (!Clip(ref x0, ref y0, ref x1, ref y1, minX, minY, maxX, maxY))
                {
                    continue;
                }
                var s = x0 == start.X && y0 == start.Y ? start : new VPoint(x0, y0);
                var e = x1 == end.X && y1 == end.Y ? end : new VPoint(x1, y1);
                var siteA = sites[triangulation.SiteOf(a)];
                var siteB = sites[triangulation.SiteOf(b)];
                // Left is the site on the left of the edge's direction.
                bool aLeft = (e.X - s.X) * (siteA.Y - s.Y) - (e.Y - s.Y) * (siteA.X - s.X) > 0;
                edges.AddLast(new VEdge(s, e, aLeft ? siteA : siteB, aLeft ? siteB : siteA));
            }
            return edges;
        }

        /// <summary>
        /// Circle centres closer than a billionth of the box are one vertex (four or more sites on
        /// one circle give several triangles with the same centre).
        /// </summary>
        private static VPoint Shared(Dictionary<long, VPoint> vertices, double x, double y, double size)
        {
            double cell = Math.Max(size, 1e-300) * 1e-9;
            long key = (long)Math.Round(x / cell) * 1000003L ^ (long)Math.Round(y / cell);
            VPoint point;
            if (!vertices.TryGetValue(key, out point) || Math.Abs(point.X - x) > cell || Math.Abs(point.Y - y) > cell)
            {
                point = new VPoint(x, y);
                vertices[key] = point;
            }
            return point;
        }

        /// <summary>
        /// Cuts the segment to the box (Liang-Barsky); false when nothing of it is inside. Cut
        /// ends lie exactly on the box's sides.
        /// </summary>
        private static bool Clip(ref double x0, ref double y0, ref double x1, ref double y1,
            double minX, double minY, double maxX, double maxY)
        {
            double dx = x1 - x0, dy = y1 - y0;
            double t0 = 0, t1 = 1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { x0 - minX, maxX - x0, y0 - minY, maxY - y0 };
            int side0 = -1, side1 = -1;
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0) return false;
                    continue;
                }
                double r = q[i] / p[i];
                if (p[i] < 0)
                {
                    if (r > t1) return false;
                    if (r > t0) { t0 = r; side0 = i; }
                }
                else
                {
                    if (r < t0) return false;
                    if (r < t1) { t1 = r; side1 = i; }
                }
            }
            double[] bounds = { minX, maxX, minY, maxY };
            double nx0 = x0 + t0 * dx, ny0 = y0 + t0 * dy, nx1 = x0 + t1 * dx, ny1 = y0 + t1 * dy;
            if (side0 >= 0)
            {
                if (side0 < 2) nx0 = bounds[side0]; else ny0 = bounds[side0];
            }
            if (side1 >= 0)
            {
                if (side1 < 2) nx1 = bounds[side1]; else ny1 = bounds[side1];
            }
            x0 = nx0; y0 = ny0; x1 = nx1; y1 = ny1;
            return !(x0 == x1 && y0 == y1);
        }
    }
}
