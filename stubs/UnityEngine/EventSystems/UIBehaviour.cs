// Stand-in for UnityEngine.EventSystems.UIBehaviour: the base of the UI components, whose engine messages
// (Awake, OnEnable, Start, OnDisable, OnDestroy) are protected virtual so that subclasses override them.
namespace UnityEngine.EventSystems
{
    public abstract partial class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        // Called by Unity when the RectTransform's size changes; nothing is laid out here, so it is only
        // there to be overridden.
        protected virtual void OnRectTransformDimensionsChange() { }

        public virtual bool IsActive() => isActiveAndEnabled;
        public bool IsDestroyed() => this == null;
    }
}
