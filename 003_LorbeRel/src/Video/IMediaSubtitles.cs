using UnityEngine;

namespace LorbeRel.Video
{
	/// <summary>
	/// Represents the ability to enable and use subtitles on an IMediaPlayer.
	/// </summary>
	public interface IMediaSubtitles
	{
		/// <summary>
		/// Takes the SRT content itself as a string, not a file path.
		/// </summary>
		bool		LoadSubtitlesSRT(string data);
		int			GetSubtitleIndex();
		string		GetSubtitleText();
	}
}
