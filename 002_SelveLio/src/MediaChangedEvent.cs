using System;
using UnityEngine.Events;

using LorbeRel.Model;

/// <summary>
/// Raised by MagicMirrorManager after a media starts, with that media (null when none is left).
/// </summary>
[Serializable]
public class MediaChangedEvent : UnityEvent<MMMedia>
{
}
