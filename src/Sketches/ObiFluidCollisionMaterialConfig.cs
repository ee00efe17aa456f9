/*
 * Mirrors an Obi collision material's friction, stickiness and rolling settings so they can be
 * edited on a component, written to the asset with Apply, or pulled back with CopyFromTarget. Both
 * methods return quietly when no target is set.
 */
using Obi;
using UnityEngine;

namespace Sketches
{
    [DisallowMultipleComponent]
    public sealed class ObiFluidCollisionMaterialConfig : MonoBehaviour
    {
        [SerializeField]
        ObiCollisionMaterial target;

        [SerializeField] float dynamicFriction = 0.8f;
        [SerializeField] float staticFriction = 1f;
        [SerializeField] float stickiness = 0.05f;
        [SerializeField] float stickDistance = 0.1f;
        [SerializeField] Oni.MaterialCombineMode frictionCombine = Oni.MaterialCombineMode.Maximum;
        [SerializeField] Oni.MaterialCombineMode stickinessCombine = Oni.MaterialCombineMode.Maximum;
        [SerializeField] bool rollingContacts;
        [SerializeField] float rollingFriction;

        public ObiCollisionMaterial Target => target;

        public float DynamicFriction { get => dynamicFriction; set => dynamicFriction = value; }
        public float StaticFriction { get => staticFriction; set => staticFriction = value; }
        /// <summary>
        /// The setter writes one value to both dynamic and static friction. The getter reports only
        /// dynamic friction, so it can differ from StaticFriction after separate edits.
        /// </summary>
        public float Friction
        {
            get => dynamicFriction;
            set { dynamicFriction = value; staticFriction = value; }
        }
        public float Stickiness { get => stickiness; set => stickiness = value; }
        public float StickDistance { get => stickDistance; set => stickDistance = value; }

        [ContextMenu("Apply To Target")]
        public void Apply()
        {
            if (target == null) return;

            target.dynamicFriction = dynamicFriction;
            target.staticFriction = staticFriction;
            target.stickiness = stickiness;
            target.stickDistance = stickDistance;
            target.frictionCombine = frictionCombine;
            target.stickinessCombine = stickinessCombine;
            target.rollingContacts = rollingContacts;
            target.rollingFriction = rollingFriction;
            // Called after every field is assigned, so the material is refreshed once with the
            // full new set of values.
            target.UpdateMaterial();
        }

        [ContextMenu("Copy From Target")]
        public void CopyFromTarget()
        {
            // No refresh call is made here; only this component's fields change.
            if (target == null) return;

            dynamicFriction = target.dynamicFriction;
            staticFriction = target.staticFriction;
            stickiness = target.stickiness;
            stickDistance = target.stickDistance;
            frictionCombine = target.frictionCombine;
            stickinessCombine = target.stickinessCombine;
            rollingContacts = target.rollingContacts;
            rollingFriction = target.rollingFriction;
        }
    }
}
