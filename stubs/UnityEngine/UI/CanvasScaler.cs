// Stand-in for UnityEngine.UI.CanvasScaler: each frame sets the scale factor of its root canvas from the
// screen size as Unity does (constant pixel size: 1; scale with screen size: by the reference resolution and
// the match mode).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight = 0, Expand = 1, Shrink = 2 }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private ScreenMatchMode m_ScreenMatchMode = ScreenMatchMode.MatchWidthOrHeight;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [Range(0, 1)] [SerializeField] private float m_MatchWidthOrHeight = 0;

        public ScaleMode uiScaleMode { get { return m_UiScaleMode; } set { m_UiScaleMode = value; } }
        public ScreenMatchMode screenMatchMode { get { return m_ScreenMatchMode; } set { m_ScreenMatchMode = value; } }
        public Vector2 referenceResolution { get { return m_ReferenceResolution; } set { m_ReferenceResolution = value; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            Handle();
        }

        protected virtual void Update()
        {
            Handle();
        }

        private void Handle()
        {
            var canvas = GetComponent<Canvas>();
            // A world-space canvas is left untouched here, while Unity sets its scale factor from
            // the dynamic pixels per unit.
            if (canvas == null || !canvas.isRootCanvas || canvas.renderMode == RenderMode.WorldSpace) return;
            // Constant physical size also ends at 1 here, while Unity derives it from the screen
            // DPI; constant pixel size has no scale factor setting either.
            float scale = 1f;
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize && m_ReferenceResolution.x > 0 && m_ReferenceResolution.y > 0)
            {
                var screenSize = new Vector2(Screen.width, Screen.height);
                switch (m_ScreenMatchMode)
                {
                    case ScreenMatchMode.MatchWidthOrHeight:
                        float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, 2);
                        float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, 2);
                        scale = Mathf.Pow(2, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
                        break;
                    case ScreenMatchMode.Expand:
                        scale = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                    case ScreenMatchMode.Shrink:
                        scale = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                        break;
                }
            }
            if (canvas.scaleFactor != scale) canvas.scaleFactor = scale;
        }
    }
}
