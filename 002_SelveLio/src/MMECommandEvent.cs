using LorbeRel;
using System;
using UnityEngine.Events;

/// <summary>
/// Carries the arguments of an MME event from the pipe to its listeners.
/// </summary>
[Serializable]
public class MMECommandEvent : UnityEvent<MMEArgs>
{
}
