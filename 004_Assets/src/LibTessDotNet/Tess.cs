/*
 * Declares LibTessDotNet callback delegates and option enums: winding rules, output element types,
 * and how contour orientation is handled.
 */
namespace LibTessDotNet
{
    public delegate object CombineCallback(Vec3 position, object[] data, double[] weights);
    public delegate object EdgeVertexTouchCallback(object current);

    /// <summary>
    /// Standard winding tests: odd, nonzero, positive, negative, or absolute value at least two.
    /// </summary>
    public enum WindingRule
    {
        EvenOdd = 0,
        NonZero = 1,
        Positive = 2,
        Negative = 3,
        AbsGeqTwo = 4
    }
    public enum ElementType
    {
        Polygons = 0,
        ConnectedPolygons = 1,
        BoundaryContours = 2,
    }
    public enum ContourOrientation
    {
        Original = 0,   // Keep original contour unchanged
        Reverse,        // Reverse contour points
        Clockwise,      // Clockwise polygon
        CounterClockwise // Counter-clockwise polygon
    }
}
