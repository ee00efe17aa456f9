/*
 * Serialized options the refractive volume pass gets at creation and setup: how much smaller than
 * the camera its thickness buffers are.
 */
using System;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Settings for <see cref="RefractiveVolumePass"/>.
    /// </summary>
    [Serializable]
    public class RefractiveVolumeSettings
    {
        [Tooltip("The thickness buffers are the camera size divided by this (2 gives half width and height). Values below 1 count as 1.")]
        [Min(1)]
        public int thicknessDownsample = 2;
    }
}
