namespace LorbeRel.Face
{
    /// <summary>
    /// The face animation units the detectors check. Numbered like KinectLibs.FaceShapeAnimations,
    /// since AnimationChecker and FaceExpressionUtils cast between the two by value.
    /// </summary>
    public enum FaceAnimations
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
}
