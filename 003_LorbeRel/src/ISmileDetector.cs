/*
 * Reads a smile level and checks for a smile held for a given number of seconds.
 */
namespace LorbeRel
{
	public interface ISmileDetector
	{
		float DetectSmileLevel();

		bool DetectSmileDuration(float second);
	}
}
