/*
 * Static helpers for face expressions. ToFaceAnimation converts one animation enum into another.
 * GetGestureTypeList turns a FaceDetectorSet preset into the list of expressions to watch, and
 * GetDetectorByType creates a new detector object for a single expression, so each item of such a
 * list can be mapped to its own detector.
 */
using KinectLibs;
using System;
using System.Collections.Generic;
namespace LorbeRel.Face
{
    public class FaceExpressionUtils
    {
        public static FaceAnimations ToFaceAnimation(FaceShapeAnimations shapeAnimation)
        {
            // Converts by underlying integer, not by name: the result is whichever FaceAnimations
            // member shares that number, or an unnamed value if none does.
            return (FaceAnimations)shapeAnimation;
        }

        public static List<FacialExpression> GetGestureTypeList(FaceDetectorSet set) {
            switch (set)
            {
                case FaceDetectorSet.DefaultSet:
                    return new List<FacialExpression>() {
                        FacialExpression.Smile,
                        FacialExpression.Angry,
                    };
                case FaceDetectorSet.NormalSet:
                    return new List<FacialExpression>() {
                        FacialExpression.Smile,
                        FacialExpression.Angry,
                        FacialExpression.Sad,
                        FacialExpression.Fear,
                        FacialExpression.Surprise,
                    };
                // Takes every defined FacialExpression value, sorted by underlying value, so it
                // includes Neutral and Absent, which the two smaller presets leave out.
                case FaceDetectorSet.FullSet:
                    List<FacialExpression> list = new List<FacialExpression>();
                    foreach (FacialExpression type in Enum.GetValues(typeof(FacialExpression))) list.Add(type);
                    return list;
                // An unknown set yields an empty list rather than null.
                default:
                    return new List<FacialExpression>();
            }
        }

        public static IFaceDetector GetDetectorByType(FacialExpression type) {
            switch (type) {
                case FacialExpression.Neutral:
                    return new NeutralFaceDetector();
                case FacialExpression.Smile:
                    return new SmileFaceDetector();
                case FacialExpression.Angry:
                    return new AngryFaceDetector();
                case FacialExpression.Sad:
                    return new SadFaceDetector();
                case FacialExpression.Fear:
                    return new FearFaceDetector();
                case FacialExpression.Disgust:
                    return new DisgustFaceDetector();
                case FacialExpression.Surprise:
                    return new SurpriseFaceDetector();
                case FacialExpression.Flykiss:
                    return new FlykissFaceDetector();
                case FacialExpression.Absent:
                    return new AbsentFaceDetector();
                case FacialExpression.MysteriousSmile:
                    return new MysteriousSmileFaceDetector();
                // Any expression without a case here gets null, so callers must check before using
                // the detector.
                default:
                    return null;
            }
        }
    }
}
