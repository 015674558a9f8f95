/*
 * Keeps a UI Text showing the localized string for its key and refreshes it whenever the language
 * changes while the component is enabled. The text typed into the component serves as the fallback
 * when no default is set.
 */
using UnityEngine;
using UnityEngine.UI;


namespace LorbeRel
{
    [RequireComponent(typeof(UnityEngine.UI.Text))]
    public class LocalizedText : MonoBehaviour, ILocal
    {
        [SerializeField]
        public string _key = "";
        [SerializeField]
        public string _defaultValue = "";

        private Text _target;
        private Text Target
        {
            get
            {
                // The Text is looked up once and cached; RequireComponent guarantees that one
                // exists.
                if (!_target)
                {
                    _target = GetComponent<UnityEngine.UI.Text>();
                }
                return _target;
            }
        }
        
        private LocalizationChanged OnLanguageChanged;
        private bool Initialized;

        #region Properties

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string DefaultValue
        {
            get { return _defaultValue; }
            set { _defaultValue = value; }
        }

        #endregion

        private void Initialize()
        {
            if (Initialized) return;
            // The text already in the component becomes the fallback, captured once before any
            // localized value overwrites it.
            if (QuickMethods.IsNullOrEmpty(_defaultValue))
            {
                _defaultValue = Target.text;
            }
            Initialized = true;
        }

        protected void OnEnable()
        {
            Start();
        }

        protected void OnDisable()
        {
            // Unsubscribes while disabled; enabling subscribes again and refreshes the text.
            OnDestroy();
        }

        protected void Start()
        {
            Initialize();
            OnLanguageChanged = ManagerBehaviour<LocalizationManager>.Instance.OnLanguageChanged;
            if (OnLanguageChanged != null)
            {
                // Start runs from OnEnable and again from Unity on first activation, so the
                // listener is removed before being added.
                OnLanguageChanged.RemoveListener(ChangeLocalizationText);
                OnLanguageChanged.AddListener(ChangeLocalizationText);
            }
            Target.text = ManagerBehaviour<LocalizationManager>.Instance.GetLocalizedValue(this);
        }


        protected void OnDestroy()
        {
            // Outside play mode nothing is unsubscribed.
            if (!Application.isPlaying)
                return;
            if (OnLanguageChanged != null)
            {
                OnLanguageChanged.RemoveListener(ChangeLocalizationText);
                OnLanguageChanged = null;
            }
        }

        private void ChangeLocalizationText(LocalizationManager manager, LocalizationType language)
        {
            Target.text = manager.GetLocalizedValue(this);
        }
    }
}
