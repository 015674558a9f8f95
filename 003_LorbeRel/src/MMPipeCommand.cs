namespace LorbeRel
{
	/// <summary>
	/// Commands for SendCommand with MMPipeCommand. Values are assigned from 0 in order, so
	/// inserting a member shifts every later value.
	/// </summary>
	public enum MMPipeCommand
    {
        MMACommand,
        UnityInitialized,
		UnityDataLoaded,
		UnityDataRemoved,
		ProductScreenCaptured,
		VideoCaptured,
		FaceImageCaptured,
		UnityMediaCaptured,
		SceneScreenCaptured,
		SceneScreenCapturedBase,
		UnityPropertyChanged,
		UserStatusChanged,
		MoveWindowCommand,
		ResizeWindowCommand,
		MagicMirrorHome,
		MagicMirrorCommand,
		MagicMirrorEvent,
    }
}
