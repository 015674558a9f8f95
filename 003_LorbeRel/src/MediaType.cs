/*
 * The kinds of user media: photo, video or GIF.
 */
namespace LorbeRel
{
	public enum MediaType
	{ 
        Photo,
		Video,
        GIF
	}
}
