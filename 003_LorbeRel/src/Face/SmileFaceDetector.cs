/*
 * Scores a smile from a jaw open under 0.3, pucker under 0.1 and both lip corners pulled past 0.2;
 * its priority of 99 is the highest set among these detectors.
 */
namespace LorbeRel.Face
{
    internal class SmileFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Smile; } }
        public SmileFaceDetector()
        {
            Priority = 99;
            Checkers.Clear();
            
            Checkers.Add(new AnimationChecker(FaceAnimations.JawOpen, CheckerCondition.LessThan(0.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipPucker, CheckerCondition.LessThan(0.1f)));
            // Puller scores are value / 0.2, so a pull of 0.4 already scores 2.
            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerPullerLeft, CheckerCondition.GreaterThan(0.2f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerPullerRight, CheckerCondition.GreaterThan(0.2f)));
        }
    }
}
