/*
 * Holds one expression's detector, a moving average of its recent outputs, and the share of the
 * total assigned by the recognizer. Check appends the detector's score for the current animation
 * units, trims the history to StableValue entries and averages it into ExpressionValue.
 */
using System.Collections.Generic;
using System.Linq;
using KinectLibs;

namespace LorbeRel.Face
{
    public class FaceExpressionResult
    {
        /// <summary>
        /// Shared placeholder with no detector, whose Expression stays Neutral.
        /// </summary>
        public static FaceExpressionResult NoResult { get; } = new FaceExpressionResult() {};

        public FacialExpression Expression = FacialExpression.Neutral;

        public IFaceDetector Detector;

        public int StableValue = 5;

        private List<float> TrackedValues = new List<float>();
        public float ExpressionValue;
        public float OverallPercentage;

        public bool IsDetected => ExpressionValue >= 1;

        public readonly Dictionary<FaceAnimations, bool> AnimationValids = new Dictionary<FaceAnimations, bool>();

        protected FaceExpressionResult()
        {
        }

        public FaceExpressionResult(FacialExpression faceExpression, IFaceDetector detector)
        {
            Expression = faceExpression;
            Detector = detector;
        }

        public void Check(Dictionary<FaceShapeAnimations, float> faceAnimationUnits)
        {
            if (Detector == null)
            {
                // A missing detector scores 0 and leaves the history untouched.
                ExpressionValue = 0;
                return;
            }
            
            TrackedValues.Add(Detector.Detect(faceAnimationUnits));
            if (StableValue != 0)
            {
                // Keeps the newest StableValue readings, or one when it is 0; e.g. StableValue 3
                // and history 0, 1, 1 plus a new 2 leaves 1, 1, 2, averaging 1.33, which counts as
                // detected.
                TrackedValues.RemoveRange(0, System.Math.Max(0, TrackedValues.Count - StableValue));    
            }
            else
            {
                TrackedValues.RemoveRange(0, System.Math.Max(0, TrackedValues.Count - 1));
            }

            ExpressionValue = TrackedValues.Sum(v => v) / TrackedValues.Count;
        }
    }
}
