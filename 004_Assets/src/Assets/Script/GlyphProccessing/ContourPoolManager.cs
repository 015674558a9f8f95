/*
 * Keeps pools of contour lists and of lists of contours, each built with a factory and a delegate
 * that clears the list. ClaimAllContour passes every inner contour to ListPool before handing the
 * outer list to ContourPool.
 */
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing
{
    public class ContourPoolManager<T>
    {
        public readonly ObjectPooler<ContourList<T>> ListPool = new
            ObjectPooler<ContourList<T>>(() => new ContourList<T>(), list => list.Clear());
        public readonly ObjectPooler<List<ContourList<T>>> ContourPool = new
            ObjectPooler<List<ContourList<T>>>(() => new List<ContourList<T>>(), list => list.Clear());

        public void ClaimAllContour(List<ContourList<T>> contour)
        {
            for (int i = 0; i < contour.Count; ++i)
            {
                ListPool.Claim(contour[i]);
            }
            ContourPool.Claim(contour);
        }
    }
}
