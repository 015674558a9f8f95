/*
 * Declares a media player that exposes events, info, playback control, texture output and a frame
 * resampler. It has settings for stereo and alpha packing, looping, auto open and start, and
 * resampling, along with calls to open a file, play, pause and close.
 */
using UnityEngine;

namespace LorbeRel.Video
{
	/// <summary>
	/// The feature rich Unity media player.
	/// </summary>
	public interface IProMediaPlayer
	{
		MediaPlayerEvent	Events				{ get; }
		
		IMediaInfo			Info				{ get; }
		IMediaControl		Control				{ get; }
		IMediaProducer		TextureProducer		{ get; }

		StereoPacking		StereoPacking		{ get; set; }
		AlphaPacking		AlphaPacking		{ get; set; }

		IResampler			FrameResampler		{ get; }

		bool				Loop				{ get; set; }
		bool				AutoOpen			{ get; set; }
		bool				AutoStart			{ get; set; }
		bool				Resample			{ get; set; }

		bool				DisplayDebugStereoColorTint { get; set; }

        bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true);
        void Play();

        void Pause();

        void CloseVideo();
    }
}
