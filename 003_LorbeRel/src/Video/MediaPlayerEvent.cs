using UnityEngine.Events;

namespace LorbeRel.Video
{
	/// <summary>
	/// Raised by an IProMediaPlayer with the player, what happened and, for Error, the error code.
	/// </summary>
	public class MediaPlayerEvent : UnityEvent<IProMediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
	{
		public enum EventType
		{
			ReadyToPlay,
			Started,
			FinishedPlaying,
			Closing,
			Error,
		}
	}

	/// <summary>
	/// Facts about the opened media (IProMediaPlayer.Info).
	/// </summary>
	public interface IMediaInfo
	{
	}

	/// <summary>
	/// Playback control of the opened media (IProMediaPlayer.Control).
	/// </summary>
	public interface IMediaControl
	{
	}
}
