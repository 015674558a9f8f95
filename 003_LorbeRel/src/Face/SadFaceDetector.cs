/*
 * Scores sadness from brows lowered past 0.1, eyes partly closed past 0.15 and lips puckered past
 * 0.3, with all five checks averaged by the base merge.
 */
namespace LorbeRel.Face
{
    internal class SadFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Sad; } }
        public SadFaceDetector()
        {
            Priority = 95;
            Checkers.Clear();

            // Brows start at -1, so (value + 1) / 1.1 scores 1 only at 0.1 and about 0.91 at rest.
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyebrowLowerer, CheckerCondition.GreaterThan(0.1f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyebrowLowerer, CheckerCondition.GreaterThan(0.1f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyeClosed, CheckerCondition.GreaterThan(0.15f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyeClosed, CheckerCondition.GreaterThan(0.15f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipPucker, CheckerCondition.GreaterThan(0.3f)));
        }
    }
}
