// Part of the ClipperLib stand-in (see IntPoint.cs): the result tree of a clip. The root's
// children are outer polygons, their children holes, and so on.
using System.Collections.Generic;

namespace ClipperLib
{
    public class PolyNode
    {
        internal List<IntPoint> m_polygon = new List<IntPoint>();
        internal List<PolyNode> m_Childs = new List<PolyNode>();

        public List<IntPoint> Contour { get { return m_polygon; } }
        public List<PolyNode> Childs { get { return m_Childs; } }
        public int ChildCount { get { return m_Childs.Count; } }
        public PolyNode Parent { get; internal set; }
        public bool IsHole { get; internal set; }
        public bool IsOpen { get; internal set; }

        internal PolyNode AddChild(List<IntPoint> polygon, bool isHole, bool isOpen)
        {
            var child = new PolyNode { m_polygon = polygon, Parent = this, IsHole = isHole, IsOpen = isOpen };
            m_Childs.Add(child);
            return child;
        }
    }

    public class PolyTree : PolyNode
    {
        public void Clear()
        {
            m_Childs.Clear();
        }
    }
}
