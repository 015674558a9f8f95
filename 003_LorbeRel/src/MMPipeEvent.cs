/*
 * Pipe events that listeners subscribe to with string callbacks.
 */
namespace LorbeRel
{
	public enum MMPipeEvent
	{
		DorvaRoEvent,
		SetUnityActive,
		SetupUnityData,
		SetupMagicMirrorConfig,
		ScreenShotCloth,
		TakeUnityPhoto,
		UnityChangeProperty,
	}
}
