/*
 * Holds one input point's position with the contour number and point index it came from; only the
 * constructor sets them, and ModifyContourIndices copies Contour and Index onto outline points.
 */
using Assets.Script.Common;
using System;
using VoronoiLib.Structures;

namespace Assets.Script.GlyphProccessing.VoronoiDiagram
{
    class VoronoiSite
    {
        public double X { get; private set; }
        public double Y { get; private set; }

        public int Contour { get; private set; }
        public int Index { get; private set; }





        public DoubleVector2 ToDoubleVector()
        {
            return new DoubleVector2(X, Y);
        }

        public VoronoiSite(double x, double y, int contour, int index)
        {
            X = x;
            Y = y;
            Contour = contour;
            Index = index;
        }


    }
}
