/*
 * Runs one pass of a subclass's filter over every contour of an IndexedContourData. RunFilter
 * stores the settings, calls the PreFilter hook, then calls Filter, which by default hands
 * data.AllItems to FilterAllElements. That method pairs each contour with a fresh pooled contour
 * and copies its hole flag. It then lets FilterOne fill the new contour and re-points parent links
 * at the new contours. Finally it passes the old contours to the pool's Claim and swaps the new
 * ones into the list in place.
 */
using Assets.Script.Common;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing.IndexedContourFilters
{
    abstract class AbstractIndexedContourFilter
    {
        protected Dictionary<string, object> Settings
        {
            get; private set;
        }

        /// <summary>
        /// Settings is assigned before PreFilter because subclasses read it there.
        /// </summary>
        public void RunFilter(
            IndexedContourData data,
            Dictionary<string, object> settings)
        {
            Settings = settings;
            PreFilter(data);
            Filter(data);
        }

        protected virtual void PreFilter(IndexedContourData data)
        {

        }

        protected virtual void Filter(IndexedContourData data)
        {
            FilterAllElements(data, data.AllItems);
        }

        protected void FilterAllElements(
            IndexedContourData data,
            List<ContourList<IndexedDoubleVector2>> elements)
        {
            var map = CommonInstances.IndexedFilterMap;
            map.Clear();

            // Every replacement is allocated before any parent link is copied, so a parent later
            // in the list already has its counterpart in the map.
            for (int i = 0; i < elements.Count; i++)
            {
                ContourList<IndexedDoubleVector2> newContour = CommonInstances.IndexedVectorContourPool.ListPool.Get();
                map.Add(elements[i], newContour);
            }

            for (int i = 0; i < elements.Count; i++)
            {
                ContourList<IndexedDoubleVector2> newContour = map[elements[i]];
                newContour.IsHole = elements[i].IsHole;
                FilterOne(data, i, elements[i], newContour);

                foreach (var contour in elements[i].Parent)
                {
                    newContour.Parent.Add(map[contour]);
                }
            }

            // Old contours are claimed only after all parent links are rebuilt, since those
            // lookups use them as keys.
            for (int i = 0; i < elements.Count; i++)
            {
                ContourList<IndexedDoubleVector2> cons = map[elements[i]];
                CommonInstances.IndexedVectorContourPool.ListPool.Claim(elements[i]);
                elements[i] = cons;
            }
        }

        protected abstract void FilterOne(
            IndexedContourData data,
            int contourIndex,
            ContourList<IndexedDoubleVector2> from,
            ContourList<IndexedDoubleVector2> to);
    }
}
