namespace LorbeRel.Face
{
    /// <summary>Logic operator.</summary>
    internal delegate float ConditionOperator(float a, float b, float min, float max);

    /// <summary>
    /// Facial expression.<see cref="IFaceDetector"/>
    /// </summary>
    public enum FacialExpression
    {
        /// <summary>None.</summary>
        None = 0,
        /// <summary>Neutral position.</summary>
        Neutral = 1,
        /// <summary>Smile.</summary>
        Smile = 2,
        /// <summary>Sad.</summary>
        Sad = 4,
        /// <summary>Angry.</summary>
        Angry = 8,
        /// <summary>Fear.</summary>
        Fear = 16,
        /// <summary>Disgust.</summary>
        Disgust = 32,
        /// <summary>Surprise.</summary>
        Surprise = 64,
        /// <summary>Flying kisses.</summary>
        Flykiss = 128,
        /// <summary>Missing.</summary>
        Absent = 256,
        /// <summary>Mysterious smile.</summary>
        MysteriousSmile = 512,
        /// <summary>Everything.</summary>
        All = -1
    }

    /// <summary>
    /// Values run 1, 2, 3, so OR-ing DefaultSet and NormalSet gives 3, which is FullSet. Zero, the
    /// default, matches no member.
    /// </summary>
    public enum FaceDetectorSet
    {
        DefaultSet = 1,
        NormalSet,
        FullSet,
    }
}
