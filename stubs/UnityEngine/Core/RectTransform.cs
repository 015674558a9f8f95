// Stand-in for UnityEngine.RectTransform: a Transform placed by anchors, pivot, anchored position and size
// delta inside its parent's rectangle (the arithmetic is Unity's; nothing drives sizes but the code).
using System;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {

        /// <summary>
        /// Size and position are recomputed from these fields on every read, and changing the
        /// anchors, pivot or size delta notifies only this object's own components.
        /// </summary>
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition = Vector2.zero, m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);
        float m_Z;

        public RectTransform() { }

        Rect ParentRect { get { var p = parent as RectTransform; return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f); } }
        Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                var lo = new Vector2(pr.x + m_AnchorMin.x * pr.width, pr.y + m_AnchorMin.y * pr.height);
                var hi = new Vector2(pr.x + m_AnchorMax.x * pr.width, pr.y + m_AnchorMax.y * pr.height);
                return new Vector2(lo.x + (hi.x - lo.x) * m_Pivot.x, lo.y + (hi.y - lo.y) * m_Pivot.y);
            }
        }
        internal override Vector3 GetLocalPosition() { var r = AnchorReference; return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_Z); }
        internal override void SetLocalPosition(Vector3 value) { var r = AnchorReference; m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_Z = value.z; }

        public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; Changed(); } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; Changed(); } }
        public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; Changed(); } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; Changed(); } }
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }

        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = (m_AnchorMax.x - m_AnchorMin.x) * pr.width + m_SizeDelta.x;
                float h = (m_AnchorMax.y - m_AnchorMin.y) * pr.height + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
        /// <summary>
        /// A null or too short array throws here, whereas Unity logs an error and returns without
        /// filling it.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            var m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }


        void Changed()
        {
            if (gameObject != null) Engine.SendToComponents(gameObject, "OnRectTransformDimensionsChange");
        }
    }
}
