// Stand-in for UnityEngine.UI.Image: shows a Sprite; SetNativeSize sizes the RectTransform to the sprite.
namespace UnityEngine.UI
{
    public partial class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public override void SetNativeSize()
        {
            if (m_Sprite == null) return;
            // Unity divides by the sprite's pixels per unit over the canvas's reference (100).
            float pixelsPerUnit = m_Sprite.pixelsPerUnit / 100f;
            float w = m_Sprite.rect.width / pixelsPerUnit;
            float h = m_Sprite.rect.height / pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(w, h);
        }
    }
}
