/*
 * Builds and maintains a two-bone IK rig for one humanoid limb on the object that carries the
 * Animator and RigBuilder. EnsureSetup and the Awake, OnValidate and Reset hooks find or create a
 * Rig child and a TwoBoneIKConstraint grandchild, and register that Rig as a RigBuilder layer.
 * They then copy the limb's bone chain, targets, hint and weights into the constraint data. When a
 * separate rotation target is set, a child of the constraint carries the position target's
 * position and the rotation target's rotation. LateUpdate re-copies those values and the rig
 * weight every frame.
 */
using System;
using UnityEngine;
using UnityEngine.Animations.Rigging;

namespace torrirex.common
{
    /// <summary>
    /// Creates and manages a TwoBoneIKConstraint for a humanoid limb.
    /// Place on any GameObject that has an Animator + RigBuilder.
    /// </summary>
    [ExecuteAlways]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(RigBuilder))]
    public class SetRigIKTarget : MonoBehaviour
    {
        /// <summary>
        /// Children are found by these exact names, so if a name changes, existing children are not
        /// found and a new set is created beside them.
        /// </summary>
        private const string RigLayerObjectName = "Rig IK Layer";
        private const string ConstraintObjectName = "Two Bone IK";
        private const string CombinedTargetObjectName = "IK Target";

        // --- Inspector fields ---

        /// <summary>Which limb this constraint drives (e.g. LeftHand, RightFoot).</summary>
        public AvatarIKGoal goal;

        /// <summary>Scene Transform the endpoint should be pulled toward (e.g. a foot-plant marker).</summary>
        public Transform positionTarget;

        /// <summary>Optional Transform; when assigned, the endpoint also matches the target's rotation.</summary>
        public Transform rotationTarget;

        /// <summary>Optional pole-vector Transform (elbow/knee direction hint).</summary>
        public Transform positionHint;

        /// <summary>
        /// Used only when positionHint is assigned; otherwise the constraint's hint weight is
        /// written as 0.
        /// </summary>
        public float hintWeight = 1f;

        /// <summary>When false, the rig weight is forced to zero.</summary>
        public bool isActive = true;

        /// <summary>
        /// Copied unclamped into the Rig weight while isActive is true.
        /// </summary>
        public float weight = 1f;

        // --- Cached references ---

        private Animator _animator;
        private RigBuilder _rigBuilder;
        private Rig _rig;
        private TwoBoneIKConstraint _constraint;
        /// <summary>
        /// Null unless a rotation target different from the position target is assigned; set in
        /// ApplyIkSettings and read each frame by SyncCombinedTarget.
        /// </summary>
        private Transform _combinedTarget;

        // --- Public accessors ---

        /// <summary>The Rig layer this script manages.</summary>
        public Rig rig => _rig;

        /// <summary>The end-effector bone: LeftHand→LeftHand, RightFoot→RightFoot, etc.</summary>
        public Transform tipBone { get; private set; }

        /// <summary>Rig builder associated with this rig layer.</summary>
        public RigBuilder rigBuilder => _rigBuilder;
        
        /// <summary>
        /// Builds/rebuilds the Rig and TwoBoneIKConstraint hierarchy and
        /// registers the Rig layer with RigBuilder.
        /// </summary>
        public void EnsureSetup()
        {
            // Components are fetched only when not cached, so repeated calls reuse the references.
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (_rigBuilder == null)
            {
                _rigBuilder = GetComponent<RigBuilder>();
            }

            // Must run first, because ApplyIkSettings returns early while _constraint is still
            // null.
            EnsureRigSetup();
            ApplyIkSettings();
        }

        // ---------------------------------------------------------------
        // MonoBehaviour lifecycle
        // ---------------------------------------------------------------

        private void Reset()
        {
            // Builds only the hierarchy; bones, targets and weights are not written to the
            // constraint here.
            _animator = GetComponent<Animator>();
            _rigBuilder = GetComponent<RigBuilder>();
            EnsureRigSetup();
        }

        private void Awake()
        {
            EnsureSetup();
        }

        private void OnValidate()
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }

            if (_rigBuilder == null)
            {
                _rigBuilder = GetComponent<RigBuilder>();
            }

            // EnsureRigSetup dereferences both components, so setup is skipped until both are
            // found.
            if (_animator != null && _rigBuilder != null)
            {
                EnsureRigSetup();
                ApplyIkSettings();
            }
        }

        private void LateUpdate()
        {
            // _rig stays null until one of the setup paths has run.
            if (_rig == null)
            {
                return;
            }
            // For example, with isActive false and weight 0.7, the rig weight becomes 0 and the
            // limb follows the animation.
            _rig.weight = isActive ? weight : 0f;
            SyncCombinedTarget();
        }

        // ---------------------------------------------------------------
        // Rig hierarchy creation & registration
        // ---------------------------------------------------------------

        private void EnsureRigSetup()
        {
            // Determine bone chain based on goal
            GetChainBones(_animator, goal, out var rootBone, out var midBone, out var tip);
            // GetBoneTransform returns null for a bone the avatar does not map, so tipBone and the
            // chain bones can be null.
            tipBone = tip;

            // 1. Create/find the Rig child
            var rigTransform = transform.Find(RigLayerObjectName);
            // Find looks only at direct children, so a Rig child created earlier is reused rather
            // than duplicated.
            if (rigTransform == null)
            {
                var rigGO = new GameObject(RigLayerObjectName);
                rigGO.transform.SetParent(transform, false);
                rigTransform = rigGO.transform;
                _rig = rigGO.AddComponent<Rig>();
            }
            else
            {
                _rig = rigTransform.GetComponent<Rig>();
                if (_rig == null)
                {
                    _rig = rigTransform.gameObject.AddComponent<Rig>();
                }
            }

            // 2. Create/find the TwoBoneIKConstraint child
            var constraintTransform = rigTransform.Find(ConstraintObjectName);
            if (constraintTransform == null)
            {
                var constraintGO = new GameObject(ConstraintObjectName);
                constraintGO.transform.SetParent(rigTransform, false);
                constraintTransform = constraintGO.transform;
                _constraint = constraintGO.AddComponent<TwoBoneIKConstraint>();
            }
            else
            {
                _constraint = constraintTransform.GetComponent<TwoBoneIKConstraint>();
                if (_constraint == null)
                {
                    _constraint = constraintTransform.gameObject.AddComponent<TwoBoneIKConstraint>();
                }
            }

            // The constraint is held at full weight, so the blend is controlled only by the Rig
            // weight.
            _constraint.weight = 1f;

            // 3. Register Rig with RigBuilder if not already present
            _rigBuilder.layers.RemoveAll(layer => layer.rig == null);
            if (!LayerRegistered(_rig))
            {
                _rigBuilder.layers.Add(new RigLayer(_rig));
            }
        }
        
        // ---------------------------------------------------------------
        // Constraint configuration
        // ---------------------------------------------------------------

        private void ApplyIkSettings()
        {
            if (_constraint == null || _animator == null)
            {
                return;
            }

            // Bones are read again so that a changed goal takes effect without rebuilding the
            // hierarchy.
            GetChainBones(_animator, goal, out var root, out var mid, out var tip);
            tipBone = tip;

            var data = _constraint.data;
            data.root = root;
            data.mid = mid;
            data.tip = tip;
            // The constraint takes position and rotation from one target, so a separate rotation
            // target is served by a child kept at the position target's position and the rotation
            // target's rotation.
            _combinedTarget = rotationTarget != null && rotationTarget != positionTarget ? EnsureCombinedTarget() : null;
            // Synced immediately, so the target is already in place before the first LateUpdate.
            SyncCombinedTarget();
            // With no rotation target, or one that is the position target itself, positionTarget
            // is used directly, and its own rotation drives the rotation.
            data.target = _combinedTarget != null ? _combinedTarget : positionTarget;
            data.hint = positionHint;
            // Each weight is 0 or 1 depending only on whether that target is set. For example,
            // with only rotationTarget set, the combined child is the target with position weight
            // 0 and rotation weight 1, and its position is never synced.
            data.targetPositionWeight = positionTarget != null ? 1f : 0f;
            data.targetRotationWeight = rotationTarget != null ? 1f : 0f;
            data.hintWeight = positionHint != null ? hintWeight : 0f;
            // The constraint data is a struct copy, so the edits take effect only once it is
            // assigned back.
            _constraint.data = data;

            if (_rig != null)
            {
                _rig.weight = isActive ? weight : 0f;
            }
        }

        // ---------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------

        private Transform EnsureCombinedTarget()
        {
            // An existing child is reused. If the rotation target is later cleared, the child
            // stays in the hierarchy but is no longer referenced.
            var target = _constraint.transform.Find(CombinedTargetObjectName);
            if (target == null)
            {
                target = new GameObject(CombinedTargetObjectName).transform;
                target.SetParent(_constraint.transform, false);
            }
            return target;
        }

        private void SyncCombinedTarget()
        {
            // A no-op when there is no separate rotation target.
            if (_combinedTarget == null || rotationTarget == null)
            {
                return;
            }
            // With no position target, the child keeps its last position and only its rotation
            // follows the rotation target.
            if (positionTarget != null)
            {
                _combinedTarget.position = positionTarget.position;
            }
            _combinedTarget.rotation = rotationTarget.rotation;
        }

        private bool LayerRegistered(Rig rig)
        {
            // Layers are matched by Rig reference, not by name.
            foreach (var layer in _rigBuilder.layers)
            {
                if (layer.rig == rig)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Returns root, mid, tip bones for any IK goal using Unity humanoid bone constants.</summary>
        public static void GetChainBones(Animator animator, AvatarIKGoal goal, out Transform root, out Transform mid, out Transform tip)
        {
            // Each chain runs from the upper limb bone (root) through the lower limb bone (mid) to
            // the hand or foot (tip).
            switch (goal)
            {
                case AvatarIKGoal.LeftHand:
                    root = animator.GetBoneTransform(HumanBodyBones.LeftUpperArm);
                    mid  = animator.GetBoneTransform(HumanBodyBones.LeftLowerArm);
                    tip  = animator.GetBoneTransform(HumanBodyBones.LeftHand);
                    break;
                case AvatarIKGoal.RightHand:
                    root = animator.GetBoneTransform(HumanBodyBones.RightUpperArm);
                    mid  = animator.GetBoneTransform(HumanBodyBones.RightLowerArm);
                    tip  = animator.GetBoneTransform(HumanBodyBones.RightHand);
                    break;
                case AvatarIKGoal.LeftFoot:
                    root = animator.GetBoneTransform(HumanBodyBones.LeftUpperLeg);
                    mid  = animator.GetBoneTransform(HumanBodyBones.LeftLowerLeg);
                    tip  = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
                    break;
                case AvatarIKGoal.RightFoot:
                    root = animator.GetBoneTransform(HumanBodyBones.RightUpperLeg);
                    mid  = animator.GetBoneTransform(HumanBodyBones.RightLowerLeg);
                    tip  = animator.GetBoneTransform(HumanBodyBones.RightFoot);
                    break;
                default:
                    // Because this is reached from Awake and OnValidate through the setup methods,
                    // a goal value outside the four limbs surfaces there as an exception.
                    throw new ArgumentException("Unsupported goal: " + goal);
            }
        }
    }
}
