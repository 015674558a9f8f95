// Stands in for VoronoiLib (Zalgo2462's Fortune's-algorithm Voronoi library, with the project's
// Index and Contour on a site). Written from the callers in 004_Assets (VoronoiDiagramImplementation).
// The sweep event interface is the project's fragment in 004_Assets/src/VoronoiLib.
namespace VoronoiLib.Structures
{
    public class FortuneSite
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        /// <summary>
        /// The project's tags: which contour the site lies on and its index there.
        /// </summary>
        public int Index { get; set; }
        public int Contour { get; set; }

        public FortuneSite(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A Voronoi vertex; edges meeting at one vertex share the same object.
    /// </summary>
    public class VPoint
    {
        public double X { get; private set; }
        public double Y { get; private set; }

        internal VPoint(double x, double y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// The part of the border between the cells of Left and Right that lies in the box; Left is
    /// the site on the left going from Start to End.
    /// </summary>
    public class VEdge
    {
        public VPoint Start { get; internal set; }
        public VPoint End { get; internal set; }
        public FortuneSite Left { get; private set; }
        public FortuneSite Right { get; private set; }

        internal VEdge(VPoint start, VPoint end, FortuneSite left, FortuneSite right)
        {
            Start = start;
            End = end;
            Left = left;
            Right = right;
        }
    }
}
