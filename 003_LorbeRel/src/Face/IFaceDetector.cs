/*
 * Declares a detector that turns face animation unit values into a float score, with a priority.
 */
using System.Collections.Generic;
using KinectLibs;

namespace LorbeRel.Face
{
    public interface IFaceDetector
    {
        uint Priority { get; }

        float Detect(IDictionary<FaceShapeAnimations, float> faceAnimationUnits);
    }
}
