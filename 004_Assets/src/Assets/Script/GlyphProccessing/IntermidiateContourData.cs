/*
 * Converts a Clipper PolyTree into contours of double vectors, marking each as hole or solid and
 * recording the contour that encloses it. All solids are stored before all holes, and SolidCount
 * marks where the holes begin.
 */
using Assets.Script.Common;
using ClipperLib;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing
{
    public class IntermidiateContourData : BaseContourData<DoubleVector2>
    {
        #region Clipper Serialization extensions

        /// <summary>
        /// The temporary solid and hole lists come from the pool and go back once their contours
        /// are copied into AllItems.
        /// </summary>
        public IntermidiateContourData(PolyTree tree) : base(CommonInstances.Vector2ContourPool)
        {
            var holes = mPoolManager.ContourPool.Get();
            var solids = mPoolManager.ContourPool.Get();
            TraverseTreeContour(tree, null, holes, solids);
            AllItems.AddRange(solids);
            SolidCount = AllItems.Count;
            AllItems.AddRange(holes);
            mPoolManager.ContourPool.Claim(holes);
            mPoolManager.ContourPool.Claim(solids);
        }

        /// <summary>
        /// Children of the node are outer contours parented to parent; their children are holes
        /// parented to them, and each hole's children recurse with that hole as parent. Top-level
        /// outer contours get no parent.
        /// </summary>
        private void TraverseTreeContour(PolyNode tree, ContourList<DoubleVector2> parent, List<ContourList<DoubleVector2>> holes, List<ContourList<DoubleVector2>> solids)
        {
            for (int i = 0; i < tree.ChildCount; i++)
            {
                var child = tree.Childs[i];
                var points = child.m_polygon;
                var cur = AddContour(points, parent, false, holes, solids);
                for (int j = 0; j < child.ChildCount; j++)
                {
                    var holeNode = child.Childs[j];
                    var holePoints = holeNode.m_polygon;
                    var holeContour = AddContour(holePoints, cur, true, holes, solids);
                    TraverseTreeContour(holeNode, holeContour, holes, solids);
                }
            }
        }

        private ContourList<DoubleVector2> AddContour(List<IntPoint> toAdd, ContourList<DoubleVector2> parent, bool isHole, List<ContourList<DoubleVector2>> holes, List<ContourList<DoubleVector2>> solids)
        {
            var cont = mPoolManager.ListPool.Get();
            for (int i = 0; i < toAdd.Count; i++)
            {
                cont.Add(CommonMethods.IntPointToDoubleVector2(toAdd[i]));
            }
            cont.IsHole = isHole;
            // Pooled lists may carry parents from earlier use, so the list is cleared before the
            // single parent, if any, is added.
            cont.Parent.Clear();
            if (parent != null)
                cont.Parent.Add(parent);
            if (isHole)
            {
                holes.Add(cont);
            }
            else
            {
                solids.Add(cont);
            }
            return cont;
        }

        #endregion
    }
}
