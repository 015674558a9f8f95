/*
 * Base for skeleton filters, each mapping an input skeleton and a settings map to a new skeleton.
 */
using System.Collections.Generic;

namespace Assets.Script.GlyphProccessing.SkeletonFilters
{
    abstract class AbstractSkeletonFilter
    {
        public abstract Skeleton FilterSkeleton(
            Skeleton input,
            Dictionary<string, object> settings);
    }
}
