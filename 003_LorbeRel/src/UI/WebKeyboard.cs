/*
 * Follows the same startup as the browser view but attaches a keyboard component through
 * AddKeyboard. Until that component exists, Url values are only stored, and InitializeData applies
 * them afterwards.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace LorbeRel.UI
{
    public class WebKeyboard : MonoBehaviour
    {
        private IBrowser Keyboard;
        [SerializeField]
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                if (Keyboard != null)
                {
                    // The URL is forwarded only after the keyboard has been created.
                    Keyboard.Url = _url;
                }
            }
        }
        // Use this for initialization
        void Start()
        {
            StartCoroutine(InitializeWebBrowser());
        }

        private IEnumerator InitializeWebBrowser()
        {
            while (ComponentFactory.Instance == null)
            {
                // Waits one frame at a time until the factory singleton exists.
                yield return 0; //wait until singleton is created
            }

            Keyboard = ComponentFactory.Instance.AddKeyboard(gameObject);
            InitializeData();
        }

        private void InitializeData()
        {
            // Nothing is loaded when QuickMethods.IsNullOrEmpty reports the URL empty.
            if (!QuickMethods.IsNullOrEmpty(_url))
            {
                Url = _url;
            }

        }
    }
}
