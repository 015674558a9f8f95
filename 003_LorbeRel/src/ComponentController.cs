using System.Collections.Generic;
using LorbeRel.Model;
using LorbeRel.State;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// A component of the running app's event, instantiated from its mod by the program: it is shown
    /// only in its displaying states of the app's flow (in every state when it names none).
    /// </summary>
    public class ComponentController : MonoBehaviour
    {
        public MMComponent Data { get; private set; }

        public List<AppState> DisplayingStates { get; private set; } = new List<AppState>();

        public void SetDisplayingStates(List<AppState> states)
        {
            DisplayingStates = states ?? new List<AppState>();
        }

        public virtual void Initialize(MMComponent component)
        {
            Data = component;
            if (AppController.Main)
            {
                AppController.Main.StateManager.OnStateChanged.AddListener(OnStateChanged);
                OnStateChanged(AppController.Main.MainState);
            }
        }

        void OnStateChanged(AppState state)
        {
            if (this)
            {
                gameObject.SetActive(DisplayingStates.Count == 0 || DisplayingStates.Contains(state));
            }
        }

        protected virtual void OnDestroy()
        {
            if (AppController.Main)
            {
                AppController.Main.StateManager.OnStateChanged.RemoveListener(OnStateChanged);
            }
        }
    }
}
