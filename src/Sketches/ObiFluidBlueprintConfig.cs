/*
 * Keeps an editable copy of an Obi fluid emitter blueprint's settings and moves them in either
 * direction: the Apply methods write the fields onto the target asset, and CopyFromTarget reads
 * them back. Sizing (resolution and rest density) is split from the other properties so that
 * callers can push one group without the other; Apply runs both. Each method returns without
 * change when no target is assigned.
 */
using Obi;
using UnityEngine;

namespace Sketches
{
    [DisallowMultipleComponent]
    public sealed class ObiFluidBlueprintConfig : MonoBehaviour
    {
        [SerializeField]
        ObiFluidEmitterBlueprint target;

        [Header("Capacity / sizing")]
        [SerializeField] uint capacity = 4096;
        [Tooltip("Written by ComputerFluidSetup from sheet particle size; not auto-applied from presets.")]
        [SerializeField, Min(0.001f)] float resolution = 1f;
        [SerializeField, Min(0.001f)] float restDensity = 1000f;

        [Header("Fluid")]
        [SerializeField, Min(1)] float smoothing = 2.5f;
        [SerializeField] float pressure = 1f;

        [Header("Liquid")]
        [SerializeField, Range(0, 1)] float viscosity = 0.05f;
        [SerializeField] float polarity = 1f;
        [SerializeField] float vorticity;
        [SerializeField] float vorticityDiffusion;

        [Header("Gas")]
        [SerializeField] float buoyancy = -1f;
        [SerializeField, Min(0)] float atmosphericDrag;
        [SerializeField] float atmosphericPressure;

        [SerializeField] float baroclinity;
        [SerializeField] float baroclinityDiffusion;

        [Header("User data diffusion")]
        [SerializeField] float miscibility;
        [SerializeField] Vector4 userData;

        public ObiFluidEmitterBlueprint Target => target;

        /// <summary>
        /// Capacity passes through unchecked, while the setters below clamp to the same limits the
        /// inspector attributes use: Smoothing = 0.5 stores 1, and Viscosity = 1.4 stores 1.
        /// </summary>
        public uint Capacity { get => capacity; set => capacity = value; }
        public float Resolution { get => resolution; set => resolution = Mathf.Max(0.001f, value); }
        public float RestDensity { get => restDensity; set => restDensity = Mathf.Max(0.001f, value); }
        public float Viscosity { get => viscosity; set => viscosity = Mathf.Clamp01(value); }
        public float Polarity { get => polarity; set => polarity = value; }
        public float Pressure { get => pressure; set => pressure = value; }
        public float Smoothing { get => smoothing; set => smoothing = Mathf.Max(1f, value); }

        [ContextMenu("Apply To Target")]
        public void Apply()
        {
            ApplyFluidProperties();
            ApplySizing();
        }

        /// <summary>
        /// Writes everything except resolution and restDensity, so a call here leaves the
        /// blueprint's sizing as it was.
        /// </summary>
        public void ApplyFluidProperties()
        {
            if (target == null) return;

            target.capacity = capacity;
            target.miscibility = miscibility;
            target.userData = userData;

            // Field names match the blueprint's one to one, so adding a setting means editing this
            // method and CopyFromTarget together.
            target.smoothing = smoothing;
            target.pressure = pressure;
            target.viscosity = viscosity;
            target.polarity = polarity;

            target.vorticity = vorticity;
            target.vorticityDiffusion = vorticityDiffusion;
            target.buoyancy = buoyancy;
            target.atmosphericDrag = atmosphericDrag;
            target.atmosphericPressure = atmosphericPressure;
            target.baroclinity = baroclinity;
            target.baroclinityDiffusion = baroclinityDiffusion;
        }

        /// <summary>
        /// Pushes only the two sizing values, kept apart from the fluid properties above.
        /// </summary>
        public void ApplySizing()
        {
            if (target == null) return;
            target.resolution = resolution;
            target.restDensity = restDensity;
        }

        [ContextMenu("Copy From Target")]
        public void CopyFromTarget()
        {
            // Values are read back without clamping, so an out-of-range value on the asset lands
            // in the fields as it is until it is written through a setter.
            if (target == null) return;

            capacity = target.capacity;
            resolution = target.resolution;
            restDensity = target.restDensity;
            miscibility = target.miscibility;
            userData = target.userData;

            smoothing = target.smoothing;
            pressure = target.pressure;
            viscosity = target.viscosity;
            polarity = target.polarity;

            vorticity = target.vorticity;
            vorticityDiffusion = target.vorticityDiffusion;
            buoyancy = target.buoyancy;
            atmosphericDrag = target.atmosphericDrag;
            atmosphericPressure = target.atmosphericPressure;
            baroclinity = target.baroclinity;
            baroclinityDiffusion = target.baroclinityDiffusion;
        }
    }
}
