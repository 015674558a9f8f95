// Part of the LibTessDotNet stand-in (see Tessellator.cs): cuts one polygon with holes into
// triangles. Each hole is joined to the outer ring by a bridge to a vertex it can see, then ears
// are cut off the single ring. Coordinates are integers, so the side tests are exact.
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace LibTessDotNet
{
    internal static class EarClipper
    {
        private class Node
        {
            public C2.Point64 P;
            public Node Prev;
            public Node Next;
        }

        /// <summary>
        /// rings[0] is the outer ring, the rest are its holes. Triangles are written counter-
        /// clockwise as vertex indices given by vertexOf.
        /// </summary>
        public static void Triangulate(List<C2.Path64> rings, List<int> elements, Func<C2.Point64, int> vertexOf)
        {
            var outer = MakeRing(rings[0], true);
            if (outer == null)
            {
                return;
            }
            var holes = new List<Node>();
            for (int i = 1; i < rings.Count; i++)
            {
                var hole = MakeRing(rings[i], false);
                if (hole != null)
                {
                    holes.Add(Rightmost(hole));
                }
            }
            // Rightmost holes first, so later bridges never cross earlier ones.
            holes.Sort((a, b) => b.P.X.CompareTo(a.P.X));
            foreach (var hole in holes)
            {
                Bridge(hole, outer);
            }
            ClipEars(outer, elements, vertexOf);
        }

        private static Node MakeRing(C2.Path64 path, bool counterClockwise)
        {
            if (path.Count < 3)
            {
                return null;
            }
            bool reverse = C2.Clipper.IsPositive(path) != counterClockwise;
            Node first = null, last = null;
            for (int i = 0; i < path.Count; i++)
            {
                var p = path[reverse ? path.Count - 1 - i : i];
                if (last != null && last.P == p)
                {
                    continue;
                }
                var node = new Node { P = p, Prev = last };
                if (last != null)
                    last.Next = node;
                else
                    first = node;
                last = node;
            }
            if (last.P == first.P && last != first)
            {
                last = last.Prev;
            }
            last.Next = first;
            first.Prev = last;
            return first.Next == first || first.Next.Next == first ? null : first;
        }

        private static Node Rightmost(Node ring)
        {
            var best = ring;
            for (var n = ring.Next; n != ring; n = n.Next)
            {
                if (n.P.X > best.P.X || (n.P.X == best.P.X && n.P.Y < best.P.Y))
                {
                    best = n;
                }
            }
            return best;
        }

        /// <summary>
        /// Twice the signed area of p, q, r: positive when r lies left of p-q.
        /// </summary>
        private static long Cross(C2.Point64 p, C2.Point64 q, C2.Point64 r)
        {
            return (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);
        }

        private static bool InTriangle(C2.Point64 a, C2.Point64 b, C2.Point64 c, C2.Point64 p)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }

        /// <summary>
        /// True when p lies in the inner side of the corner at node (inside is left of the ring).
        /// </summary>
        private static bool LocallyInside(Node node, C2.Point64 p)
        {
            bool afterNext = Cross(node.P, node.Next.P, p) >= 0;
            bool afterPrev = Cross(node.Prev.P, node.P, p) >= 0;
            return Cross(node.Prev.P, node.P, node.Next.P) >= 0 ? afterNext && afterPrev : afterNext || afterPrev;
        }

        /// <summary>
        /// Joins the hole (given by its rightmost vertex m) into the outer ring through the outer
        /// vertex that m sees first when looking right.
        /// </summary>
        private static void Bridge(Node m, Node outer)
        {
            Node p = null;
            double hitX = double.MaxValue;
            var n = outer;
            do
            {
                var a = n.P;
                var b = n.Next.P;
                if (a.Y == m.P.Y && b.Y == m.P.Y)
                {
                    var near = a.X < b.X ? n : n.Next;
                    if (near.P.X >= m.P.X && near.P.X < hitX)
                    {
                        hitX = near.P.X;
                        p = near;
                    }
                }
                else if ((a.Y <= m.P.Y && b.Y >= m.P.Y) || (a.Y >= m.P.Y && b.Y <= m.P.Y))
                {
                    double x = a.X + (double)(m.P.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
                    if (x >= m.P.X && x < hitX)
                    {
                        hitX = x;
                        p = a.X > b.X ? n : n.Next;
                        if (x == a.X && a.Y == m.P.Y) p = n;
                        else if (x == b.X && b.Y == m.P.Y) p = n.Next;
                    }
                }
                n = n.Next;
            } while (n != outer);
            if (p == null)
            {
                return;
            }
            if (!(p.P.Y == m.P.Y && p.P.X == (long)hitX))
            {
                // Outer vertices inside the triangle m, hit point, p may hide p: take the one
                // closest in angle to the ray.
                var hit = new C2.Point64((long)Math.Ceiling(hitX), m.P.Y);
                C2.Point64 t0 = m.P, t1 = hit, t2 = p.P;
                if (Cross(t0, t1, t2) < 0)
                {
                    var swap = t1; t1 = t2; t2 = swap;
                }
                double bestTan = double.MaxValue;
                var start = p;
                n = outer;
                do
                {
                    if (n != start && n.P.X >= m.P.X && n.P != m.P && InTriangle(t0, t1, t2, n.P) && LocallyInside(n, m.P))
                    {
                        double tan = Math.Abs(n.P.Y - m.P.Y) / (double)Math.Max(1, n.P.X - m.P.X);
                        if (tan < bestTan || (tan == bestTan && n.P.X < p.P.X))
                        {
                            bestTan = tan;
                            p = n;
                        }
                    }
                    n = n.Next;
                } while (n != outer);
            }
            // Of several ring nodes at p's place, use one whose corner faces m.
            n = p;
            do
            {
                if (n.P == p.P && LocallyInside(n, m.P))
                {
                    p = n;
                    break;
                }
                n = n.Next;
            } while (n != p);

            var p2 = new Node { P = p.P };
            var m2 = new Node { P = m.P };
            var pNext = p.Next;
            var mPrev = m.Prev;
            p.Next = m; m.Prev = p;
            p2.Next = pNext; pNext.Prev = p2;
            m2.Next = p2; p2.Prev = m2;
            mPrev.Next = m2; m2.Prev = mPrev;
        }

        private static bool IsEar(Node ear)
        {
            var a = ear.Prev.P;
            var b = ear.P;
            var c = ear.Next.P;
            if (Cross(a, b, c) <= 0)
            {
                return false;
            }
            for (var n = ear.Next.Next; n != ear.Prev; n = n.Next)
            {
                var p = n.P;
                if (p == a || p == b || p == c)
                {
                    continue;
                }
                if (InTriangle(a, b, c, p))
                {
                    return false;
                }
            }
            return true;
        }

        private static void Remove(Node node)
        {
            node.Prev.Next = node.Next;
            node.Next.Prev = node.Prev;
        }

        private static void Emit(Node ear, List<int> elements, Func<C2.Point64, int> vertexOf)
        {
            elements.Add(vertexOf(ear.Prev.P));
            elements.Add(vertexOf(ear.P));
            elements.Add(vertexOf(ear.Next.P));
        }

        private static void ClipEars(Node ring, List<int> elements, Func<C2.Point64, int> vertexOf)
        {
            int count = 1;
            for (var n = ring.Next; n != ring; n = n.Next)
            {
                count++;
            }
            var ear = ring;
            int misses = 0;
            while (count > 3)
            {
                if (IsEar(ear))
                {
                    Emit(ear, elements, vertexOf);
                    Remove(ear);
                    count--;
                    ear = ear.Next;
                    misses = 0;
                    continue;
                }
                ear = ear.Next;
                if (++misses < count)
                {
                    continue;
                }
                // A whole turn without an ear: drop a vertex that spans no area, or else cut the
                // first convex corner.
                Node cut = null;
                var n = ear;
                do
                {
                    if (Cross(n.Prev.P, n.P, n.Next.P) == 0)
                    {
                        cut = n;
                        break;
                    }
                    n = n.Next;
                } while (n != ear);
                if (cut == null)
                {
                    do
                    {
                        if (Cross(n.Prev.P, n.P, n.Next.P) > 0)
                        {
                            cut = n;
                            Emit(cut, elements, vertexOf);
                            break;
                        }
                        n = n.Next;
                    } while (n != ear);
                }
                if (cut == null)
                {
                    return;
                }
                Remove(cut);
                count--;
                ear = cut.Next;
                misses = 0;
            }
            if (Cross(ear.Prev.P, ear.P, ear.Next.P) > 0)
            {
                Emit(ear, elements, vertexOf);
            }
        }
    }
}
