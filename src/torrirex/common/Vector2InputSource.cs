using System;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// A 2D input read once per frame by the component that owns it, each axis from -1 to 1
    /// (right and up positive). Held by reference ([SerializeReference]) so a field can hold any
    /// kind.
    /// </summary>
    [Serializable]
    public abstract class Vector2InputSource
    {
        /// <summary>Reads the input for <paramref name="owner"/>, whose subscene gives the pointer and view.</summary>
        public abstract Vector2 Read(MonoBehaviour owner);
    }
}
