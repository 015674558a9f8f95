// Part of the ClipperLib stand-in (see IntPoint.cs): boolean operations on integer polygons,
// handed on to Clipper2's Clipper64.
using System;
using System.Collections.Generic;
using C2 = Clipper2Lib;

namespace ClipperLib
{
    public class Clipper
    {
        private readonly List<List<IntPoint>> mSubjects = new List<List<IntPoint>>();
        private readonly List<List<IntPoint>> mClips = new List<List<IntPoint>>();
        private readonly List<List<IntPoint>> mOpenSubjects = new List<List<IntPoint>>();

        public ZFillCallback ZFillFunction { get; set; }
        /// <summary>
        /// Kept for the callers; Clipper2 has no such switch (its polygons are already split at
        /// touching points).
        /// </summary>
        public bool StrictlySimple { get; set; }
        public bool PreserveCollinear { get; set; }
        public bool ReverseSolution { get; set; }

        public bool AddPath(List<IntPoint> path, PolyType polyType, bool closed)
        {
            if (!closed && polyType == PolyType.ptClip)
            {
                // ClipperLib itself throws its own ClipperException here, but this stub throws
                // ArgumentException, so a catch for ClipperException will not see it.
                throw new ArgumentException("AddPath: Open paths must be subject.");
            }
            // This check counts raw points. ClipperLib first drops repeated consecutive points,
            // and a closing point equal to the first, before counting. So a closed path such as A,
            // B, A is accepted here though ClipperLib rejects it.
            if (path.Count < (closed ? 3 : 2))
            {
                return false;
            }
            var copy = new List<IntPoint>(path);
            if (!closed)
                mOpenSubjects.Add(copy);
            else if (polyType == PolyType.ptSubject)
                mSubjects.Add(copy);
            else
                mClips.Add(copy);
            return true;
        }

        public void Clear()
        {
            mSubjects.Clear();
            mClips.Clear();
            mOpenSubjects.Clear();
        }

        internal static C2.FillRule ToFillRule(PolyFillType fillType)
        {
            switch (fillType)
            {
                case PolyFillType.pftEvenOdd: return C2.FillRule.EvenOdd;
                case PolyFillType.pftNonZero: return C2.FillRule.NonZero;
                case PolyFillType.pftPositive: return C2.FillRule.Positive;
                default: return C2.FillRule.Negative;
            }
        }

        private static C2.ClipType ToClipType(ClipType clipType)
        {
            switch (clipType)
            {
                case ClipType.ctIntersection: return C2.ClipType.Intersection;
                case ClipType.ctUnion: return C2.ClipType.Union;
                case ClipType.ctDifference: return C2.ClipType.Difference;
                default: return C2.ClipType.Xor;
            }
        }

        /// <summary>
        /// Clipper2 takes one fill rule for both subject and clip paths, so the subject's is used.
        /// </summary>
        public bool Execute(ClipType clipType, PolyTree polytree, PolyFillType subjFillType, PolyFillType clipFillType)
        {
            var clipper = new C2.Clipper64();
            clipper.PreserveCollinear = PreserveCollinear;
            clipper.ReverseSolution = ReverseSolution;
            var carrier = new ZCarrier();
            foreach (var path in mSubjects)
            {
                clipper.AddSubject(ZCarrier.ToPath64(path));
                carrier.AddPath(path, true);
            }
            foreach (var path in mClips)
            {
                clipper.AddClip(ZCarrier.ToPath64(path));
                carrier.AddPath(path, true);
            }
            foreach (var path in mOpenSubjects)
            {
                clipper.AddOpenSubject(ZCarrier.ToPath64(path));
                carrier.AddPath(path, false);
            }
            var tree = new C2.PolyTree64();
            var open = new C2.Paths64();
            bool ok = clipper.Execute(ToClipType(clipType), ToFillRule(subjFillType), tree, open);
            polytree.Clear();
            carrier.BuildTree(tree, polytree, ZFillFunction);
            foreach (var path in open)
            {
                polytree.AddChild(carrier.Restore(path, ZFillFunction), false, true);
            }
            return ok;
        }
    }
}
