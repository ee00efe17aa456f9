using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace torrirex.common
{
    /// <summary>
    /// Custom <see cref="EventSystem"/> raycaster that lets pointer events reach into
    /// non-UI subscene displays (quad / mesh) in this scene. Companion to <see cref="SubsceneRaycaster"/>,
    /// which handles displays that sit on UI canvases.
    ///
    /// <para>
    /// Each display whose parent subscene is missing or top level maps the pointer through its
    /// <see cref="DisplayCoordMap"/> math into the source RT and hands the source-space position
    /// to each <see cref="SubsceneRaycaster"/> child of its source subscene.
    /// </para>
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(EventSystem))]
    public sealed class WorldSubsceneDisplayRaycaster : BaseRaycaster
    {
        [SerializeField]
        [Tooltip("Fallback event camera when a world display has none. Defaults to Camera.main.")]
        Camera eventCameraOverride;

        public override Camera eventCamera
        {
            get { return eventCameraOverride != null ? eventCameraOverride : Camera.main; }
        }

        public override void Raycast(
            PointerEventData eventData,
            List<RaycastResult> resultAppendList)
        {
            var scene = gameObject.scene;
            if (!scene.IsValid())
            {
                return;
            }

            // Searches every active display each raycast; displays in other loaded scenes are
            // skipped below.
            foreach (var display in UnityEngine.Object.FindObjectsByType<SubsceneDisplayBase>(
                         FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            {
                if (display == null || display.gameObject.scene != scene)
                {
                    continue;
                }

                // UI displays are handled by SubsceneRaycaster.
                if (display is SubsceneUIDisplay)
                {
                    continue;
                }

                var containing = display.ResolveParentSubscene();
                // Displays inside a nested subscene are reached from their parent's raycasters, so
                // handling them here too would duplicate hits.
                if (containing != null && !containing.IsTopLevel)
                {
                    continue;
                }

                if (display.SourceCamera == null)
                {
                    continue;
                }

                // Mapping is checked here as well as in display.Raycast so a miss skips allocating
                // a result list.
                if (!display.TryMapScreenPosition(eventData.position, out var sourcePosition, out var inside))
                {
                    continue;
                }

                // Only forward when the pointer maps inside the display.
                if (!inside)
                {
                    continue;
                }

                var displayResults = new List<RaycastResult>();
                display.Raycast(eventData, displayResults);
                for (var i = 0; i < displayResults.Count; i++)
                {
                    var result = displayResults[i];
                    // Results are credited to this raycaster so the EventSystem treats them as its
                    // hits.
                    result.module = this;
                    resultAppendList.Add(result);
                }
            }
        }
    }
}
