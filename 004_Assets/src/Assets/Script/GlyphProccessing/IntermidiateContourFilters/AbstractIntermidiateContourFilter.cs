/*
 * Applies one pass of a subclass's filter to the plain-vector contours of an
 * IntermidiateContourData. RunFilter records the settings, runs PreFilter, then runs Filter, which
 * by default calls FilterAllElements on data.AllItems. FilterAllElements takes a pooled
 * replacement for each contour, copies its hole flag and lets FilterOne write the new points. It
 * then maps each parent reference to its replacement before swapping the replacements into the
 * list.
 */
using Assets.Script.Common;
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing.IntermidiateContourFilters
{
    abstract class AbstractIntermidiateContourFilter
    {
        protected Dictionary<string, object> Settings
        {
            get; private set;
        }

        public void RunFilter(
            IntermidiateContourData data,
            Dictionary<string, object> settings)
        {
            Settings = settings;
            PreFilter(data);
            Filter(data);
        }

        protected virtual void PreFilter(IntermidiateContourData data)
        {

        }

        protected virtual void Filter(IntermidiateContourData data)
        {
            FilterAllElements(data, data.AllItems);
        }

        protected void FilterAllElements(
            IntermidiateContourData data,
            List<ContourList<DoubleVector2>> elements)
        {
            // The map is a shared instance, cleared here; the parent lookups below need every
            // element of the list to be a key.
            var map = CommonInstances.FilterMap;
            map.Clear();

            for (int i = 0; i < elements.Count; i++)
            {
                ContourList<DoubleVector2> newContour = CommonInstances.Vector2ContourPool.ListPool.Get();
                map.Add(elements[i], newContour);
            }

            for (int i = 0; i < elements.Count; i++)
            {
                ContourList<DoubleVector2> newContour = map[elements[i]];
                newContour.IsHole = elements[i].IsHole;
                FilterOne(data, i, elements[i], newContour);

                foreach (var contour in elements[i].Parent)
                {
                    newContour.Parent.Add(map[contour]);
                }
            }

            // Old contours are claimed only after every parent link has been rebuilt, since those
            // lookups use them as keys.
            for (int i = 0; i < elements.Count; i++)
            {
                ContourList<DoubleVector2> cons = map[elements[i]];
                CommonInstances.Vector2ContourPool.ListPool.Claim(elements[i]);
                elements[i] = cons;
            }
        }

        protected abstract void FilterOne(
            IntermidiateContourData data,
            int contourIndex,
            ContourList<DoubleVector2> from,
            ContourList<DoubleVector2> to);
    }
}
