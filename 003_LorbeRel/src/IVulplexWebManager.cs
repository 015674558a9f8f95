/*
 * Has one entry point, StartVulplexWeb, which takes and returns nothing.
 */
namespace LorbeRel
{
	public interface IVulplexWebManager
    {
        void StartVulplexWeb();
    }
}
