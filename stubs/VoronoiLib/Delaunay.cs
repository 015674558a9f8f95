// Part of the VoronoiLib stand-in (see Structures.cs): Delaunay triangulation by inserting one
// site at a time (every triangle whose circle holds the new site is replaced by a fan around it).
// Sites are put on a fine integer grid and the side and circle tests fall back to exact integer
// arithmetic when the double result is too close to call, so sites on one line or one circle
// (evenly padded outlines) are handled. Four far corners start the triangulation; they are far
// enough out that the Voronoi edges between real sites are the same inside the box.
using System;
using System.Collections.Generic;
using System.Numerics;
using VoronoiLib.Structures;

namespace VoronoiLib
{
    internal class Delaunay
    {
        private const int FarCount = 4;
        private readonly List<long> mX = new List<long>();
        private readonly List<long> mY = new List<long>();
        private readonly List<int> mSite = new List<int>();
        private readonly double mOriginX, mOriginY, mCell;

        public List<int[]> Triangles { get; private set; }

        public Delaunay(List<FortuneSite> sites, double minX, double minY, double maxX, double maxY)
        {
            double sx0 = double.MaxValue, sy0 = double.MaxValue, sx1 = double.MinValue, sy1 = double.MinValue;
            foreach (var s in sites)
            {
                sx0 = Math.Min(sx0, s.X); sy0 = Math.Min(sy0, s.Y);
                sx1 = Math.Max(sx1, s.X); sy1 = Math.Max(sy1, s.Y);
            }
            double extent = Math.Max(sx1 - sx0, sy1 - sy0);
            mCell = extent > 0 ? extent / (1 << 20) : 1;
            mOriginX = sx0;
            mOriginY = sy0;

            double cx = (minX + maxX) / 2, cy = (minY + maxY) / 2;
            double far = 4 * Math.Max(Math.Max(maxX - minX, maxY - minY), extent)
                + Math.Max(Math.Abs(cx - sx0), Math.Abs(cy - sy0)) * 4 + 1;
            AddVertex(cx - far, cy - far, -1);
            AddVertex(cx + far, cy - far, -1);
            AddVertex(cx + far, cy + far, -1);
            AddVertex(cx - far, cy + far, -1);
            Triangles = new List<int[]> { new[] { 0, 1, 2 }, new[] { 0, 2, 3 } };

            var seen = new HashSet<KeyValuePair<long, long>>();
            for (int i = 0; i < sites.Count; i++)
            {
                long gx = Grid(sites[i].X, mOriginX), gy = Grid(sites[i].Y, mOriginY);
                // A site on top of an earlier one adds nothing to the diagram.
                if (seen.Add(new KeyValuePair<long, long>(gx, gy)))
                {
                    mX.Add(gx);
                    mY.Add(gy);
                    mSite.Add(i);
                    Insert(mX.Count - 1);
                }
            }
        }

        private long Grid(double value, double origin)
        {
            return (long)Math.Round((value - origin) / mCell);
        }

        private void AddVertex(double x, double y, int site)
        {
            mX.Add(Grid(x, mOriginX));
            mY.Add(Grid(y, mOriginY));
            mSite.Add(site);
        }

        public bool IsFar(int vertex) { return vertex < FarCount; }
        public int SiteOf(int vertex) { return mSite[vertex]; }

        private void Insert(int v)
        {
            var boundary = new Dictionary<KeyValuePair<int, int>, int>();
            int kept = 0;
            for (int i = 0; i < Triangles.Count; i++)
            {
                var t = Triangles[i];
                if (InCircle(t[0], t[1], t[2], v) > 0)
                {
                    for (int k = 0; k < 3; k++)
                    {
                        int p = t[k], q = t[(k + 1) % 3];
                        // An edge shared by two removed triangles lies inside the hole.
                        var back = new KeyValuePair<int, int>(q, p);
                        if (!boundary.Remove(back))
                        {
                            boundary[new KeyValuePair<int, int>(p, q)] = 0;
                        }
                    }
                }
                else
                {
                    Triangles[kept++] = t;
                }
            }
            Triangles.RemoveRange(kept, Triangles.Count - kept);
            foreach (var edge in boundary.Keys)
            {
                Triangles.Add(new[] { edge.Key, edge.Value, v });
            }
        }

