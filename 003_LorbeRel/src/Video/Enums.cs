using System;

namespace LorbeRel.Video
{
	/// <summary>
	/// Specifies the type of stereo packing to use.
	/// </summary>
	public enum StereoPacking
	{
		/// <summary>
		/// No stereo packing
		/// </summary>
		None = 0,
		/// <summary>
		/// Top-Bottom Half Width 
		/// </summary>
		TopBottom = 1,
		/// <summary>
		/// Left-Right (Side By Side) Half Height 
		/// </summary>
		LeftRight,
		/// <summary>
		/// The video has the stereo format in the texture coordinates
		/// </summary>
		CustomUV,
	}

	/// <summary>
	/// Specifies the type of alpha channel packing in an image or movie.
	/// </summary>
	public enum AlphaPacking
	{
		/// <summary>
		/// No alpha packing
		/// </summary>
		None = 0,
		/// <summary>
		/// Alpha is stacked on the bottom half of the movie (downsampled)
		/// </summary>
		TopBottom = 1,
		/// <summary>
		/// Alpha is stacked on the left half of the movie (downsampled)
		/// </summary>
		LeftRight = 2,
	}

	/// <summary>
	/// Represents a range of time.
	/// </summary>
	public struct TimeRange
	{
		/// <summary>
		/// The time in seconds to start at.
		/// </summary>
		public float startTime;

		/// <summary>
		/// The duration of time in seconds from start time.
		/// </summary>
		public float duration;
	}

	public enum Orientation
	{
		Landscape = 0,
		LandscapeFlipped = 1,
		Portrait = 2,
		PortraitFlipped = 3,
	}

#if UNITY_IPHONE && !UNITY_EDITOR
	public enum VRMode
	{
		Cardboard = 0,
		Daydream = 1
	}
#endif
}
