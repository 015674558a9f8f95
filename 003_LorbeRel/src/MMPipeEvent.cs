namespace LorbeRel
{
	/// <summary>
	/// Events for AddListener. Values follow declaration order, starting from 0.
	/// </summary>
	public enum MMPipeEvent
	{
		MMEEvent,
		SetUnityActive,
		SetupUnityData,
		SetupMagicMirrorConfig,
		ScreenShotCloth,
		TakeUnityPhoto,
		UnityChangeProperty,
	}
}
