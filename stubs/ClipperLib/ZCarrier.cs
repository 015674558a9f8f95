// Part of the ClipperLib stand-in (see IntPoint.cs): gives the points of a Clipper2 result back
// their Z. A result point that is an input point gets that point's Z; any other point lies where
// input edges cross, and the ZFillCallback (if any) gets the two nearest input edges.
using Assets.Script.Common;
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    internal class ZCarrier
    {
        private readonly Dictionary<C2.Point64, ZType> mZ = new Dictionary<C2.Point64, ZType>();
        private readonly List<KeyValuePair<IntPoint, IntPoint>> mEdges = new List<KeyValuePair<IntPoint, IntPoint>>();

        public void AddPath(List<IntPoint> path, bool closed)
        {
            for (int i = 0; i < path.Count; i++)
            {
                var key = new C2.Point64(path[i].X, path[i].Y);
                if (!mZ.ContainsKey(key))
                {
                    mZ.Add(key, path[i].Z);
                }
                if (i + 1 < path.Count)
                {
                    mEdges.Add(new KeyValuePair<IntPoint, IntPoint>(path[i], path[i + 1]));
                }
                else if (closed && path.Count > 1)
                {
                    mEdges.Add(new KeyValuePair<IntPoint, IntPoint>(path[i], path[0]));
                }
            }
        }

        public static C2.Path64 ToPath64(List<IntPoint> path)
        {
            var result = new C2.Path64(path.Count);
            foreach (var p in path)
            {
                result.Add(new C2.Point64(p.X, p.Y));
            }
            return result;
        }

        public List<IntPoint> Restore(C2.Path64 path, ZFillCallback zFill)
        {
            var result = new List<IntPoint>(path.Count);
            foreach (var p in path)
            {
                var point = new IntPoint(p.X, p.Y);
                ZType z;
                if (mZ.TryGetValue(p, out z))
                {
                    point.Z = z;
                }
                else if (zFill != null)
                {
                    Fill(ref point, zFill);
                }
                result.Add(point);
            }
            return result;
        }

        private void Fill(ref IntPoint point, ZFillCallback zFill)
        {
            int first = -1, second = -1;
            double firstDistance = double.MaxValue, secondDistance = double.MaxValue;
            // The edges chosen are the nearest to the point, not necessarily the two whose
            // crossing made it. ClipperLib passes exactly those two crossing edges.
            for (int i = 0; i < mEdges.Count; i++)
            {
                double d = SegmentDistance(point, mEdges[i].Key, mEdges[i].Value);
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
            if (first < 0)
            {
                return;
            }
            // With only one input edge, both edge pairs given to the callback are that same edge.
            // ClipperLib calls it only for a crossing of two edges.
            if (second < 0)
            {
                second = first;
            }
            zFill(mEdges[first].Key, mEdges[first].Value, mEdges[second].Key, mEdges[second].Value, ref point);
        }

        private static double SegmentDistance(IntPoint p, IntPoint a, IntPoint b)
        {
            double abx = b.X - a.X, aby = b.Y - a.Y;
            double apx = p.X - a.X, apy = p.Y - a.Y;
            double lengthSq = abx * abx + aby * aby;
            double t = lengthSq > 0 ? Math.Max(0, Math.Min(1, (apx * abx + apy * aby) / lengthSq)) : 0;
            double dx = apx - abx * t, dy = apy - aby * t;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Copies a Clipper2 result tree into a ClipperLib PolyTree, restoring Z.
        /// </summary>
        public void BuildTree(C2.PolyPathBase from, PolyNode to, ZFillCallback zFill)
        {
            foreach (C2.PolyPath64 child in from)
            {
                var node = to.AddChild(Restore(child.Polygon, zFill), child.IsHole, false);
                BuildTree(child, node, zFill);
            }
        }
    }
}
