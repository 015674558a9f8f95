using LorbeRel.Model;
using LorbeRel.State;
using Newtonsoft.Json;
using UnityEngine;

namespace LorbeRel
{
    /// <summary>
    /// The IModApp an app mod's scene holds (a mod's own controller derives from it). SetupEvent makes
    /// it the running app (Main), reads the media's event JSON into EventData and starts the app state
    /// flow at its home state; each frame the flow's timeouts are checked.
    /// </summary>
    public class AppController : MonoBehaviour, IModApp
    {
        public static AppController Main { get; protected set; }

        /// <summary>
        /// The event the app runs; an empty event when the media has no JSON.
        /// </summary>
        public MMEvent EventData { get; protected set; }

        public StateManager<AppState> StateManager { get; } = new StateManager<AppState>();

        public StateTimeOutController TimeOutController { get; private set; }

        public AppState MainState => StateManager.MainState;

        public bool IsActive => gameObject.activeSelf;

        protected virtual void Awake()
        {
            TimeOutController = new StateTimeOutController(StateManager);
        }

        public virtual void SetupEvent(MMMedia media)
        {
            Main = this;
            EventData = media.JsonData.IsNullOrEmpty() ? new MMEvent() : JsonConvert.DeserializeObject<MMEvent>(media.JsonData);
            StateManager.GotoHomeState();
        }

        public virtual void SetActive(bool active)
        {
            gameObject.SetActive(active);
            if (active)
            {
                Main = this;
            }
        }

        protected virtual void Update()
        {
            TimeOutController.Perform();
        }

        protected virtual void OnDestroy()
        {
            if (Main == this)
            {
                Main = null;
            }
        }
    }
}
