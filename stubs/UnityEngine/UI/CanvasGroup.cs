// Stand-in for UnityEngine.CanvasGroup (namespace UnityEngine, as in Unity): the alpha (kept within 0..1)
// and the interactable/blocksRaycasts flags for the UI below it, which Selectable and the raycaster honour.
namespace UnityEngine
{
    [DisallowMultipleComponent]
    public sealed partial class CanvasGroup : Behaviour
    {
        private float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }

        public bool interactable { get; set; } = true;

        public bool blocksRaycasts { get; set; } = true;

        public bool ignoreParentGroups { get; set; }
    }
}
