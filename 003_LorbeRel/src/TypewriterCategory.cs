/*
 * Typewriter modes for one or many strings, shown regularly or at random.
 */
namespace LorbeRel
{
	public enum TypewriterCategory
    {
		Regular,
		RandomPoint,
		RandomText,
		MultiStringsAll,
		MultiStringsRegular,
		MultiStringsRandomPoint,
		MultiStringsRandomText
    }
}
