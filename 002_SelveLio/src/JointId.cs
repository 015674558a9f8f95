/// <summary>
/// Body joints by their index in the sensor's joint list (0-24, the Kinect v2 order), under the names
/// BackgroundRemoval uses: the ankles are the feet and the feet are the foot tips.
/// </summary>
public enum JointId
{
    SpineBase = 0, SpineMid = 1, Neck = 2, Head = 3,
    ShoulderLeft = 4, ElbowLeft = 5, WristLeft = 6, HandLeft = 7,
    ShoulderRight = 8, ElbowRight = 9, WristRight = 10, HandRight = 11,
    HipLeft = 12, KneeLeft = 13, FootLeft = 14, FootTipLeft = 15,
    HipRight = 16, KneeRight = 17, FootRight = 18, FootTipRight = 19,
    SpineShoulder = 20, HandTipLeft = 21, ThumbLeft = 22, HandTipRight = 23, ThumbRight = 24
}
