using UnityEngine;
using System.Collections;

namespace LorbeRel.UI
{
    /// <summary>
    /// Scene object (a mesh) that hosts a browser component, added once the shared component factory
    /// exists; the sibling of WebBrowserGUI for objects outside a UI canvas.
    /// </summary>
    public class WebBrowser : MonoBehaviour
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
                // Before the browser exists the value is only stored; InitializeData applies it
                // after creation.
                if (MainBrowser != null)
                {
                    MainBrowser.Url = _url;
                }
            }
        }

        void Start()
        {
            StartCoroutine(InitializeWebBrowser());
        }

        private IEnumerator InitializeWebBrowser()
        {
            while (ComponentFactory.Instance == null)
            {
                yield return 0; //wait until singleton is created
            }

            MainBrowser = ComponentFactory.Instance.AddBrowserComponent(gameObject);
            InitializeData();
        }

        private void InitializeData()
        {
            if (!QuickMethods.IsNullOrEmpty(_url))
            {
                Url = _url;
            }
        }
    }
}
