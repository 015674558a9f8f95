using System;
using UnityEngine.Events;

/// <summary>
/// Carries the parameter of a pipe event to its listeners.
/// </summary>
[Serializable]
public class CommandEvent : UnityEvent<string>
{
}
