/*
 * Enumerations for the Clipper polygon library: polygon roles, boolean clip operations, fill
 * rules, offset join and end styles, plus internal edge-side and direction flags.
 */
using System;
using Object = System.Object;

namespace ClipperLib
{
    public enum PolyType { ptSubject, ptClip };
    public enum ClipType { ctIntersection, ctUnion, ctDifference, ctXor };
    public enum PolyFillType { pftEvenOdd, pftNonZero, pftPositive, pftNegative };

    public enum JoinType { jtSquare, jtRound, jtMiter };
    public enum EndType { etClosedPolygon, etClosedLine, etOpenButt, etOpenSquare, etOpenRound };

    internal enum EdgeSide { esLeft, esRight };
    internal enum Direction { dRightToLeft, dLeftToRight };
}
