/*
 * Stores a point's two double coordinates, which are fixed once the constructor sets them because
 * the setters are private.
 */
using Assets.Script.Common;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram
{
    class VoronoiVertex
    {
        public double X { get; private set; }
        public double Y { get; private set; }

        /// <summary>
        /// Creates a new DoubleVector2 from the current coordinates on every call.
        /// </summary>
        public DoubleVector2 ToDoubleVector()
        {
            return new DoubleVector2(X, Y);
        }

        public VoronoiVertex(double x, double y)
        {
            X = x;
            Y = y;
        }
    }
}
