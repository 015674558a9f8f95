/*
 * Configures a surprise detector from three animation thresholds: jaw opening above 0.15 and each
 * eyebrow-lowerer value below -0.2.
 */
using KinectLibs;

namespace LorbeRel.Face
{
    class SurpriseFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression => FacialExpression.Surprise;

        public SurpriseFaceDetector()
        {
            Priority = 90;
            // Empties the checker list first, so only the three checkers added below apply.
            Checkers.Clear();
            Checkers.Add(new AnimationChecker(FaceAnimations.JawOpen, CheckerCondition.GreaterThan(0.15f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.RighteyebrowLowerer, CheckerCondition.LessThan(-0.2f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LefteyebrowLowerer, CheckerCondition.LessThan(-0.2f)));
        }
    }
}
