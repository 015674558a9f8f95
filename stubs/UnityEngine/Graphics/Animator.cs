// Stand-in for UnityEngine.Animator and the humanoid types. No animation is evaluated: the animator keeps
// its parameters and finds humanoid bones by the names of the child transforms (Avatar.humanBones).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6,
        Spine = 7, Chest = 8, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21,
        RightEye = 22, Jaw = 23, LeftThumbProximal = 24, LeftThumbIntermediate = 25, LeftThumbDistal = 26,
        LeftIndexProximal = 27, LeftIndexIntermediate = 28, LeftIndexDistal = 29, LeftMiddleProximal = 30,
        LeftMiddleIntermediate = 31, LeftMiddleDistal = 32, LeftRingProximal = 33, LeftRingIntermediate = 34,
        LeftRingDistal = 35, LeftLittleProximal = 36, LeftLittleIntermediate = 37, LeftLittleDistal = 38,
        RightThumbProximal = 39, RightThumbIntermediate = 40, RightThumbDistal = 41, RightIndexProximal = 42,
        RightIndexIntermediate = 43, RightIndexDistal = 44, RightMiddleProximal = 45, RightMiddleIntermediate = 46,
        RightMiddleDistal = 47, RightRingProximal = 48, RightRingIntermediate = 49, RightRingDistal = 50,
        RightLittleProximal = 51, RightLittleIntermediate = 52, RightLittleDistal = 53, UpperChest = 54, LastBone = 55
    }

    [Serializable]
    public partial struct HumanLimit
    {
        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
        public Vector3 center { get; set; }
        public float axisLength { get; set; }
        public bool useDefaultValues { get; set; }
    }

    [Serializable]
    public partial struct HumanBone
    {
        public string boneName { get; set; }
        public string humanName { get; set; }
        public HumanLimit limit;
    }

    public partial class Avatar : Object
    {
        public bool isValid { get; internal set; } = true;
        public bool isHuman { get; internal set; } = true;
        /// <summary>Which transform (by name) plays which humanoid bone; bones not listed are looked up by their enum name.</summary>
        public HumanBone[] humanBones { get; set; } = new HumanBone[0];
    }

    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }

    public partial class Animator : Behaviour
    {
        readonly Dictionary<string, object> m_Params = new Dictionary<string, object>();

        public Avatar avatar { get; set; }
        /// <summary>
        /// With no avatar this gives true, whereas Unity reports false.
        /// </summary>
        public bool isHuman { get { return avatar == null || avatar.isHuman; } }
        public bool applyRootMotion { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorCullingMode cullingMode { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }

        /// <summary>The child transform that plays the bone: the avatar's mapping if it names one, else a child named after the bone.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string wanted = humanBoneId.ToString();
            string boneName = wanted;
            if (avatar != null)
                foreach (var hb in avatar.humanBones)
                    if (string.Equals(hb.humanName, wanted, StringComparison.OrdinalIgnoreCase) ||
                        string.Equals((hb.humanName ?? "").Replace(" ", ""), wanted, StringComparison.OrdinalIgnoreCase))
                    { boneName = hb.boneName; break; }
            // Unity returns null without a humanoid avatar; this stub searches the children by
            // name anyway.
            return FindDeep(transform, boneName);
        }
        static Transform FindDeep(Transform t, string name)
        {
            if (t == null) return null;
            if (string.Equals(t.name, name, StringComparison.OrdinalIgnoreCase)) return t;
            for (int i = 0; i < t.childCount; i++)
            {
                var r = FindDeep(t.GetChild(i), name);
                if (r != null) return r;
            }
            return null;
        }

        /// <summary>
        /// Unity's hash is the same in every run; string.GetHashCode may differ between processes,
        /// so stored hashes need not match.
        /// </summary>
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }
        /// <summary>
        /// Any name is stored, unlike Unity, which logs a warning for a parameter the controller
        /// lacks.
        /// </summary>
        public void SetBool(string name, bool value) { m_Params[name] = value; }
        public bool GetBool(string name) { object v; return m_Params.TryGetValue(name, out v) && v is bool b && b; }
        public void SetFloat(string name, float value) { m_Params[name] = value; }
        public float GetFloat(string name) { object v; return m_Params.TryGetValue(name, out v) && v is float f ? f : 0f; }
        public void SetInteger(string name, int value) { m_Params[name] = value; }
        public int GetInteger(string name) { object v; return m_Params.TryGetValue(name, out v) && v is int i ? i : 0; }
        /// <summary>
        /// No transition consumes the trigger here, so it stays set until ResetTrigger.
        /// </summary>
        public void SetTrigger(string name) { m_Params[name] = true; }
        public void ResetTrigger(string name) { m_Params.Remove(name); }
        public void Play(string stateName) { Play(stateName, -1, 0f); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0f); }
        public void Play(string stateName, int layer, float normalizedTime) { m_Params["__state"] = stateName; }
        /// <summary>
        /// Rebind and Update do nothing, where Unity rebinds and steps the animation.
        /// </summary>
        public void Rebind() { }
        public void Update(float deltaTime) { }
    }
}
