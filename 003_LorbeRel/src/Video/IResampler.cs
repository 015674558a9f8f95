using UnityEngine;

namespace LorbeRel.Video
{
	/// <summary>
	/// OutputTexture is an array, so one resampler can hold several textures at once.
	/// </summary>
	public interface IResampler
	{
		/// <summary>
		/// Texture output buffer.
		/// </summary>
		Texture[]	OutputTexture			{ get; }

		/// <summary>
		/// Current resampled timestamp
		/// </summary>
		long		TextureTimeStamp		{ get; }

		/// <summary>
		/// Dropped frames since last start
		/// </summary>
		int			DroppedFrames			{ get; }

		/// <summary>
		/// Number of frames it has been displaying this timestamp
		/// </summary>
		int			FrameDisplayedTimer		{ get; }

		void		Reset();
		void		Release();

		void		Update();
		void		UpdateTimestamp();
    }
}
