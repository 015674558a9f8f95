/*
 * A Unity event type whose listeners receive one MMUser argument.
 */
using LorbeRel.Model;
using UnityEngine.Events;

namespace LorbeRel.Events
{
    public class UserChangeEvent : UnityEvent<MMUser> { }
}
