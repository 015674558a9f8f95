// Stand-in for the Kinect v2 wrapper's AvatarController: the component on an avatar that follows one
// user. It registers with KinectManager, which sets playerId to the id of the user at playerIndex
// every body frame (0 while there is no such user) and then poses the avatar: each humanoid bone of its
// Animator that a joint stands for is put on that joint's world position and rotation.
using UnityEngine;

namespace KinectLibs
{
    public class AvatarController : MonoBehaviour
    {
        public int playerIndex = 0;

        [System.NonSerialized]
        public long playerId = 0;

        /// <summary>The bones a joint stands for, parents first.</summary>
        static readonly (HumanBodyBones bone, JointType joint)[] BoneJoints =
        {
            (HumanBodyBones.Hips, JointType.SpineBase), (HumanBodyBones.Spine, JointType.SpineMid),
            (HumanBodyBones.Chest, JointType.SpineShoulder), (HumanBodyBones.Neck, JointType.Neck), (HumanBodyBones.Head, JointType.Head),
            (HumanBodyBones.LeftUpperArm, JointType.ShoulderLeft), (HumanBodyBones.LeftLowerArm, JointType.ElbowLeft), (HumanBodyBones.LeftHand, JointType.WristLeft),
            (HumanBodyBones.RightUpperArm, JointType.ShoulderRight), (HumanBodyBones.RightLowerArm, JointType.ElbowRight), (HumanBodyBones.RightHand, JointType.WristRight),
            (HumanBodyBones.LeftUpperLeg, JointType.HipLeft), (HumanBodyBones.LeftLowerLeg, JointType.KneeLeft), (HumanBodyBones.LeftFoot, JointType.AnkleLeft), (HumanBodyBones.LeftToes, JointType.FootLeft),
            (HumanBodyBones.RightUpperLeg, JointType.HipRight), (HumanBodyBones.RightLowerLeg, JointType.KneeRight), (HumanBodyBones.RightFoot, JointType.AnkleRight), (HumanBodyBones.RightToes, JointType.FootRight)
        };

        void Start()
        {
            if (KinectManager.Instance) KinectManager.Instance.AddAvatarControllers(this);
        }

        void OnDestroy()
        {
            if (KinectManager.Instance) KinectManager.Instance.RemoveAvatarControllers(this);
        }

        /// <summary>Poses the bones on the tracked joints of the user playerId.</summary>
        internal void UpdateAvatar(KinectManager kinect)
        {
            var animator = GetComponent<Animator>();
            if (playerId == 0 || !animator) return;
            foreach (var (bone, joint) in BoneJoints)
            {
                var t = animator.GetBoneTransform(bone);
                if (t == null || !kinect.IsJointTracked(playerId, (int)joint)) continue;
                t.position = kinect.GetJointPosition(playerId, (int)joint);
                t.rotation = kinect.GetJointOrientation(playerId, (int)joint, true);
            }
        }
    }
}
