// Stands in for ZenFulcrum Embedded Browser's ExternalKeyboard: an on-screen keyboard, itself a browser
// showing the keyboard page, whose keys go to the focused browser. Nothing is pressed here.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    [RequireComponent(typeof(Browser))]
    public class ExternalKeyboard : MonoBehaviour
    {
        /// <summary>Whether the keyboard follows whichever browser gets the focus.</summary>
        public bool automaticFocus;
    }
}
