using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace torrirex.common
{
    /// <summary>
    /// A surface that shows a <see cref="SubsceneCamera"/>'s output texture (a quad, a mesh, a UI
    /// image) and maps positions on it back into that camera's pixel space.
    /// </summary>
    public interface ISubsceneDisplay
    {
        /// <summary>The subscene that contains <see cref="SourceCamera"/>, or null.</summary>
        Subscene SourceSubscene { get; }

        /// <summary>The camera whose output texture this display shows and maps into.</summary>
        SubsceneCamera SourceCamera { get; set; }

        /// <summary>
        /// When true the source camera's output texture is put on the display's visual target;
        /// when false only the position mapping is kept.
        /// </summary>
        bool BindSourceTexture { get; set; }

        /// <summary>
        /// The mouse position in the source camera's pixels, read through the parent subscene's
        /// mouse position. isInside is true only when the mouse is inside the parent view and
        /// maps inside this display.
        /// </summary>
        bool TryGetMousePositionInSourceSpace(out Vector2 sourcePosition, out bool isInside);

        /// <summary>
        /// Raycasts the pointer into the source subscene's UI and appends the hits.
        /// </summary>
        void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        /// <summary>
        /// The subscene whose screen this display is seen in; null when it is seen on the main
        /// screen.
        /// </summary>
        Subscene ResolveParentSubscene();

        /// <summary>Re-applies the source camera's output texture to the display.</summary>
        void RefreshFromSource();

        /// <summary>The camera that renders (samples) this display, or null.</summary>
        Camera GetSamplingCamera();

        /// <summary>
        /// Maps a position on the sampling camera's screen to the source camera's pixels.
        /// False when the position cannot be mapped; isInside tells whether it lies on the display.
        /// </summary>
        bool TryMapScreenPosition(Vector2 screenPosition, out Vector2 sourcePosition, out bool isInside);
    }
}
