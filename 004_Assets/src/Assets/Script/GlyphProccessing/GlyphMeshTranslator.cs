/*
 * Turns a glyph outline, delivered through IGlyphTranslator callbacks, into a Clipper PolyTree of
 * simplified polygons. Straight steps add points directly, while quadratic and cubic curves are
 * flattened into a point count proportional to their estimated length. Each finished contour goes
 * to Clipper as a closed subject path, and EndRead runs the Clipper operation that resolves
 * overlaps and stores the result in GlyphData. Calls must follow the order BeginRead, then per
 * contour MoveTo, any steps and CloseContour, then EndRead, because steps write into the list
 * MoveTo opens and CloseContour clears.
 */
using Assets.Script.Common;
using ClipperLib;
using LibTessDotNet;
using System.Collections.Generic;
using Typography.OpenFont;

namespace Assets.Script.GlyphProccessing
{
    class GlyphMeshTranslator : IGlyphTranslator
    {
        Clipper mClipper = new Clipper();
        /// <summary>
        /// Chords used to estimate a curve's length; more chords give a closer estimate.
        /// </summary>
        public int LengthSteps = 20;
        /// <summary>
        /// Curve points per unit of estimated length; GlyphPipeline sets it through its own
        /// property.
        /// </summary>
        public double VerticesPerUnit = 10;
        private List<IntPoint> mCurrentContour = new List<IntPoint>();
        private List<int> mTriangles = new List<int>();
        private Tess mTess;
        /// <summary>
        /// Replaced by a new PolyTree at each EndMesh, so a tree read earlier keeps the old result.
        /// </summary>
        public PolyTree GlyphData { get; private set; }

        /// <summary>
        /// Clears Clipper so paths from a previous glyph do not carry over; StrictlySimple splits
        /// touching output into simple polygons and PreserveCollinear keeps points on straight
        /// runs.
        /// </summary>
        public void StartMesh()
        {
            if (GlyphData == null)
            {
                GlyphData = new PolyTree();
            }
            mClipper.Clear();
            mClipper.ZFillFunction = ClipperOffset.zFuncGizmo;
            mClipper.StrictlySimple = true;
            mClipper.PreserveCollinear = true;
            mTess = new Tess();

            mHasValues = false;
            mCurrentContour = null;
        }

        /// <summary>
        /// Last point added; curve sampling starts from it, so every step updates it.
        /// </summary>
        private DoubleVector2 activePoint;
        private bool mHasValues;
        public void StartContour(DoubleVector2 point)
        {
            mHasValues = true;
            activePoint = point;
            mCurrentContour = new List<IntPoint>();
            mCurrentContour.Add(CommonMethods.Vector2ToIntPoint(point));
        }

        public void StepTo(DoubleVector2 point)
        {
            mCurrentContour.Add(CommonMethods.Vector2ToIntPoint(point));
            activePoint = point;
        }

        public void EndContour()
        {
            mClipper.AddPath(mCurrentContour, PolyType.ptSubject, true);
            mCurrentContour = null;
        }

        /// <summary>
        /// Sums LengthSteps chords between points from de Casteljau's construction; p1 stays the
        /// curve start while p2 trails the previous sample. The sum never exceeds the true arc
        /// length and equals it for a straight segment.
        /// </summary>
        public double QuadraticCurveLength(DoubleVector2 control, DoubleVector2 point)
        {
            var length = 0.0;
            var p1 = activePoint;
            var p2 = activePoint;
            for (int i = 1; i <= LengthSteps; ++i)
            {
                var t = ((double)i) / LengthSteps;
                var M = DoubleVector2.Lerp(p1, control, t);
                var N = DoubleVector2.Lerp(control, point, t);
                var C = DoubleVector2.Lerp(M, N, t);

                length += DoubleVector2.Distance(p2, C);
                p2 = C;
            }
            return length;
        }

