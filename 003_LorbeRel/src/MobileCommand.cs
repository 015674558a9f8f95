namespace LorbeRel
{
	/// <summary>
	/// Mobile command trigger
	/// </summary>
	public enum MobileCommand
    {
        /// <summary>
        /// Null is pinned to -1, so TakePhoto gets 0 and an unset value reads as TakePhoto, not
        /// Null.
        /// </summary>
        Null = -1,
        TakePhoto,
        RecordVideo,
        RecordGif,
		ThisOrThat,
		Share,
    }
}
