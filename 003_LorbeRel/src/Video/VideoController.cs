using UnityEngine;

namespace LorbeRel.Video
{
	/// <summary>
	/// The playback controls that a player hands its video to (IPlayer.Controller).
	/// </summary>
	public class VideoController : MonoBehaviour
	{
	}
}
