// Stand-in for UnityEngine.CanvasRenderer: the part of a UI graphic that renders it; it keeps the alpha
// it is given (nothing is drawn).
namespace UnityEngine
{
    public sealed partial class CanvasRenderer : Component
    {
        private float m_Alpha = 1f;

        public void SetAlpha(float alpha) { m_Alpha = alpha; }
        public float GetAlpha() { return m_Alpha; }
    }
}
