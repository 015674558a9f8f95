/*
 * Face properties that GetFaceProperty takes as ints, such as expression, glasses, eyes, mouth and
 * gaze.
 */
namespace LorbeRel
{
	public enum KinectFaceProperty
	{
		Happy,
		Engaged,
		WearingGlasses,
		LeftEyeClosed,
		RightEyeClosed,
		MouthOpen,
		MouthMoved,
		LookingAway
	}
}
