/*
 * Lists cubemap sizes and depth bit counts, where each member's underlying value is that number.
 */
namespace RenderHeads.Media.AVProMovieCapture
{
	public enum CubemapResolution
	{
		POW2_4096 = 4096,
		POW2_2048 = 2048,
		POW2_1024 = 1024,
		POW2_512 = 512,
		POW2_256 = 256,
	}

	public enum CubemapDepth
	{
		Depth_24 = 24,
		Depth_16 = 16,
		Depth_Zero = 0,
	}
}
