/*
 * GraphicRaycaster for subscene canvases that forwards hits on nested displays. At top level, each
 * graphic hit whose object has an ISubsceneDisplay is replaced by that display's own results,
 * retagged to this module and given the display hit's depth. Below top level, Raycast adds
 * nothing; inner canvases are only reached through RaycastWithinSubscene, which displays call.
 */
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace torrirex.common
{
    /// <summary>
    /// <see cref="GraphicRaycaster"/> for a subscene canvas. At top level, hits on an
    /// <see cref="ISubsceneDisplay"/> are replaced by that display's results from its source subscene.
    /// </summary>
    public class SubsceneRaycaster : GraphicRaycaster
    {
        public Subscene subscene;

        public override void Raycast(
            PointerEventData eventData,
            List<RaycastResult> resultAppendList)
        {
            if (subscene.IsTopLevel())
            {
                // Hits go to a temporary list so display hits can be swapped out before reaching
                // the caller's list.
                var uiResults = new List<RaycastResult>();
                base.Raycast(eventData, uiResults);

                foreach (var uiResult in uiResults)
                {
                    var display = uiResult.gameObject.GetComponent<ISubsceneDisplay>();
                    if (display != null)
                    {
                        var displayResults = new List<RaycastResult>();
                        display.Raycast(eventData, displayResults);

                        for (var i = 0; i < displayResults.Count; i++)
                        {
                            var result = displayResults[i];
                            result.module = this;
                            // Inner results take the display's depth so they sort where the
                            // display itself was hit.
                            result.depth = uiResult.depth;
                            resultAppendList.Add(result);
                        }
                    }
                    else
                    {
                        resultAppendList.Add(uiResult);
                    }
                }
            }
        }

        /// <summary>
        /// Skips the top-level check so inner subscene canvases can be raycast directly.
        /// </summary>
        public void RaycastWithinSubscene(
            PointerEventData eventData,
            List<RaycastResult> resultAppendList)
        {
            base.Raycast(eventData, resultAppendList);
        }
    }
}
