namespace LorbeRel.Video
{
	/// <summary>
	/// Error code types
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// None is zero, so an unset ErrorCode reads as no error.
		/// </summary>
		None = 0,
		LoadFailed = 100,
		DecodeFailed = 200,
	}
}
