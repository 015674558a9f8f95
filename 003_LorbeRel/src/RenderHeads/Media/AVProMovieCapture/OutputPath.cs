/*
 * Lists how output paths are rooted and which file extension is written.
 */
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
	public enum OutputPath
	{
		RelativeToProject,
		RelativeToPeristentData,
		Absolute,
	}

	public enum OutputExtension
	{
		AVI,
		MP4,
		PNG,
		Custom = 100,
	}
}