        public void QuadraticCurveTo(DoubleVector2 control, DoubleVector2 point)
        {
            var p0 = activePoint;
            // Example: an estimated length of 2.37 at 10 vertices per unit truncates to 23
            // segments; a very short curve still gets one, so the end point is always added.
            var segmentCount = (int)(QuadraticCurveLength(control, point) * VerticesPerUnit);
            if (segmentCount <= 0)
                segmentCount = 1;
            // Sampling starts at t = 1/segmentCount because the start point is already in the
            // contour, and ends at t = 1 exactly on the end point.
            for (int i = 1; i <= segmentCount; ++i)
            {
                var t = ((double)i) / segmentCount;
                var M = DoubleVector2.Lerp(p0, control, t);
                var N = DoubleVector2.Lerp(control, point, t);
                var C = DoubleVector2.Lerp(M, N, t);
                StepTo(C);
            }
        }

        /// <summary>
        /// Same chord estimate as the quadratic case, with one more interpolation level for the
        /// second control point.
        /// </summary>
        public double CubicCurveLength(DoubleVector2 control1, DoubleVector2 control2, DoubleVector2 point)
        {
            var length = 0.0;
            var p1 = activePoint;
            var p2 = activePoint;
            for (int i = 1; i <= LengthSteps; ++i)
            {
                var t = ((double)i) / LengthSteps;
                var M = DoubleVector2.Lerp(p1, control1, t);
                var N = DoubleVector2.Lerp(control1, control2, t);
                var K = DoubleVector2.Lerp(control2, point, t);
                var P = DoubleVector2.Lerp(M, N, t);
                var Q = DoubleVector2.Lerp(N, K, t);
                var C = DoubleVector2.Lerp(P, Q, t);

                length += DoubleVector2.Distance(p2, C);
                p2 = C;
            }
            return length;
        }

        public void CubicCurveTo(DoubleVector2 control1, DoubleVector2 control2, DoubleVector2 point)
        {
            var p0 = activePoint;
            var segmentCount = (int)(CubicCurveLength(control1, control2, point) * VerticesPerUnit);
            if (segmentCount <= 0)
                segmentCount = 1;
            for (int i = 1; i <= segmentCount; ++i)
            {
                var t = ((double)i) / segmentCount;
                var M = DoubleVector2.Lerp(p0, control1, t);
                var N = DoubleVector2.Lerp(control1, control2, t);
                var K = DoubleVector2.Lerp(control2, point, t);
                var P = DoubleVector2.Lerp(M, N, t);
                var Q = DoubleVector2.Lerp(N, K, t);
                var C = DoubleVector2.Lerp(P, Q, t);
                StepTo(C);
            }
        }

        /// <summary>
        /// A difference with only subject paths and no clip paths leaves the union of the subjects
        /// under the non-zero rule, merging overlapping or self-crossing contours.
        /// </summary>
        private PolyTree SimplifyPolygon()
        {
            var solution = new PolyTree();
            mClipper.Execute(ClipType.ctDifference, solution, PolyFillType.pftNonZero, PolyFillType.pftNonZero);
            return solution;
        }

        private void ConstructContours()
        {
            GlyphData = SimplifyPolygon();
        }

        public void EndMesh()
        {
            ConstructContours();
        }

        /// <summary>
        /// contourCount is not read; the translator starts clean for each read.
        /// </summary>
        public void BeginRead(int contourCount)
        {
            StartMesh();
        }

        public void EndRead()
        {
            EndMesh();
        }

        public void MoveTo(float x0, float y0)
        {
            StartContour(new DoubleVector2(x0, y0));
        }

        public void LineTo(float x1, float y1)
        {
            StepTo(new DoubleVector2(x1, y1));
        }

        public void Curve3(float x1, float y1, float x2, float y2)
        {
            QuadraticCurveTo(new DoubleVector2(x1, y1), new DoubleVector2(x2, y2));
        }

        public void Curve4(float x1, float y1, float x2, float y2, float x3, float y3)
        {
            CubicCurveTo(new DoubleVector2(x1, y1), new DoubleVector2(x2, y2), new DoubleVector2(x3, y3));
        }

        public void CloseContour()
        {
            EndContour();
        }
    }
}
