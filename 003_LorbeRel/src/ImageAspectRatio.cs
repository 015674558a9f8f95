/*
 * Ways to fit an image: no scaling, fitting by one axis, fitting inside or outside, or stretching.
 */
namespace LorbeRel
{
	public enum ImageAspectRatio
	{
		NoScaling,
		FitVertically,
		FitHorizontally,
		FitInside,
		FitOutside,
		Stretch
	}
}
