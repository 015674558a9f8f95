/*
 * The states a scanner reports: initializing, running or paused.
 */
namespace LorbeRel
{
	public enum ScannerStatus
    {
        Initialize,
        Running,
        Paused
    }
}
