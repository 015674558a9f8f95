// Stand-in for UnityEngine.UI.LayoutElement: keeps the sizes it asks of a layout group (-1 = not set); no
// layout is computed, as nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class LayoutElement : UIBehaviour
    {
        [SerializeField] private float m_MinHeight = -1;
        [SerializeField] private float m_PreferredHeight = -1;

        public virtual float minHeight { get { return m_MinHeight; } set { m_MinHeight = value; } }
        public virtual float preferredHeight { get { return m_PreferredHeight; } set { m_PreferredHeight = value; } }
    }
}
