using System;
using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Several sources read as one: their readings are added, and each axis is kept within -1 to 1,
    /// so the pointer and the keys together push no harder than either alone.
    /// </summary>
    [Serializable]
    public sealed class CompositeVector2InputSource : Vector2InputSource
    {
        [SerializeReference]
        private Vector2InputSource[] sources;

        public CompositeVector2InputSource(params Vector2InputSource[] sources)
        {
            this.sources = sources;
        }

        public override Vector2 Read(MonoBehaviour owner)
        {
            var sum = Vector2.zero;
            if (sources == null) return sum;

            foreach (var source in sources)
            {
                if (source != null) sum += source.Read(owner);
            }

            return new Vector2(Mathf.Clamp(sum.x, -1f, 1f), Mathf.Clamp(sum.y, -1f, 1f));
        }
    }
}
