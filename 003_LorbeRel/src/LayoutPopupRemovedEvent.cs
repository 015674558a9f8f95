/*
 * Declares a concrete Unity event whose listeners receive one string argument.
 */
using UnityEngine.Events;

namespace LorbeRel
{
    public class LayoutPopupRemovedEvent : UnityEvent<string> { }
}
