/*
 * Binds one face animation unit to a set of threshold conditions and scores a raw unit value
 * against them, using fixed per-unit floor and ceiling tables to turn the distance from the
 * threshold into a ratio. A result of 1 or more means the condition holds, and a result below 1
 * shows how close the value came.
 */
using System.Collections.Generic;
using KinectLibs;

namespace LorbeRel.Face
{
    internal class AnimationChecker
    {
        public FaceAnimations Animation;
        public CheckerConditions CheckerConditions;
        /// <summary>
        /// Score from the last Check call; it keeps its old value when Check returns early on an
        /// empty condition set.
        /// </summary>
        public float ResultValue { get; private set; }
        public bool IsValid { get { return ResultValue >= 1; } }
        /// <summary>
        /// This is a plain numeric cast, so each FaceAnimations member must share its underlying
        /// value with the matching FaceShapeAnimations member.
        /// </summary>
        public FaceShapeAnimations ShapeAnimation { get { return (FaceShapeAnimations)Animation; } }
        /// <summary>
        /// Lowest value each unit can take: the eyebrow lowerers and jaw slide run from -1 and the
        /// rest from 0. It is the base of greater-than ratios.
        /// </summary>
        private static readonly Dictionary<FaceAnimations, float> MinValue = new Dictionary<FaceAnimations, float> {
            { FaceAnimations.JawOpen, 0 },
            { FaceAnimations.LipPucker, 0f },
            { FaceAnimations.JawSlideRight, -1f },
            { FaceAnimations.LipStretcherRight, 0f },
            { FaceAnimations.LipStretcherLeft, 0f},
            { FaceAnimations.LipCornerPullerLeft, 0f},
            { FaceAnimations.LipCornerPullerRight, 0f},
            { FaceAnimations.LipCornerDepressorLeft, 0f},
            { FaceAnimations.LipCornerDepressorRight, 0f},
            { FaceAnimations.LeftcheekPuff, 0f},
            { FaceAnimations.RightcheekPuff, 0f},
            { FaceAnimations.LefteyeClosed, 0f},
            { FaceAnimations.RighteyeClosed, 0f},
            { FaceAnimations.RighteyebrowLowerer, -1f},
            { FaceAnimations.LefteyebrowLowerer, -1f},
            { FaceAnimations.LowerlipDepressorLeft, 0f},
            { FaceAnimations.LowerlipDepressorRight, 0f}
        };

        /// <summary>
        /// Highest value per unit and the base of less-than ratios; every listed unit tops out at
        /// 1.
        /// </summary>
        private static readonly Dictionary<FaceAnimations, float> MaxValue = new Dictionary<FaceAnimations, float> {
            { FaceAnimations.JawOpen, 1f },
            { FaceAnimations.LipPucker, 1f },
            { FaceAnimations.JawSlideRight, 1f },
            { FaceAnimations.LipStretcherRight, 1f },
            { FaceAnimations.LipStretcherLeft, 1f},
            { FaceAnimations.LipCornerPullerLeft, 1f},
            { FaceAnimations.LipCornerPullerRight, 1f},
            { FaceAnimations.LipCornerDepressorLeft, 1f},
            { FaceAnimations.LipCornerDepressorRight, 1f},
            { FaceAnimations.LeftcheekPuff, 1f},
            { FaceAnimations.RightcheekPuff, 1f},
            { FaceAnimations.LefteyeClosed, 1f},
            { FaceAnimations.RighteyeClosed, 1f},
            { FaceAnimations.RighteyebrowLowerer, 1f},
            { FaceAnimations.LefteyebrowLowerer, 1f},
            { FaceAnimations.LowerlipDepressorLeft, 1f},
            { FaceAnimations.LowerlipDepressorRight, 1f}
        };

        public AnimationChecker(FaceAnimations _animation, CheckerConditions _checkerConditions)
        {
            Animation = _animation;
            CheckerConditions = _checkerConditions;
        }

        public float Check(float value)
        {
            if (CheckerConditions.Count == 0)
            {
                return 0;
            }

            // Both table lookups throw KeyNotFoundException for an animation missing from the
            // tables, so only the listed units can be checked.
            ResultValue = CheckerConditions.Check(value, MinValue[Animation], MaxValue[Animation]);
            return ResultValue;
        }
    }
}
