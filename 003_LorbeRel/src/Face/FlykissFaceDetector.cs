/*
 * Scores a kiss from one check, lip pucker past 0.8: a pucker of 0.4 yields 0.5 and a pucker of
 * 1.0 yields 1.25.
 */
namespace LorbeRel.Face
{
    internal class FlykissFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Flykiss; } }
        public FlykissFaceDetector()
        {
            Priority = 96;
            Checkers.Clear();

            Checkers.Add(new AnimationChecker(FaceAnimations.LipPucker, CheckerCondition.GreaterThan(0.8f)));
        }
    }
}
