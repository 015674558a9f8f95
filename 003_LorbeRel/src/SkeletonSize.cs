/*
 * Holds a set of body and limb measurements as plain serializable float fields, and Clone gives an
 * independent copy.
 */
namespace LorbeRel
{
    using System;

    [Serializable]
    public class SkeletonSize
    {
        public float bodyHeight; // roof to floor
        public float bodyToShoulderEdgeHeight; // roof to shoulder
        public float bodyWidth; // side width

        public float leftUpperArmLength;
        public float leftLowerArmLength;
        public float rightUpperArmLength;
        public float rightLowerArmLength;
        public float leftUpperLegLength;
        public float leftLowerLegLength;
        public float rightUpperLegLength;
        public float rightLowerLegLength;

        /// <summary>
        /// Copies all eleven fields by value; since each one is a float, changes to the copy never
        /// affect the original.
        /// </summary>
        public SkeletonSize Clone()
        {
            return new SkeletonSize
            {
                bodyHeight = this.bodyHeight,
                bodyToShoulderEdgeHeight = this.bodyToShoulderEdgeHeight,
                bodyWidth = this.bodyWidth,
                leftUpperArmLength = this.leftUpperArmLength,
                leftLowerArmLength = this.leftLowerArmLength,
                rightUpperArmLength = this.rightUpperArmLength,
                rightLowerArmLength = this.rightLowerArmLength,
                leftUpperLegLength = this.leftUpperLegLength,
                leftLowerLegLength = this.leftLowerLegLength,
                rightUpperLegLength = this.rightUpperLegLength,
                rightLowerLegLength = this.rightLowerLegLength
            };
        }
    }
}
