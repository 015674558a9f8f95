// Stands in for ZenFulcrum Embedded Browser's PointerUIGUI: passes pointer input on a UI RawImage to the
// browser on the same object. Nothing is drawn or hit here.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    [RequireComponent(typeof(Browser))]
    public class PointerUIGUI : MonoBehaviour
    {
    }
}
