using Assets.Script.Common;
using Assets.Script.GlyphProccessing.ContourConnector;
using ClipperLib;
using LibTessDotNet;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.GlyphProccessing
{
    /// <summary>
    /// Pools and scratch objects shared by the glyph processing classes. They are reused on every
    /// call, so the processing runs on one thread at a time.
    /// </summary>
    public static class CommonInstances
    {
        public static readonly ContourPoolManager<DoubleVector2> Vector2ContourPool = new ContourPoolManager<DoubleVector2>();
        public static readonly ContourPoolManager<IndexedDoubleVector2> IndexedVectorContourPool = new ContourPoolManager<IndexedDoubleVector2>();

        public static readonly Dictionary<ContourList<DoubleVector2>, ContourList<DoubleVector2>> FilterMap =
            new Dictionary<ContourList<DoubleVector2>, ContourList<DoubleVector2>>();
        public static readonly Dictionary<ContourList<IndexedDoubleVector2>, ContourList<IndexedDoubleVector2>> IndexedFilterMap =
            new Dictionary<ContourList<IndexedDoubleVector2>, ContourList<IndexedDoubleVector2>>();
        public static readonly Dictionary<ContourList<DoubleVector2>, ContourList<IndexedDoubleVector2>> ConversionMap =
            new Dictionary<ContourList<DoubleVector2>, ContourList<IndexedDoubleVector2>>();
        public static readonly OneToManyMap<ContourList<DoubleVector2>, ContourList<IndexedDoubleVector2>> MultipleConversionMap =
            new OneToManyMap<ContourList<DoubleVector2>, ContourList<IndexedDoubleVector2>>();
        public static readonly OneToManyMap<ContourList<IndexedDoubleVector2>, ContourList<IndexedDoubleVector2>> IndexedMultipleConversionMap =
            new OneToManyMap<ContourList<IndexedDoubleVector2>, ContourList<IndexedDoubleVector2>>();

        public static readonly List<ContourVertex> mTessList = new List<ContourVertex>();
        public static readonly List<IntPoint> mClipperList = new List<IntPoint>();
        public static readonly List<List<IntPoint>> mSolutions = new List<List<IntPoint>>();
        public static readonly ClipperOffset ClipperOffset = new ClipperOffset();
        internal static readonly Connector ContourConnector = new Connector();
        public static readonly List<Vector3> SmoothList = new List<Vector3>();
        public static readonly List<double> mDoubleList = new List<double>();
    }
}
