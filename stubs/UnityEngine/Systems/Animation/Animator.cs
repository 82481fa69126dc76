// Stand-in for UnityEngine (Unity engine): Animator that stores its parameters and current state; no animation is evaluated. Not the real engine.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Animator keeps parameters, per-layer played states and IK goals in dictionaries; state info
    /// is computed from Time.time when read.
    /// </summary>
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }

    public enum HumanBodyBones
    {
        Hips, LeftUpperLeg, RightUpperLeg, LeftLowerLeg, RightLowerLeg, LeftFoot, RightFoot, Spine, Chest, Neck, Head,
        LeftShoulder, RightShoulder, LeftUpperArm, RightUpperArm, LeftLowerArm, RightLowerArm, LeftHand, RightHand,
        LeftToes, RightToes, LeftEye, RightEye, Jaw, UpperChest = 54, LastBone = 55
    }

    public class Avatar : Object
    {
        public bool isHuman { get; set; }
        public bool isValid => true;
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        public int fullPathHash { get; internal set; }
        public int shortNameHash { get; internal set; }
        public int tagHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
        public float speed { get; internal set; }
        public bool loop { get; internal set; }

        public bool IsName(string name)
        {
            if (stateName == null) return false;
            var h = Animator.StringToHash(name);
            return h == shortNameHash || h == fullPathHash;
        }

        public bool IsTag(string tag) => Animator.StringToHash(tag) == tagHash && tagHash != 0;
    }

    // State length is unknown without clip data: a played state counts one second per unit of normalized time.
    public class Animator : Behaviour
    {
        /// <summary>
        /// Any parameter name is accepted and stored, and unset reads give 0 or false; Unity warns
        /// about parameters the controller does not define.
        /// </summary>
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        readonly Dictionary<int, int> ints = new Dictionary<int, int>();
        readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, (string name, float start)> states = new Dictionary<int, (string, float)>();
        readonly Dictionary<AvatarIKGoal, (Vector3 pos, Quaternion rot, float posW, float rotW)> ik = new Dictionary<AvatarIKGoal, (Vector3, Quaternion, float, float)>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public bool keepAnimatorStateOnDisable { get; set; }
        public bool isHuman => avatar != null && avatar.isHuman;
        public Vector3 velocity => Vector3.zero;
        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }

        /// <summary>
        /// Hash values differ from Unity's, so IDs computed by the real engine will not match.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (var c in name) h = (h ^ c) * 16777619;
                return (int)h;
            }
        }

        public void SetFloat(string name, float value) => floats[StringToHash(name)] = value;
        public void SetFloat(int id, float value) => floats[id] = value;
        /// <summary>
        /// dampTime and deltaTime are ignored: the value is set at once, where Unity eases toward
        /// it.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => ints.TryGetValue(id, out var v) ? v : 0;
        public void SetBool(string name, bool value) => bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => bools.TryGetValue(id, out var v) && v;
        /// <summary>
        /// Triggers share the bool table and stay set until ResetTrigger, since nothing consumes
        /// them.
        /// </summary>
        public void SetTrigger(string name) => bools[StringToHash(name)] = true;
        public void SetTrigger(int id) => bools[id] = true;
        public void ResetTrigger(string name) => bools[StringToHash(name)] = false;
        public void ResetTrigger(int id) => bools[id] = false;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
            => states[Mathf.Max(layer, 0)] = (stateName, Time.time - (float.IsInfinity(normalizedTime) ? 0f : normalizedTime));
        /// <summary>
        /// Switches immediately with no blend; Unity fades over the given duration.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
            => Play(stateName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!states.TryGetValue(layerIndex, out var s)) return new AnimatorStateInfo { speed = 1f, length = 1f };
            return new AnimatorStateInfo
            {
                stateName = s.name,
                shortNameHash = StringToHash(s.name),
                fullPathHash = s.name.Contains('.') ? StringToHash(s.name) : StringToHash("Base Layer." + s.name),
                normalizedTime = (Time.time - s.start) * speed,
                length = 1f,
                speed = speed,
            };
        }

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out var w) ? w : (layerIndex == 0 ? 1f : 0f);

        public void SetLookAtPosition(Vector3 lookAtPosition) => this.lookAtPosition = lookAtPosition;
        public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f)
            => lookAtWeight = weight;

        (Vector3 pos, Quaternion rot, float posW, float rotW) IK(AvatarIKGoal g) => ik.TryGetValue(g, out var v) ? v : (Vector3.zero, Quaternion.identity, 0f, 0f);
        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { var v = IK(goal); v.pos = goalPosition; ik[goal] = v; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { var v = IK(goal); v.rot = goalRotation; ik[goal] = v; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { var v = IK(goal); v.posW = value; ik[goal] = v; }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { var v = IK(goal); v.rotW = value; ik[goal] = v; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) => IK(goal).pos;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => IK(goal).rot;
        public float GetIKPositionWeight(AvatarIKGoal goal) => IK(goal).posW;
        public float GetIKRotationWeight(AvatarIKGoal goal) => IK(goal).rotW;

        /// <summary>
        /// Always null; Unity returns the bone's transform on a humanoid rig.
        /// </summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId) => null;

        public void Rebind()
        {
            floats.Clear(); ints.Clear(); bools.Clear(); states.Clear();
        }

        public void Update(float deltaTime) { }
    }
}
