/*
 * Subclasses fill Checkers, and Detect looks up each checker's unit in the frame's animation-unit
 * map and merges the per-check scores into one number.
 */
using KinectLibs;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using LorbeRel;

namespace LorbeRel.Face
{
    internal abstract class BaseFaceDetector : IFaceDetector
    {
        public abstract FacialExpression Expression { get; }
        protected readonly List<AnimationChecker> Checkers = new List<AnimationChecker>();
        public uint Priority { get; protected set; }
        private List<float> TempValue = new List<float>();

        public virtual float Detect (IDictionary <KinectLibs.FaceShapeAnimations, float> faceAnimationUnits)
        {
            if (Checkers.Count == 0)
            {
                return 0;
            }

            // The map indexer throws when a unit that a checker needs is not in the frame.
            TempValue = Checkers.Select(c => c.Check(faceAnimationUnits[c.ShapeAnimation])).ToList();
            // If every check passes, the mean of raw scores is returned, so margins add up: 2.0
            // and 1.2 give 1.6. Otherwise scores are capped at 1 first: 3.0 and 0.5 give 0.75,
            // which stays below 1.
            return TempValue.All(v => v >= 1) ? TempValue.Sum(v => v) / TempValue.Count : TempValue.Sum(v => Mathf.Min(v, 1)) / TempValue.Count;
        }

        public virtual List<FaceAnimations> getAnimationList()
        {
            return Checkers.Select(Checker => Checker.Animation).ToList();
        }
    }
}
