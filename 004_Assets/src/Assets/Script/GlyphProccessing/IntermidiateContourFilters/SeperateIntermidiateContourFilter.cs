/*
 * Nudges points that several contours of the same kind share, so each shared position stays with
 * only one contour. PreFilter maps every solid point, and separately every hole point, to the
 * index of a contour holding it. FilterOne copies a contour, then moves each point whose map entry
 * names another contour a small step toward its neighbours.
 */
using Assets.Script.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.GlyphProccessing.IntermidiateContourFilters
{
    /// <summary>
    /// Move points that are shared with other contours.
    /// </summary>
    class SeperateIntermidiateContourFilter : AbstractIntermidiateContourFilter
    {
        /// <summary>
        /// Filter one element
        /// </summary>
        protected override void FilterOne(
            IntermidiateContourData data,
            int contourIndex,
            ContourList<DoubleVector2> from,
            ContourList<DoubleVector2> to)
        {
            to.AddRange(from);

            if (data.IsHole(contourIndex))
            {
                SeperateData(mHolesDictionary, contourIndex, to);
            }
            else
            {
                SeperateData(mSolidsDictionary, contourIndex, to);
            }
        }

        Dictionary<DoubleVector2, int> mSolidsDictionary
            = new Dictionary<DoubleVector2, int>();

        Dictionary<DoubleVector2, int> mHolesDictionary
            = new Dictionary<DoubleVector2, int>();

        private void PrepareDictionary(
            Dictionary<DoubleVector2, int> dic,
            List<ContourList<DoubleVector2>> data,
            int start,
            int count)
        {
            dic.Clear();
            for (int i = 0; i < count; i++)
            {
                ContourList<DoubleVector2> contour = data[i + start];
                for (int j = 0; j < contour.Count; j++)
                {
                    // A later contour overwrites an earlier one, so a shared point stays put only
                    // in the highest-indexed contour holding it.
                    dic[contour[j]] = i + start;
                }
            }
        }

        private void SeperateData(
            Dictionary<DoubleVector2, int> dic,
            int contourIndex,
            ContourList<DoubleVector2> data)
        {
            for (int i = 0; i < data.Count; i++)
            {
                Debug.Log(data[i]);
                // The dictionary indexer throws when the point is missing, so the contour must
                // have been mapped by PreFilter in the matching dictionary. Points are moved in
                // order, so a later point's retraction sees its already moved predecessor.
                if (dic[data[i]] != contourIndex)
                {
                    RetractPoint(data, i);
                }
            }
        }

        private void RetractPoint(ContourList<DoubleVector2> contour, int pointIndex)
        {
            int prevPoint = pointIndex - 1;
            if (prevPoint < 0)
            {
                prevPoint = contour.Count - 1;
            }
            int nextPoint = (pointIndex + 1) % contour.Count;

            DoubleVector2 prev = contour[prevPoint];
            DoubleVector2 next = contour[nextPoint];
            DoubleVector2 point = contour[pointIndex];

            // The direction is the normalised mean of the vectors to both neighbours: point (0,0)
            // between (-1,1) and (1,1) gives (0,1), so it moves RetractEpsilon straight up.
            DoubleVector2 direction =
                (((prev - point) + (next - point)) * 0.5).normalized;

            contour[pointIndex] = point + direction * GlyphProccessingConfig.RetractEpsilon;
        }

        protected override void PreFilter(IntermidiateContourData data)
        {
            // Solids must fill the first SolidCount entries of AllItems and holes the next
            // HoleCount. The stored values are AllItems indices, matching the contourIndex that
            // FilterOne receives.
            PrepareDictionary(mSolidsDictionary, data.AllItems, 0, data.SolidCount);
            PrepareDictionary(mHolesDictionary, data.AllItems, data.SolidCount, data.HoleCount);
        }
    }
}
