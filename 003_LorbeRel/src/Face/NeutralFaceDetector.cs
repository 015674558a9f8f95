/*
 * Fallback expression with priority 0 and no checkers: Detect ignores the frame and always returns
 * 1, and its animation list is empty.
 */
using System.Collections.Generic;
using KinectLibs;

namespace LorbeRel.Face
{
    internal class NeutralFaceDetector : BaseFaceDetector
    {
        public override FacialExpression Expression { get { return FacialExpression.Neutral; } }
        public NeutralFaceDetector()
        {
            Priority = 0;
        }

        public override float Detect(IDictionary<FaceShapeAnimations, float> faceAnimationUnits)
        {
            return 1;
        }
    }

}
