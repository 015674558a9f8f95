/*
 * Describes one category; MainId names its parent group, with 0 as the top level.
 */
using System;

namespace SelveLio.Model
{
    public class MMCategoryItem
    {
        public Int64 Id;

        public string Name;

        public string Description;

        public Boolean IsMain = false;

        public Int64 MainId = 0;
    }
}
