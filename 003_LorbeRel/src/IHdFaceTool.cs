/*
 * Handle that can be disposed and reports its disposed state.
 */
namespace LorbeRel
{
	public interface IHdFaceTool
	{
		bool IsDisposed { get; }
		void Dispose ();
	}
}
