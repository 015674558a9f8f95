// Stand-in for UnityEngine.UI.ToggleGroup: of its enabled toggles one at most is on; unless allowSwitchOff,
// one is kept on (the first is turned on when the group is enabled or starts with none on).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public partial class ToggleGroup : UIBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;
        [System.NonSerialized] private List<Toggle> m_Toggles;

        // Only toggles that name this group count (a cloned group may start with a copy of another's list).
        private List<Toggle> Toggles
        {
            get
            {
                if (m_Toggles == null) m_Toggles = new List<Toggle>();
                m_Toggles.RemoveAll(t => t == null || t.group != this);
                return m_Toggles;
            }
        }

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        protected override void Start()
        {
            EnsureValidState();
            base.Start();
        }

        protected override void OnEnable()
        {
            EnsureValidState();
            base.OnEnable();
        }

        internal void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            foreach (var other in Toggles.ToArray())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        internal void UnregisterToggle(Toggle toggle)
        {
            Toggles.Remove(toggle);
        }

        internal void RegisterToggle(Toggle toggle)
        {
            if (!Toggles.Contains(toggle)) Toggles.Add(toggle);
        }

        internal bool AnyTogglesOn() => Toggles.Exists(t => t.isOn);

        private void EnsureValidState()
        {
            if (!allowSwitchOff && !AnyTogglesOn() && Toggles.Count != 0)
            {
                Toggles[0].isOn = true;
                NotifyToggleOn(Toggles[0]);
            }
        }
    }
}
