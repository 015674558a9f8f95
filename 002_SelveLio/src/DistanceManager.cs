using UnityEngine;

using KinectLibs;
using LorbeRel;

/// <summary>
/// Tells whether the primary Kinect user stands nearer than MinDistance or farther than
/// MaxDistance from the sensor (the Z of the user's spine base, in metres). With no user, neither.
/// </summary>
public class DistanceManager : ManagerBehaviour<DistanceManager>, IDistanceManager
{
    public float MinDistance { get; set; } = 1.0f;

    public float MaxDistance { get; set; } = 3.0f;

    protected override void Awake()
    {
        if (!_instance) _instance = this;
    }

    public bool IsTooNear()
    {
        float distance;
        return TryGetUserDistance(out distance) && distance < MinDistance;
    }

    public bool IsTooFar()
    {
        float distance;
        return TryGetUserDistance(out distance) && distance > MaxDistance;
    }

    private bool TryGetUserDistance(out float distance)
    {
        distance = 0f;
        var kinect = KinectManager.Instance;
        if (!kinect || !kinect.IsUserDetected())
            return false;

        long userId = kinect.GetPrimaryUserID();
        if (userId == 0)
            return false;

        distance = kinect.GetJointKinectPosition(userId, (int)KinectInterop.JointType.SpineBase).z;
        return true;
    }
}
