/*
 * Keeps a list of contours from a pool with the solids at the front and the holes after them, so
 * the single count SolidCount splits the two. RemoveAll keeps that split intact, detaches removed
 * contours from the Parent sets of the survivors and hands them back to the pool. Dispose gives
 * the whole list to the pool manager.
 */
using Assets.Script.GlyphProccessing;
using System;
using System.Collections.Generic;

namespace Assets.Script.Common
{
    /// <summary>
    /// A set of contours taken from a pool, solids stored first (0 to SolidCount-1), then holes.
    /// </summary>
    public class BaseContourData<T> : IDisposable
    {
        protected ContourPoolManager<T> mPoolManager;

        public List<ContourList<T>> AllItems { get; private set; }
        public int SolidCount { get; protected set; }
        /// <summary>
        /// With 5 contours and SolidCount 3, this gives 2.
        /// </summary>
        public int HoleCount { get { return AllItems.Count - SolidCount; } }

        public BaseContourData(ContourPoolManager<T> poolManager)
        {
            mPoolManager = poolManager;
            AllItems = mPoolManager.ContourPool.Get();
        }

        public bool IsHole(int contourIndex)
        {
            // There is no bounds check, so any index at or past SolidCount counts as a hole, even
            // one past the end.
            return contourIndex >= SolidCount;
        }

        public int TotalVertexCount()
        {
            int total = 0;
            for (int i = 0; i < AllItems.Count; i++)
            {
                total += AllItems[i].Count;
            }
            return total;
        }

        /// <summary>
        /// Removes the matching contours, keeping the order (so solids stay first), drops them from
        /// the parents of the others and gives them back to the pool.
        /// </summary>
        public int RemoveAll(Predicate<ContourList<T>> match)
        {
            var removed = new HashSet<ContourList<T>>();
            int removedSolids = 0;
            for (int i = 0; i < AllItems.Count; i++)
            {
                if (match(AllItems[i]))
                {
                    removed.Add(AllItems[i]);
                    // Solids are counted by their old positions, before the list shifts. With
                    // SolidCount 3, removing items 1 and 4 drops SolidCount to 2.
                    if (i < SolidCount)
                    {
                        removedSolids++;
                    }
                }
            }
            // When nothing matches, OnDatachanged is not called.
            if (removed.Count == 0)
            {
                return 0;
            }
            AllItems.RemoveAll(removed.Contains);
            SolidCount -= removedSolids;
            foreach (var contour in AllItems)
            {
                // This stops a surviving contour from keeping a parent that has gone back to the
                // pool.
                contour.Parent.RemoveWhere(removed.Contains);
            }
            foreach (var contour in removed)
            {
                mPoolManager.ListPool.Claim(contour);
            }
            OnDatachanged();
            return removed.Count;
        }

        protected virtual void OnDatachanged()
        {
        }

        public virtual void Dispose()
        {
            mPoolManager.ClaimAllContour(AllItems);
        }
    }
}
