/*
 * Contract with a single parameterless command, TaskOn, that returns nothing.
 */
namespace LorbeRel
{
	public interface IESLManager {
		void TaskOn();
	}
}
