// Part of the ClipperLib stand-in (see IntPoint.cs): offsetting of closed polygons and open
// paths. The raw offset (one path per input path, every point carrying the Z of the input point
// it was made from) is computed here; Execute then merges the raw paths with Clipper2's union.
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    public class ClipperOffset
    {
        private class OffsetPath
        {
            public List<IntPoint> Points;
            public JoinType JoinType;
            public EndType EndType;
        }

        private readonly List<OffsetPath> mPaths = new List<OffsetPath>();

        /// <summary>
        /// Largest miter length, in multiples of the offset, before a miter join is squared off.
        /// </summary>
        public double MiterLimit { get; set; }
        /// <summary>
        /// Largest distance of a round join's chords from the true arc, as a fraction of the
        /// offset.
        /// </summary>
        public double ArcTolerance { get; set; }

        public ClipperOffset(double miterLimit = 2.0, double arcTolerance = 0.005)
        {
            MiterLimit = miterLimit;
            ArcTolerance = arcTolerance;
        }

        public void Clear()
        {
            mPaths.Clear();
        }

        public void AddPath(List<IntPoint> path, JoinType joinType, EndType endType)
        {
            AddPathEnumerable(path, joinType, endType);
        }

        public void AddPathEnumerable(IEnumerable<IntPoint> path, JoinType joinType, EndType endType)
        {
            if (endType != EndType.etClosedPolygon && endType != EndType.etOpenRound)
            {
                throw new NotSupportedException("ClipperOffset: only closed polygons and round-ended open paths are offset here");
            }
            // Repeated points give no edge direction; the first of each run is kept.
            var points = new List<IntPoint>();
            foreach (var p in path)
            {
                if (points.Count == 0 || points[points.Count - 1] != p)
                {
                    points.Add(p);
                }
            }
            if (endType == EndType.etClosedPolygon)
            {
                while (points.Count > 1 && points[points.Count - 1] == points[0])
                {
                    points.RemoveAt(points.Count - 1);
                }
            }
            mPaths.Add(new OffsetPath { Points = points, JoinType = joinType, EndType = endType });
        }

        /// <summary>
        /// One offset path for each added path, in the order added, without merging overlaps.
        /// </summary>
        public void ExecuteRaw(ref List<List<IntPoint>> solution, double delta)
        {
            if (solution == null)
            {
                solution = new List<List<IntPoint>>();
            }
            solution.Clear();
            foreach (var path in mPaths)
            {
                solution.Add(RawOffset(path, delta));
            }
        }

        /// <summary>
        /// Offsets all paths and merges the result; result points that are no raw offset point
        /// get their Z from zFill (left unset when it is null).
        /// </summary>
        public void Execute(ref PolyTree solution, double delta, ZFillCallback zFill, bool reverseSolution)
        {
            if (solution == null)
            {
                solution = new PolyTree();
            }
            var clipper = new C2.Clipper64();
            clipper.PreserveCollinear = true;
            clipper.ReverseSolution = reverseSolution;
            var carrier = new ZCarrier();
            foreach (var path in mPaths)
            {
                var raw = RawOffset(path, delta);
                if (raw.Count < 3)
                {
                    continue;
                }
                clipper.AddSubject(ZCarrier.ToPath64(raw));
                carrier.AddPath(raw, true);
            }
            var tree = new C2.PolyTree64();
            clipper.Execute(C2.ClipType.Union, delta < 0 ? C2.FillRule.Negative : C2.FillRule.Positive, tree);
            solution.Clear();
            carrier.BuildTree(tree, solution, zFill);
        }

        /// <summary>
        /// Z fill for crossing edges: the new point takes the Z of the edge end nearest to it.
        /// </summary>
        public static void zFuncGizmo(IntPoint bot1, IntPoint top1, IntPoint bot2, IntPoint top2, ref IntPoint pt)
        {
            var nearest = bot1;
            double best = double.MaxValue;
            foreach (var candidate in new[] { bot1, top1, bot2, top2 })
            {
                double dx = candidate.X - pt.X, dy = candidate.Y - pt.Y;
                double d = dx * dx + dy * dy;
                if (d < best)
                {
                    best = d;
                    nearest = candidate;
                }
            }
            pt.Z = nearest.Z;
        }

        private List<IntPoint> RawOffset(OffsetPath path, double delta)
        {
            var result = new List<IntPoint>();
            var points = path.Points;
            if (points.Count == 0 || delta == 0)
            {
                result.AddRange(points);
                return result;
            }
            if (points.Count == 1)
            {
                // A single point becomes a circle (round) or a square around it.
                var unitX = new Normal(1, 0);
                if (path.JoinType == JoinType.jtRound)
                    AddArc(result, points[0], unitX, 2 * Math.PI, Math.Abs(delta));
                else
                    AddSquare(result, points[0], unitX, Math.PI, Math.Abs(delta), 2);
                return result;
            }
            if (path.EndType == EndType.etOpenRound)
            {
                // An open path is offset as the closed path that runs there and back; its two
                // ends are 180 degree turns, which the round join caps.
                var there = new List<IntPoint>(points);
                for (int i = points.Count - 2; i > 0; i--)
                {
                    there.Add(points[i]);
                }
                points = there;
            }
            int n = points.Count;
            var normals = new Normal[n];
            for (int i = 0; i < n; i++)
            {
                normals[i] = Normal.Of(points[i], points[(i + 1) % n]);
            }
            var joinType = path.EndType == EndType.etOpenRound ? JoinType.jtRound : path.JoinType;
            for (int j = 0; j < n; j++)
            {
                DoJoin(result, points[j], normals[(j + n - 1) % n], normals[j], delta, joinType);
            }
            return result;
        }

        private void DoJoin(List<IntPoint> result, IntPoint v, Normal a, Normal b, double delta, JoinType joinType)
        {
            double sin = a.X * b.Y - a.Y * b.X;
            double cos = a.X * b.X + a.Y * b.Y;
            double angle = Math.Atan2(sin, cos);
            if (sin == 0 && cos < 0)
            {
                // A full turn back: the outside is the side the offset goes to.
                angle = delta > 0 ? Math.PI : -Math.PI;
            }
            bool convex = angle * delta > 0;
            if (cos > 0.9999 || (!convex && 1 + cos > 0.25))
            {
                // Nearly straight, or a concave corner that is not too sharp: the point where the
                // two offset edges meet.
                double f = delta / (1 + cos);
                result.Add(Offset(v, (a.X + b.X) * f, (a.Y + b.Y) * f));
                return;
            }
            if (!convex)
            {
                result.Add(Offset(v, a.X * delta, a.Y * delta));
                result.Add(Offset(v, b.X * delta, b.Y * delta));
                return;
            }
            switch (joinType)
            {
                case JoinType.jtRound:
                    AddArc(result, v, a, angle, delta);
                    break;
                case JoinType.jtMiter:
                    if (1 + cos >= 2 / (MiterLimit * MiterLimit))
                    {
                        double f = delta / (1 + cos);
                        result.Add(Offset(v, (a.X + b.X) * f, (a.Y + b.Y) * f));
                    }
                    else
                    {
                        AddSquare(result, v, a, angle, delta, 1);
                    }
                    break;
                default:
                    AddSquare(result, v, a, angle, delta, 1);
                    break;
            }
        }

        /// <summary>
        /// Points on the circle of radius delta around v, from normal start turning by angle.
        /// </summary>
        private void AddArc(List<IntPoint> result, IntPoint v, Normal start, double angle, double delta)
        {
            double tolerance = Math.Min(0.5, Math.Max(1e-6, ArcTolerance));
            double step = 2 * Math.Acos(1 - tolerance);
            int steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(angle) / step));
            bool full = Math.Abs(angle) >= 2 * Math.PI;
            for (int i = 0; i <= steps; i++)
            {
                if (full && i == steps)
                {
                    break;
                }
                var n = start.Rotate(angle * i / steps);
                result.Add(Offset(v, n.X * delta, n.Y * delta));
            }
        }

        /// <summary>
        /// Squares off corners turning by angle: the corner is cut at distance delta from v,
        /// across the middle direction. turns > 1 repeats the cut around a single point.
        /// </summary>
        private void AddSquare(List<IntPoint> result, IntPoint v, Normal a, double angle, double delta, int turns)
        {
            for (int k = 0; k < turns; k++)
            {
                var b = a.Rotate(angle);
                double t = Math.Tan(angle / 4);
                result.Add(Offset(v, delta * (a.X - t * a.Y), delta * (a.Y + t * a.X)));
                result.Add(Offset(v, delta * (b.X + t * b.Y), delta * (b.Y - t * b.X)));
                a = b;
            }
        }

        private static IntPoint Offset(IntPoint v, double dx, double dy)
        {
            return new IntPoint(v.X + (long)Math.Round(dx), v.Y + (long)Math.Round(dy), v.Z);
        }

        private struct Normal
        {
            public double X;
            public double Y;

            public Normal(double x, double y)
            {
                X = x;
                Y = y;
            }

            /// <summary>
            /// Unit normal of the edge p1-p2, its direction turned right.
            /// </summary>
            public static Normal Of(IntPoint p1, IntPoint p2)
            {
                double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
                double length = Math.Sqrt(dx * dx + dy * dy);
                return length > 0 ? new Normal(dy / length, -dx / length) : new Normal(0, 0);
            }

            public Normal Rotate(double angle)
            {
                double c = Math.Cos(angle), s = Math.Sin(angle);
                return new Normal(X * c - Y * s, X * s + Y * c);
            }
        }
    }
}
