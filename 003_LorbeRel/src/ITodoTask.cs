/*
 * Task that is performed, giving a boolean result, and is then disposed.
 */
namespace LorbeRel
{
    public interface ITodoTask
	{
		bool Perform ();

		void Dispose ();
    }
}
