// Stand-in for Unity's Animation Rigging package (UnityEngine.Animations.Rigging; none can be had here): rigs, layers and constraints hold what the scripts set; no solving.
using System;
using System.Collections.Generic;

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        float _weight = 1f;

        public float weight { get => _weight; set => _weight = Mathf.Clamp01(value); }
    }

    [Serializable]
    public class RigLayer
    {
        RigLayer()
        {
        }

        public RigLayer(Rig rig)
        {
            this.rig = rig;
        }

        public Rig rig { get; private set; }
    }

    public class RigBuilder : MonoBehaviour
    {
        public List<RigLayer> layers { get; } = new List<RigLayer>();
    }

    [Serializable]
    public struct TwoBoneIKConstraintData
    {
        public Transform root { get; set; }
        public Transform mid { get; set; }
        public Transform tip { get; set; }
        public Transform target { get; set; }
        public Transform hint { get; set; }
        /// <summary>
        /// Weights stay unclamped here; the package clamps them to 0..1.
        /// </summary>
        public float targetPositionWeight { get; set; }
        public float targetRotationWeight { get; set; }
        public float hintWeight { get; set; }
    }

    public class TwoBoneIKConstraint : MonoBehaviour
    {
        /// <summary>
        /// Unclamped here; the package clamps it to 0..1.
        /// </summary>
        public float weight { get; set; } = 1f;
        public TwoBoneIKConstraintData data { get; set; }
    }
}
