namespace Assets.Script.Common
{
    /// <summary>
    /// Where a point came from: its contour and its index in that contour. -1 means "no source",
    /// and default(ZType) reads as (-1, -1), so points the tessellator or Clipper create without a
    /// source agree with the callers' -1 tests.
    /// </summary>
    public struct ZType
    {
        // Stored one higher, so the all-zero default decodes as -1.
        private int mContourIndex;
        private int mIndex;

        public ZType(int contourIndex, int index)
        {
            mContourIndex = contourIndex + 1;
            mIndex = index + 1;
        }

        public int ContourIndex
        {
            get { return mContourIndex - 1; }
            set { mContourIndex = value + 1; }
        }

        public int Index
        {
            get { return mIndex - 1; }
            set { mIndex = value + 1; }
        }

        public override string ToString() { return "(" + ContourIndex + ", " + Index + ")"; }
    }
}
