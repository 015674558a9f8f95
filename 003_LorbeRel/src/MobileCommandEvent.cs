using UnityEngine.Events;

namespace LorbeRel
{
    /// <summary>
    /// Carries the text of a mobile command to listeners.
    /// </summary>
    public class MobileCommandEvent : UnityEvent<string> { }
}
