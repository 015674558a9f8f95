// Stand-in for Windows.Kinect.DetectionResult of the Kinect for Windows SDK 2.0: how sure the sensor is
// of a detected face property. Values as in the SDK.
namespace Windows.Kinect
{
    public enum DetectionResult
    {
        Unknown = 0,
        No = 1,
        Maybe = 2,
        Yes = 3
    }
}
