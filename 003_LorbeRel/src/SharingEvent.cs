using UnityEngine.Events;

namespace LorbeRel
{
    /// <summary>
    /// Carries one string to listeners when sharing is raised.
    /// </summary>
    public class SharingEvent : UnityEvent<string> { }
}
