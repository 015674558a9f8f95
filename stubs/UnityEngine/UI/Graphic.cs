// Stand-in for UnityEngine.UI.Graphic and MaskableGraphic: the base of the UI's visible components (Text,
// Image, RawImage). It keeps its colour and whether it takes raycasts; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;
        // The alpha a CrossFadeAlpha fades the renderer to (Unity keeps it apart from color).
        private float m_CrossFadeAlpha = 1f;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>Fades the rendered alpha; as nothing is drawn, the target alpha is kept at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            m_CrossFadeAlpha = alpha;
        }

        public virtual void SetNativeSize() { }

        /// <summary>Whether a raycast reaching this enabled graphic is not blocked by a CanvasGroup above it.</summary>
        internal bool Raycast()
        {
            if (!isActiveAndEnabled) return false;
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.blocksRaycasts) return false;
            }
            return true;
        }
    }

    public abstract partial class MaskableGraphic : Graphic
    {
    }
}
