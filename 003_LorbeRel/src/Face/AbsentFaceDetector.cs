/*
 * Scores a face as absent when both eyes are closed past 0.5; with a floor of 0 each eye scores
 * value / 0.5, so 0.75 gives 1.5.
 */
namespace LorbeRel.Face
{
    internal class AbsentFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Absent; } }
        public AbsentFaceDetector()
        {
            Priority = 96;
            Checkers.Clear();

            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyeClosed, CheckerCondition.GreaterThan(0.5f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyeClosed, CheckerCondition.GreaterThan(0.5f)));
        }
    }
}
