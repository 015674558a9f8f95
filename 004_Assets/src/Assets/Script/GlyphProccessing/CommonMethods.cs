using Assets.Script.Common;
using ClipperLib;
using System;
using UnityEngine;

namespace Assets.Script.GlyphProccessing
{
    /// <summary>
    /// Conversions between glyph units, Clipper's integer space and mesh vectors, and the small
    /// geometry tests of the contour code.
    /// </summary>
    public static class CommonMethods
    {
        /// <summary>
        /// Clipper works on integers: one glyph unit is this many Clipper units.
        /// </summary>
        public const double ClipperScale = 1000000.0;

        public static double DoubleToClipperSpace(double value)
        {
            return value * ClipperScale;
        }

        public static IntPoint Vector2ToIntPoint(DoubleVector2 point)
        {
            return new IntPoint((long)Math.Round(point.x * ClipperScale), (long)Math.Round(point.y * ClipperScale));
        }

        public static IntPoint IntPointFromIndexedDoubleVector2(IndexedDoubleVector2 point)
        {
            var result = Vector2ToIntPoint(point.Vector);
            result.Z = point.Index;
            return result;
        }

        public static DoubleVector2 IntPointToDoubleVector2(IntPoint point)
        {
            return new DoubleVector2(point.X / ClipperScale, point.Y / ClipperScale);
        }

        public static Vector2 IntPointToVector2(IntPoint point)
        {
            return new Vector2((float)(point.X / ClipperScale), (float)(point.Y / ClipperScale));
        }

        public static Vector3 DoubleVectorToMeshVector(DoubleVector2 point)
        {
            return new Vector3((float)point.x, (float)point.y, 0f);
        }

        public static Vector3 MemberwiseMultiply(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        /// <summary>
        /// Outward normal of the edge p1 to p2 for contours that keep their inside on the left
        /// (solids counter-clockwise, holes clockwise): the edge direction turned right.
        /// </summary>
        public static DoubleVector2 getEdgeNormal(DoubleVector2 p1, DoubleVector2 p2)
        {
            var d = p2 - p1;
            return new DoubleVector2(d.y, -d.x).normalized;
        }

        /// <summary>
        /// True when target lies strictly inside the corner at source whose sides run to the
        /// previous point a and the next point b, on the inner (left) side of the contour; the
        /// corner may be wider than 180 degrees.
        /// </summary>
        public static bool IsInside(DoubleVector2 source, DoubleVector2 a, DoubleVector2 b, DoubleVector2 target)
        {
            var toNext = b - source;
            var toPrev = a - source;
            var toTarget = target - source;
            if (toTarget.sqrMagnitude == 0)
            {
                return false;
            }
            double corner = CounterClockwiseAngle(toNext, toPrev);
            double angle = CounterClockwiseAngle(toNext, toTarget);
            return angle > 0 && angle < corner;
        }

        private static double CounterClockwiseAngle(DoubleVector2 from, DoubleVector2 to)
        {
            double angle = Math.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y);
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }
    }
}
