// Stands in for ZenFulcrum Embedded Browser's CursorRendererOS: shows the browser's cursor as the system
// cursor. There is no cursor to show here.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class CursorRendererOS : MonoBehaviour
    {
    }
}
