using System.Collections.Generic;

namespace Assets.Script.Common
{
    /// <summary>
    /// Maps one source to every item made from it (one source contour can come back from the
    /// tessellator as several contours). A source with no items maps to an empty sequence.
    /// </summary>
    public class OneToManyMap<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> mMap = new Dictionary<TKey, List<TValue>>();
        private static readonly List<TValue> Empty = new List<TValue>();

        public void AppendMapping(TKey key, TValue value)
        {
            List<TValue> list;
            if (!mMap.TryGetValue(key, out list))
            {
                list = new List<TValue>();
                mMap.Add(key, list);
            }
            list.Add(value);
        }

        public IEnumerable<TValue> GetMapping(TKey key)
        {
            List<TValue> list;
            return mMap.TryGetValue(key, out list) ? list : Empty;
        }

        public void Clear()
        {
            mMap.Clear();
        }
    }
}
