/*
 * Scores disgust from both lower-lip depressors past 0.5 and both brows lowered past 0.2, with all
 * four checks merged by the base mean-of-scores rule.
 */
namespace LorbeRel.Face
{
    internal class DisgustFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Disgust; } }
        public DisgustFaceDetector()
        {
            Priority = 95;
            Checkers.Clear();

            Checkers.Add(new AnimationChecker(FaceAnimations.LowerlipDepressorLeft, CheckerCondition.GreaterThan(0.5f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LowerlipDepressorRight, CheckerCondition.GreaterThan(0.5f)));
            // With the brow floor of -1 the ratio is (value + 1) / 1.2, so a relaxed brow at 0
            // already scores about 0.83.
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyebrowLowerer, CheckerCondition.GreaterThan(0.2f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyebrowLowerer, CheckerCondition.GreaterThan(0.2f)));
        }
    }
}
