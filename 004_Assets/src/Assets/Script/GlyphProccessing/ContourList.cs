/*
 * Contour point list that also records parent contours, a hole flag and per-point normals; Clear
 * empties Parent with the points but keeps IsHole and Normals.
 */
using Assets.Script.Common;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing
{
    public class ContourList<T> : ThetaList.SimpleList<T>
    {
        public HashSet<ContourList<T>> Parent { get; private set; }
        public bool IsHole { get; set; }
        public ContourList<DoubleVector2> Normals { get; set; }

        public ContourList()
        {
            Parent = new HashSet<ContourList<T>>();
        }

        public override void Clear()
        {
            base.Clear();
            Parent.Clear();
        }
    }
}
