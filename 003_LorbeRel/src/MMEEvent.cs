/*
 * Events for MME listeners; Null is the first value, zero.
 */
namespace LorbeRel
{
	public enum MMEEvent
	{
		Null,
		OnKinectFacePhotoTaken,
		OnProductGenieResultsReady,
		OnLoginSucceeded,
		OnLoginFailed,
		OnLoginTimeout,
		OnImageUrlReady,
		OnInternetConnectionChanged
	}
}
