namespace Assets.Script.Common
{
    /// <summary>
    /// A contour point with the ZType of the source point it stands for.
    /// </summary>
    public struct IndexedDoubleVector2
    {
        public DoubleVector2 Vector;
        public ZType Index;

        public IndexedDoubleVector2(DoubleVector2 vector, ZType index)
        {
            Vector = vector;
            Index = index;
        }

        public override string ToString() { return Vector + " " + Index; }
    }
}
