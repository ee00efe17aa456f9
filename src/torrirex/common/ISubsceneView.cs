using UnityEngine;

namespace torrirex.common
{
    /// <summary>
    /// Something that has a screen of its own and can report where the mouse is on it: a
    /// <see cref="Subscene"/> or a <see cref="SubsceneCamera"/>. Positions are in that screen's
    /// pixels, (0,0) at the lower-left corner.
    /// </summary>
    public interface ISubsceneView
    {
        /// <summary>The mouse position on this view; false when the mouse is not over it.</summary>
        bool TryGetMousePosition(out Vector2 mousePosition);

        /// <summary>
        /// The mouse position on this view. With <paramref name="allowOutside"/> a position that
        /// maps outside the view is still returned, with <paramref name="isInside"/> false.
        /// </summary>
        bool TryGetMousePosition(bool allowOutside, out Vector2 mousePosition, out bool isInside);
    }
}
