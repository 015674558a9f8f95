/*
 * A double precision 2D vector with length, normalizing, interpolation, distance and dot product,
 * plus component-wise operators. Equality and hashing compare exact component values, which lets
 * points serve as dictionary keys.
 */
using System;
using System.Globalization;

namespace Assets.Script.Common
{
    /// <summary>
    /// Double precision 2D point of the glyph processing; equality is exact, so points can key
    /// dictionaries.
    /// </summary>
    public struct DoubleVector2 : IEquatable<DoubleVector2>
    {
        public double x;
        public double y;

        public DoubleVector2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Comparing squared lengths avoids the square root when only the order of lengths matters.
        /// </summary>
        public double sqrMagnitude { get { return x * x + y * y; } }
        public double magnitude { get { return Math.Sqrt(x * x + y * y); } }

        /// <summary>
        /// A zero vector stays zero.
        /// </summary>
        public DoubleVector2 normalized
        {
            get
            {
                var m = magnitude;
                // For example, (3, 4) has magnitude 5 and gives (0.6, 0.8).
                return m > 0 ? new DoubleVector2(x / m, y / m) : new DoubleVector2();
            }
        }

        public static DoubleVector2 Lerp(DoubleVector2 a, DoubleVector2 b, double t)
        {
            // t is not clamped: with a = (0, 0) and b = (2, 4), t = 0.5 gives (1, 2) and t = 2
            // gives (4, 8).
            return new DoubleVector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static double Distance(DoubleVector2 a, DoubleVector2 b) { return (a - b).magnitude; }
        public static double Dot(DoubleVector2 a, DoubleVector2 b) { return a.x * b.x + a.y * b.y; }

        public static DoubleVector2 operator +(DoubleVector2 a, DoubleVector2 b) { return new DoubleVector2(a.x + b.x, a.y + b.y); }
        public static DoubleVector2 operator -(DoubleVector2 a, DoubleVector2 b) { return new DoubleVector2(a.x - b.x, a.y - b.y); }
        public static DoubleVector2 operator -(DoubleVector2 a) { return new DoubleVector2(-a.x, -a.y); }
        public static DoubleVector2 operator *(DoubleVector2 a, double d) { return new DoubleVector2(a.x * d, a.y * d); }
        public static DoubleVector2 operator *(double d, DoubleVector2 a) { return new DoubleVector2(a.x * d, a.y * d); }
        public static DoubleVector2 operator /(DoubleVector2 a, double d) { return new DoubleVector2(a.x / d, a.y / d); }
        /// <summary>
        /// There is no tolerance, so (0.1 + 0.2, 0) does not equal (0.3, 0), and a NaN component
        /// never equals anything.
        /// </summary>
        public static bool operator ==(DoubleVector2 a, DoubleVector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(DoubleVector2 a, DoubleVector2 b) { return !(a == b); }

        public bool Equals(DoubleVector2 other) { return this == other; }
        public override bool Equals(object obj) { return obj is DoubleVector2 && this == (DoubleVector2)obj; }
        /// <summary>
        /// Multiplication binds tighter than XOR, so the expression is (hash of x times 397) XOR
        /// (hash of y). This makes (a, b) and (b, a) usually hash apart.
        /// </summary>
        public override int GetHashCode() { return x.GetHashCode() * 397 ^ y.GetHashCode(); }
        /// <summary>
        /// The invariant culture keeps '.' as the decimal separator, so (1.5, 2) prints as "(1.5,
        /// 2)" on every system.
        /// </summary>
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0}, {1})", x, y); }
    }
}
