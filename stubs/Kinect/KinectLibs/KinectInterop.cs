// Stand-in for the Kinect v2 Unity wrapper ("KinectLibs": a modified copy of the Kinect v2 examples'
// KinectInterop and its data types). Only the types and members the code names: the joint and tracking
// enums, the body-frame structures that JointVelocitiesFilter smooths, the face unit enums and the
// gestures the code asks for. Joint numbering follows the Kinect v2 SDK.
using UnityEngine;

namespace KinectLibs
{
    public class KinectInterop
    {
        /// <summary>Kinect v2 body joints (same numbering as the top-level JointType), plus Count.</summary>
        public enum JointType : int
        {
            SpineBase = 0, SpineMid = 1, Neck = 2, Head = 3,
            ShoulderLeft = 4, ElbowLeft = 5, WristLeft = 6, HandLeft = 7,
            ShoulderRight = 8, ElbowRight = 9, WristRight = 10, HandRight = 11,
            HipLeft = 12, KneeLeft = 13, AnkleLeft = 14, FootLeft = 15,
            HipRight = 16, KneeRight = 17, AnkleRight = 18, FootRight = 19,
            SpineShoulder = 20, HandTipLeft = 21, ThumbLeft = 22, HandTipRight = 23, ThumbRight = 24,
            Count = 25
        }
    }

    /// <summary>Kinect v2 body joints.</summary>
    public enum JointType : int
    {
        SpineBase = 0, SpineMid = 1, Neck = 2, Head = 3,
        ShoulderLeft = 4, ElbowLeft = 5, WristLeft = 6, HandLeft = 7,
        ShoulderRight = 8, ElbowRight = 9, WristRight = 10, HandRight = 11,
        HipLeft = 12, KneeLeft = 13, AnkleLeft = 14, FootLeft = 15,
        HipRight = 16, KneeRight = 17, AnkleRight = 18, FootRight = 19,
        SpineShoulder = 20, HandTipLeft = 21, ThumbLeft = 22, HandTipRight = 23, ThumbRight = 24
    }

    public enum TrackingState
    {
        NotTracked = 0,
        Inferred = 1,
        Tracked = 2
    }

    public enum HandState
    {
        Unknown = 0,
        NotTracked = 1,
        Open = 2,
        Closed = 3,
        Lasso = 4
    }

    /// <summary>The gestures KinectManager can detect. Apose: both arms held down and out from the body.</summary>
    public enum Gestures
    {
        Apose
    }

    /// <summary>Kinect v2 HD-face animation units, numbered as in Microsoft.Kinect.Face.</summary>
    public enum FaceShapeAnimations
    {
        JawOpen = 0,
        LipPucker = 1,
        JawSlideRight = 2,
        LipStretcherRight = 3,
        LipStretcherLeft = 4,
        LipCornerPullerLeft = 5,
        LipCornerPullerRight = 6,
        LipCornerDepressorLeft = 7,
        LipCornerDepressorRight = 8,
        LeftcheekPuff = 9,
        RightcheekPuff = 10,
        LefteyeClosed = 11,
        RighteyeClosed = 12,
        RighteyebrowLowerer = 13,
        LefteyebrowLowerer = 14,
        LowerlipDepressorLeft = 15,
        LowerlipDepressorRight = 16
    }

    /// <summary>Kinect v2 HD-face shape units; a unit is its index in the frame's shape-unit list.</summary>
    public enum FaceShapeDeformations
    {
    }

    /// <summary>Holt double-exponential smoothing parameters.</summary>
    public struct SmoothParameters
    {
        public float smoothing;
        public float correction;
        public float prediction;
        public float jitterRadius;
        public float maxDeviationRadius;
    }

    public struct JointData
    {
        public TrackingState trackingState;
        /// <summary>Joint position in sensor space (metres).</summary>
        public Vector3 kinectPos;
        /// <summary>Joint velocity (metres per second).</summary>
        public Vector3 posVel;
    }

    public struct BodyData
    {
        public long liTrackingID;
        /// <summary>Non-zero when the body slot holds a tracked body.</summary>
        public short bIsTracked;
        public JointData[] joint;
    }

    /// <summary>One body frame: a BodyData per body slot.</summary>
    public struct BodyFrameData
    {
        public long liRelativeTime;
        public BodyData[] bodyData;

        public BodyFrameData(int bodyCount, int jointCount)
        {
            liRelativeTime = 0;
            bodyData = new BodyData[bodyCount];
            for (int i = 0; i < bodyCount; i++)
                bodyData[i].joint = new JointData[jointCount];
        }
    }
}