        /// <summary>
        /// Positive when d lies inside the circle through a, b, c (counter-clockwise).
        /// </summary>
        private int InCircle(int a, int b, int c, int d)
        {
            double adx = mX[a] - mX[d], ady = mY[a] - mY[d];
            double bdx = mX[b] - mX[d], bdy = mY[b] - mY[d];
            double cdx = mX[c] - mX[d], cdy = mY[c] - mY[d];
            double alift = adx * adx + ady * ady, blift = bdx * bdx + bdy * bdy, clift = cdx * cdx + cdy * cdy;
            double t1 = bdx * cdy - bdy * cdx, t2 = cdx * ady - cdy * adx, t3 = adx * bdy - ady * bdx;
            double det = alift * t1 + blift * t2 + clift * t3;
            double permanent = alift * (Math.Abs(bdx * cdy) + Math.Abs(bdy * cdx))
                + blift * (Math.Abs(cdx * ady) + Math.Abs(cdy * adx))
                + clift * (Math.Abs(adx * bdy) + Math.Abs(ady * bdx));
            if (Math.Abs(det) > permanent * 1e-12)
            {
                return Math.Sign(det);
            }
            BigInteger eadx = mX[a] - mX[d], eady = mY[a] - mY[d];
            BigInteger ebdx = mX[b] - mX[d], ebdy = mY[b] - mY[d];
            BigInteger ecdx = mX[c] - mX[d], ecdy = mY[c] - mY[d];
            var exact = (eadx * eadx + eady * eady) * (ebdx * ecdy - ebdy * ecdx)
                + (ebdx * ebdx + ebdy * ebdy) * (ecdx * eady - ecdy * eadx)
                + (ecdx * ecdx + ecdy * ecdy) * (eadx * ebdy - eady * ebdx);
            return exact.Sign;
        }

        public void Circumcenter(int triangle, out double x, out double y)
        {
            var t = Triangles[triangle];
            double bx = mX[t[1]] - mX[t[0]], by = mY[t[1]] - mY[t[0]];
            double cx = mX[t[2]] - mX[t[0]], cy = mY[t[2]] - mY[t[0]];
            double d = 2 * (bx * cy - by * cx);
            double b2 = bx * bx + by * by, c2 = cx * cx + cy * cy;
            x = mOriginX + (mX[t[0]] + (cy * b2 - by * c2) / d) * mCell;
            y = mOriginY + (mY[t[0]] + (bx * c2 - cx * b2) / d) * mCell;
        }

        /// <summary>
        /// Each edge with triangles on both sides: its two vertices and the two triangles.
        /// </summary>
        public IEnumerable<KeyValuePair<KeyValuePair<int, int>, KeyValuePair<int, int>>> EdgeTriangles()
        {
            var first = new Dictionary<KeyValuePair<int, int>, int>();
            for (int i = 0; i < Triangles.Count; i++)
            {
                var t = Triangles[i];
                for (int k = 0; k < 3; k++)
                {
                    int p = t[k], q = t[(k + 1) % 3];
                    int other;
                    if (first.TryGetValue(new KeyValuePair<int, int>(q, p), out other))
                    {
                        yield return new KeyValuePair<KeyValuePair<int, int>, KeyValuePair<int, int>>(
                            new KeyValuePair<int, int>(q, p), new KeyValuePair<int, int>(other, i));
                    }
                    else
                    {
                        first.Add(new KeyValuePair<int, int>(p, q), i);
                    }
                }
            }
        }
    }
}
