using UnityEngine;

namespace LorbeRel.Video
{
	/// <summary>
	/// Represents a compact media player, implementing the basic features of a traditional media player.
	/// </summary>
	public interface IMediaPlayer
	{
		/// <summary>
		/// Names match Unity's MonoBehaviour messages, so implementers can forward those calls.
		/// </summary>
		void OnEnable();

		void Update();

		void Render();
	}
}
