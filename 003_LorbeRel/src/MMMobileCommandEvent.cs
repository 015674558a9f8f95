namespace LorbeRel
{
	/// <summary>
	/// Mobile command events for listeners; Null is the first value, zero.
	/// </summary>
	public enum MMMobileCommandEvent
	{
		Null,
		OnCommandSucceeded,
		OnCommandFailed,
		OnCommandTakePhoto,
		OnCommandThisOrThat,
		OnCommandShare
	}
}
