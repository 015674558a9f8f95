// Stands in for ZenFulcrum Embedded Browser's PointerUIMesh: passes pointer input on a mesh to the browser
// on the same object. Nothing is drawn or hit here, so it only holds its setting.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    [RequireComponent(typeof(Browser))]
    public class PointerUIMesh : MonoBehaviour
    {
        /// <summary>How far away a pointer may be and still reach the browser.</summary>
        public float maxDistance = float.PositiveInfinity;
    }
}
