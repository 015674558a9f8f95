/*
 * Scores a lopsided smile: the right lip corner must be both pulled and depressed past 0.3, while
 * the left corner depressor stays under 0.2, scored as (1 - value) / 0.8.
 */
namespace LorbeRel.Face
{
    internal class MysteriousSmileFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.MysteriousSmile; } }
        public MysteriousSmileFaceDetector()
        {
            Priority = 96;
            Checkers.Clear();

            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerDepressorRight, CheckerCondition.GreaterThan(0.3f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerDepressorLeft, CheckerCondition.LessThan(0.2f)));
            Checkers.Add(new AnimationChecker(FaceAnimations.LipCornerPullerRight, CheckerCondition.GreaterThan(0.3f)));
        }
    }
}
