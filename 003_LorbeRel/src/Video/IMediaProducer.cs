using UnityEngine;

namespace LorbeRel.Video
{
	/// <summary>
	/// Represents an object which produces one or more Unity textures.
	/// </summary>
	public interface IMediaProducer
	{
		int GetTextureCount();
		/// <summary>
		/// index defaults to zero, the first of GetTextureCount() textures.
		/// </summary>
		Texture GetTexture(int index = 0);
		int GetTextureFrameCount();
		long GetTextureTimeStamp();

		bool RequiresVerticalFlip();
	}
}
