using UnityEngine.Events;

namespace LorbeRel.Video
{
	/// <summary>
	/// Raised by an IPlayer with the player itself, for example when its video finishes.
	/// </summary>
	public class PlayerEvent : UnityEvent<IPlayer>
	{
	}
}
