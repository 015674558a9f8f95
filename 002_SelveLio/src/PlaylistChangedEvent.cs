using System;
using UnityEngine.Events;

using LorbeRel.Model;

/// <summary>
/// Raised by MagicMirrorManager when the playlist in force changes (null when no schedule applies).
/// </summary>
[Serializable]
public class PlaylistChangedEvent : UnityEvent<MMPlaylist>
{
}
