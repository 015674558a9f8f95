/*
 * Shows a browser inside a RawImage. Start launches a coroutine that waits for
 * ComponentFactory.Instance, adds a browser component to this GameObject, then loads the
 * serialized URL. The Url setter always stores the value but forwards it only once the browser
 * exists.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

namespace LorbeRel.UI
{
    public class WebBrowserGUI : RawImage
    {
        private IBrowser MainBrowser;
        [SerializeField]
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                if (MainBrowser != null)
                {

                    MainBrowser.Url = _url;
                    Debug.Log("MainBrowser: " + MainBrowser.Url);
                }
            }
        }

        // Use this for initialization
        protected override void Start()
        {
            base.Start();
            StartCoroutine(InitializeWebBrowser());
        }

        private IEnumerator InitializeWebBrowser()
        {
            while (ComponentFactory.Instance == null)
            {
                // Polls once per frame, because calling the factory while it is still null would
                // throw.
                yield return 0; //wait until singleton is created
            }

            MainBrowser = ComponentFactory.Instance.AddBrowserGUIComponent(gameObject);
            InitializeData();
        }

        private void InitializeData()
        {
            // Assigning through the setter applies a URL that was set before the browser existed.
            if (!QuickMethods.IsNullOrEmpty(_url))
            {
                Url = _url;
            }
        }
    }
}
