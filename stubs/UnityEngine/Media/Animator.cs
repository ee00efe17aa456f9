// Stand-in for Unity's Animator (no Unity engine or animation system here): parameters and IK goals are held, and the IK pass sends OnAnimatorIK each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AvatarIKGoal
    {
        LeftFoot,
        RightFoot,
        LeftHand,
        RightHand,
    }

    public enum HumanBodyBones
    {
        LeftUpperLeg,
        RightUpperLeg,
        LeftLowerLeg,
        RightLowerLeg,
        LeftFoot,
        RightFoot,
        LeftUpperArm,
        RightUpperArm,
        LeftLowerArm,
        RightLowerArm,
        LeftHand,
        RightHand,
    }

    /// <summary>
    /// Holds float/bool/trigger parameters and the IK and look-at goals the scripts set. Each frame,
    /// after Update (StandIn.AfterUpdate), every active Animator sends OnAnimatorIK(0) to the enabled
    /// MonoBehaviours of its object. GetBoneTransform finds the descendant named after the bone.
    /// </summary>
    public class Animator : Behaviour
    {
        static readonly List<Animator> s_Animators = new List<Animator>();

        static Animator()
        {
            StandIn.AfterUpdate += IKPass;
            StandIn.Resetting += s_Animators.Clear;
        }

        Dictionary<string, float> _floats = new Dictionary<string, float>();
        Dictionary<string, bool> _bools = new Dictionary<string, bool>();
        Vector3[] _ikPositions = new Vector3[4];
        Quaternion[] _ikRotations = new Quaternion[4];
        float[] _ikPositionWeights = new float[4];
        float[] _ikRotationWeights = new float[4];
        Vector3 _lookAtPosition;
        float _lookAtWeight;

        void Awake()
        {
            if (!s_Animators.Contains(this)) s_Animators.Add(this);
        }

        void OnDestroy() => s_Animators.Remove(this);

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out float v) ? v : 0f;
        public bool GetBool(string name) => _bools.TryGetValue(name, out bool v) && v;
        /// <summary>Sets the trigger; with no state machine here it stays set (GetBool reads it).</summary>
        public void SetTrigger(string name) => _bools[name] = true;

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) => _ikPositions[(int)goal] = goalPosition;
        public Vector3 GetIKPosition(AvatarIKGoal goal) => _ikPositions[(int)goal];
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) => _ikRotations[(int)goal] = goalRotation;
        public Quaternion GetIKRotation(AvatarIKGoal goal) => _ikRotations[(int)goal];
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) => _ikPositionWeights[(int)goal] = Mathf.Clamp01(value);
        public float GetIKPositionWeight(AvatarIKGoal goal) => _ikPositionWeights[(int)goal];
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) => _ikRotationWeights[(int)goal] = Mathf.Clamp01(value);
        public float GetIKRotationWeight(AvatarIKGoal goal) => _ikRotationWeights[(int)goal];

        public void SetLookAtPosition(Vector3 lookAtPosition) => _lookAtPosition = lookAtPosition;
        public void SetLookAtWeight(float weight) => _lookAtWeight = Mathf.Clamp01(weight);
        /// <summary>Stand-in reader (not Unity API): the last look-at position set.</summary>
        public Vector3 GetLookAtPosition() => _lookAtPosition;
        /// <summary>Stand-in reader (not Unity API): the last look-at weight set.</summary>
        public float GetLookAtWeight() => _lookAtWeight;

        /// <summary>The descendant named after the bone (breadth first), else null.</summary>
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string boneName = humanBoneId.ToString();
            var queue = new Queue<Transform>();
            foreach (Transform child in transform) queue.Enqueue(child);
            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();
                if (t.name == boneName) return t;
                foreach (Transform child in t) queue.Enqueue(child);
            }
            return null;
        }

        static void IKPass()
        {
            foreach (var animator in s_Animators.ToArray())
            {
                if (animator == null || !animator.isActiveAndEnabled) continue;
                foreach (var mb in animator.GetComponents<MonoBehaviour>())
                {
                    if (mb != null && mb.isActiveAndEnabled) StandIn.Invoke(mb, "OnAnimatorIK", 0);
                }
            }
        }
    }

    /// <summary>One named state of an Animation component (the scripts only hold it).</summary>
    public sealed class AnimationState
    {
    }

    /// <summary>A clip with a length; no curves are held.</summary>
    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
    }

    /// <summary>Legacy Animation: states by name (added with AddClip); nothing is played back.</summary>
    public class Animation : Behaviour
    {
        Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

        public AnimationState this[string name] => _states.TryGetValue(name, out var s) ? s : null;

        public void AddClip(AnimationClip clip, string newName) => _states[newName] = new AnimationState();
    }
}
