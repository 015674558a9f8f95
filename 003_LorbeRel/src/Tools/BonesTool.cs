/*
 * A lookup table from Kinect body JointType values to Unity's HumanBodyBones.
 */
using KinectLibs;
using System.Collections.Generic;
using UnityEngine;

namespace LorbeRel.Tools
{
    public class BonesTool
    {
        /// <summary>
        /// Each right-side Kinect joint maps to the matching left-side humanoid bone, and each left
        /// joint to a right bone. For example, ShoulderRight maps to LeftUpperArm. The five joints
        /// from SpineBase to Head map without swapping sides. Hand maps to the index finger's
        /// proximal bone, HandTip to its intermediate bone, and Thumb to the thumb's proximal bone.
        /// The table holds 25 entries. Reading a joint that is not in the table with the indexer
        /// throws KeyNotFoundException. readonly fixes only the reference, so entries can still be
        /// changed.
        /// </summary>
        public readonly static Dictionary<JointType, HumanBodyBones> JointMap2HumanBodyBones = new Dictionary<JointType, HumanBodyBones>()
        {
                    { JointType.SpineBase, HumanBodyBones.Hips },
                    { JointType.SpineMid, HumanBodyBones.Spine },
                    { JointType.SpineShoulder, HumanBodyBones.UpperChest },
                    { JointType.Neck, HumanBodyBones.Neck },
                    { JointType.Head, HumanBodyBones.Head },

                    { JointType.ShoulderRight, HumanBodyBones.LeftUpperArm },
                    { JointType.ElbowRight, HumanBodyBones.LeftLowerArm },
                    { JointType.WristRight, HumanBodyBones.LeftHand },
                    { JointType.HandRight, HumanBodyBones.LeftIndexProximal },
                    { JointType.HandTipRight, HumanBodyBones.LeftIndexIntermediate },
                    { JointType.ThumbRight, HumanBodyBones.LeftThumbProximal },

                    { JointType.ShoulderLeft, HumanBodyBones.RightUpperArm },
                    { JointType.ElbowLeft, HumanBodyBones.RightLowerArm },
                    { JointType.WristLeft, HumanBodyBones.RightHand },
                    { JointType.HandLeft, HumanBodyBones.RightIndexProximal },
                    { JointType.HandTipLeft, HumanBodyBones.RightIndexIntermediate },
                    { JointType.ThumbLeft, HumanBodyBones.RightThumbProximal },

                    { JointType.HipRight, HumanBodyBones.LeftUpperLeg },
                    { JointType.KneeRight, HumanBodyBones.LeftLowerLeg },
                    { JointType.AnkleRight, HumanBodyBones.LeftFoot },
                    { JointType.FootRight, HumanBodyBones.LeftToes },

                    { JointType.HipLeft, HumanBodyBones.RightUpperLeg },
                    { JointType.KneeLeft, HumanBodyBones.RightLowerLeg },
                    { JointType.AnkleLeft, HumanBodyBones.RightFoot },
                    { JointType.FootLeft, HumanBodyBones.RightToes },
        };

    }
}
