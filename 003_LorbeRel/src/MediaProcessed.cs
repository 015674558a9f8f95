/*
 * Declares a concrete Unity event whose listeners receive two string arguments.
 */
using UnityEngine.Events;

namespace LorbeRel
{
    public class MediaProcessed : UnityEvent<string, string> { }
}
