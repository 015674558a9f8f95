/*
 * Scores fear from an opened jaw, lip-corner depressors staying under 0.65, and brow lowerers
 * above -0.3.
 */
namespace LorbeRel.Face
{
    internal class FearFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Fear; } }
        public FearFaceDetector()
        {
            Priority = 96;
            Checkers.Clear();

            // A low threshold over a floor of 0 makes this score climb fast: a jaw at 0.5 scores
            // 5, which lifts the mean when all checks pass.
            Checkers.Add(new AnimationChecker(FaceAnimations.JawOpen, CheckerCondition.GreaterThan(0.1f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerDepressorLeft, CheckerCondition.LessThan(0.65f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerDepressorRight, CheckerCondition.LessThan(0.65f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyebrowLowerer, CheckerCondition.GreaterThan(-0.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyebrowLowerer, CheckerCondition.GreaterThan(-0.3f)));
        }
    }
}
