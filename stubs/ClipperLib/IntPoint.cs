// Stands in for ClipperLib (Angus Johnson's Clipper 6, as modified for this project: a point's Z
// is a ZType telling which source point it came from). The clipping itself is handed on to the
// Clipper2 package; Clipper2 has no Z in its build, so this replacement carries each point's Z
// itself (ZCarrier). The enums are the project's fragment in 004_Assets/src/ClipperLib.
using Assets.Script.Common;

namespace ClipperLib
{
    /// <summary>
    /// An integer point; Z rides along and is not part of equality.
    /// </summary>
    public struct IntPoint
    {
        public long X;
        public long Y;
        public ZType Z;

        public IntPoint(long x, long y)
        {
            X = x;
            Y = y;
            Z = default(ZType);
        }

        public IntPoint(long x, long y, ZType z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static bool operator ==(IntPoint a, IntPoint b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(IntPoint a, IntPoint b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is IntPoint && this == (IntPoint)obj; }
        public override int GetHashCode() { return X.GetHashCode() * 397 ^ Y.GetHashCode(); }
        public override string ToString() { return "(" + X + ", " + Y + ") " + Z; }
    }

    /// <summary>
    /// Called for a result point that is no input point (where two edges cross); it sets pt.Z
    /// from the two edges bot1-top1 and bot2-top2.
    /// </summary>
    public delegate void ZFillCallback(IntPoint bot1, IntPoint top1, IntPoint bot2, IntPoint top2, ref IntPoint pt);
}
