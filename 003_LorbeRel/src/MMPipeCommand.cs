/*
 * Pipe commands for SendCommand with a string parameter, covering startup, data changes, captures,
 * property changes, window moves and resizes, and device requests.
 */
namespace LorbeRel
{
	public enum MMPipeCommand
    {
        MMA,
        UnityInitialized,
		UnityDataLoaded,
		UnityDataRemoved,
		ProductScreenCaptured,
		VideoCaptured,
		FaceImageCaptured,
		UnityMediaCaptured,
		UnityCapture,
		UnityCaptureBase,
		CHANGEPROPERTY,
		UserStatusChanged,
		MoveWindowCommand,
		ResizeWindowCommand,
		MagicMirrorHome,
		MagicMirrorCommand,
		MagicMirrorEvent,
		RequestDevice,
    }
}
