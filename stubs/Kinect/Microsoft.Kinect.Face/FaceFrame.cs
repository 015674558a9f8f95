// Stand-in for the Microsoft.Kinect.Face types of the Kinect for Windows SDK 2.0 that the code reads: a
// face source per body slot (following the body's tracking id) and its latest result with the face
// properties. KinectManager fills them from the played-back frame.
using System.Collections.Generic;
using Windows.Kinect;

namespace Microsoft.Kinect.Face
{
    /// <summary>Face properties, in the SDK's order (the same order as LorbeRel.KinectFaceProperty).</summary>
    public enum FaceProperty
    {
        Happy = 0,
        Engaged = 1,
        WearingGlasses = 2,
        LeftEyeClosed = 3,
        RightEyeClosed = 4,
        MouthOpen = 5,
        MouthMoved = 6,
        LookingAway = 7
    }

    /// <summary>The face source of one body slot; TrackingId is the tracked body's id, 0 when the slot is empty.</summary>
    public class FaceFrameSource
    {
        public ulong TrackingId { get; set; }
    }

    /// <summary>The latest face result of one body slot.</summary>
    public class FaceFrameResult
    {
        public ulong TrackingId { get; internal set; }

        public IReadOnlyDictionary<FaceProperty, DetectionResult> FaceProperties { get; internal set; }
    }
}
