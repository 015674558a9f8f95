/*
 * Holds a flat list of category items and, after deserialization, groups them by MainId so a
 * category's children can be found by its id. MainCategories returns the group keyed 0, the
 * default MainId of an item. A missing key gives a fresh empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelveLio.Model
{
    public class MMCategory : MMModel
    {
        public List<MMCategoryItem> List;

        public Dictionary<Int64, List<MMCategoryItem>> CategoiesGroup;

        public List<MMCategoryItem> MainCategories
        {
            get
            {
                if(!CategoiesGroup.ContainsKey(0))
                {
                    return new List<MMCategoryItem>();
                }
                return CategoiesGroup[0];
            }
        }

        /// <summary>
        /// Example: items with MainId 5 come back from this[5]; an unknown id returns a new empty
        /// list, so adding to it changes nothing stored.
        /// </summary>
        public List<MMCategoryItem> this[Int64 id]
        {
            get
            {
                if(!CategoiesGroup.ContainsKey(id))
                {
                    return new List<MMCategoryItem>();
                }
                return CategoiesGroup[id];
            }
        }

        [OnDeserialized]
        public void OnAfterDeserialize(StreamingContext context)
        {
            // Rebuilt on every deserialization; until this runs CategoiesGroup is null and both
            // lookups would throw.
            CategoiesGroup = new Dictionary<Int64, List<MMCategoryItem>>();
            foreach(MMCategoryItem item in List)
            {
                if(!CategoiesGroup.ContainsKey(item.MainId))
                {
                    CategoiesGroup.Add(item.MainId, new List<MMCategoryItem>());
                }

                CategoiesGroup[item.MainId].Add(item);
            }
        }
    }
}
