/*
 * Scores an angry face from five checks: both brows lowered and both eyes narrowed past 0.3, with
 * lip pucker kept under 0.4.
 */
namespace LorbeRel.Face
{
    internal class AngryFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Angry; } }
        public AngryFaceDetector()
        {
            Priority = 98;
            Checkers.Clear();

            // Brow units have a floor of -1, so the ratio is (value + 1) / 1.3 and a brow at
            // exactly 0.3 scores 1.
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyebrowLowerer, CheckerCondition.GreaterThan(.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyebrowLowerer, CheckerCondition.GreaterThan(.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyeClosed, CheckerCondition.GreaterThan(.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyeClosed, CheckerCondition.GreaterThan(.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipPucker, CheckerCondition.LessThan(.4f)));
        }
    }
}
