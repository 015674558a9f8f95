/*
 * Holds paths split into open lines and closed loops, kept in one list with all lines first and
 * all loops after, with LineCount marking the split. Builder collects points path by path and
 * Build hands its lists to a new Skeleton. Original links a derived skeleton to the one it came
 * from, or to itself.
 */
using Assets.Script.Common;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Script.GlyphProccessing
{
    public class Skeleton
    {
        private Skeleton(List<ContourList<IndexedDoubleVector2>> paths, int lineCount, Skeleton original)
        {
            Original = original;
            if (Original == null)
            {
                Original = this;
            }
            LineCount = lineCount;
            Paths = paths;
        }
        public Skeleton Original { get; private set; }
        public List<ContourList<IndexedDoubleVector2>> Paths { get; private set; }
        public int LoopCount
        {
            get
            {
                return Paths.Count - LineCount;
            }
        }
        public int LineCount { get; private set; }

        /// <summary>
        /// Loop k sits after all lines: with 3 lines, loop 0 is Paths[3].
        /// </summary>
        public int GetLoopAbsoluteIndex(int loopIndex)
        {
            return loopIndex + LineCount;
        }

        public void AddGizmos()
        {
            for (int i = 0; i < Paths.Count; i++)
            {
                var path = Paths[i];
                for (int j = 0; j < path.Count - 1; j++)
                {
                }
            }
        }

        public void Dispose()
        {
            CommonInstances.IndexedVectorContourPool.ClaimAllContour(Paths);
        }

        public class Builder
        {
            public List<ContourList<IndexedDoubleVector2>> Loops { get; private set; }
            public List<ContourList<IndexedDoubleVector2>> Lines { get; private set; }
            private ContourList<IndexedDoubleVector2> CurrentPath;

            public Builder()
            {
                Loops = CommonInstances.IndexedVectorContourPool.ContourPool.Get();
                Lines = CommonInstances.IndexedVectorContourPool.ContourPool.Get();
            }

            /// <summary>
            /// Each path begins with StartPath; AddPoint and EndPath act on the path it opened.
            /// </summary>
            public void StartPath()
            {
                CurrentPath = CommonInstances.IndexedVectorContourPool.ListPool.Get();
            }
            public void AddPoint(IndexedDoubleVector2 point)
            {
                CurrentPath.Add(point);
            }
            public void EndPath()
            {
                // A path counts as a loop when it has more than one point and its first and last
                // points are equal; anything else goes to Lines.
                if (CurrentPath.Count > 1 && CurrentPath[0].Vector == CurrentPath[CurrentPath.Count - 1].Vector)
                {
                    Loops.Add(CurrentPath);
                }
                else
                {
                    Lines.Add(CurrentPath);
                }
                CurrentPath = null;
            }

            /// <summary>
            /// Loops are appended to Lines, which becomes the new skeleton's Paths; the Loops
            /// container goes back to the pool. A null original makes the skeleton its own
            /// original.
            /// </summary>
            public Skeleton Build(Skeleton original)
            {
                int lineCount = Lines.Count;
                Lines.AddRange(Loops);
                CommonInstances.IndexedVectorContourPool.ContourPool.Claim(Loops);
                return new Skeleton(Lines, lineCount, original);
            }
        }
    }
}
