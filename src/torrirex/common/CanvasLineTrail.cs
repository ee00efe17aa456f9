/*
 * Draws a trail of sampled positions as a UI graphic inside a canvas by overriding the
 * LineTrailBase hooks. EnsureRenderer picks the rect whose local space stores points and creates
 * or reparents a LineTrailGraphic next to this object. SamplePosition converts this object's world
 * position into that space. ApplyRenderer converts the stored points back through world space into
 * the graphic's own local space. Because points stay relative to the resolved rect, moving that
 * rect carries the whole trail with it, and a graphic this component created is destroyed along
 * with it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.Serialization;

namespace torrirex.common
{
    /// <summary>
    /// Line trail rendered with UI <see cref="LineTrailGraphic"/>
    /// on the nearest parent <see cref="UnityEngine.Canvas"/>. Points are stored in
    /// the point space's local space; the overlay moves with that rect when it transforms.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("torrirex.common/Trails/Canvas Line Trail")]
    [MovedFrom(true, "torrirex.common", null, "LineTrail")]
    public sealed class CanvasLineTrail : LineTrailBase
    {
        /// <summary>
        /// Where the trail graphic goes in sibling order next to this object; it only takes effect
        /// while the graphic shares this object's parent.
        /// </summary>
        public enum GraphicSort
        {
            BehindThis,
            InFrontOfThis,
        }

        /// <summary>
        /// ResolvePointSpace uses this first, then the root canvas rect, then this object's parent
        /// if that parent is a RectTransform.
        /// </summary>
        [Tooltip("Local space used to store trail points. When this rect moves, the trail moves with it. Assign your pan/scroll content root when the emitter is outside that content. Leave empty to use the root canvas.")]
        [SerializeField]
        RectTransform pointSpace;

        /// <summary>
        /// Passed unchanged to SetTrail, so it is measured in the graphic's local units.
        /// </summary>
        [FormerlySerializedAs("canvasWidth")]
        [Min(0.01f)]
        [SerializeField]
        float width = 4f;

        /// <summary>
        /// Exposed through MinVertexDistance; sampled positions are in point space, so the distance
        /// is in that space's units.
        /// </summary>
        [FormerlySerializedAs("canvasMinVertexDistance")]
        [Min(0f)]
        [SerializeField]
        float minVertexDistance = 2f;

        [Tooltip("Sibling order of the trail graphic relative to this object (same parent).")]
        [SerializeField]
        GraphicSort graphicSort;

        /// <summary>
        /// Reused buffer for the converted points, cleared on each apply so no new list is
        /// allocated per call.
        /// </summary>
        readonly List<Vector3> _graphicLocalPoints = new List<Vector3>(128);

        LineTrailGraphic _graphic;
        RectTransform _resolvedSpace;
        /// <summary>
        /// Set only when EnsureGraphic builds the graphic object, so OnDestroy only removes an
        /// object this component made.
        /// </summary>
        bool _createdGraphic;

        protected override float MinVertexDistance => minVertexDistance;

        /// <summary>
        /// The graphic sits under this object's parent or the root canvas, not under this object,
        /// so destroying this object alone would leave it behind.
        /// </summary>
        void OnDestroy()
        {
            if (_createdGraphic && _graphic != null)
            {
                DestroyUtil(_graphic.gameObject);
            }
        }

        /// <summary>
        /// Re-resolves the space on every call, so a changed pointSpace or a reparent is picked up.
        /// </summary>
        protected override void EnsureRenderer()
        {
            _resolvedSpace = ResolvePointSpace();
            EnsureGraphic();
        }

        protected override Vector3 SamplePosition()
        {
            // With no resolved space (no pointSpace, no canvas, and a parent that is not a
            // RectTransform), points are kept in world space; ApplyRenderer applies the same
            // fallback.
            if (_resolvedSpace == null)
            {
                return transform.position;
            }

            return _resolvedSpace.InverseTransformPoint(transform.position);
        }

        /// <summary>
        /// Each point goes from point space to world space to graphic-local space. For example, a
        /// point (10,0) in a space scaled by 2 at the world origin becomes world (20,0); with the
        /// graphic unscaled at world (5,0), it becomes local (15,0).
        /// </summary>
        protected override void ApplyRenderer(bool forceEmpty)
        {
            if (_graphic == null)
            {
                return;
            }

            // An empty trail clears the graphic instead of sending it an empty list.
            if (forceEmpty || Points.Count == 0)
            {
                _graphic.ClearTrail();
                return;
            }

            // The graphic object is created with a RectTransform, so this cast yields a rect.
            var graphicRect = _graphic.transform as RectTransform;
            _graphicLocalPoints.Clear();
            for (var i = 0; i < Points.Count; i++)
            {
                var world = _resolvedSpace != null
                    ? _resolvedSpace.TransformPoint(Points[i])
                    : Points[i];
                _graphicLocalPoints.Add(graphicRect.InverseTransformPoint(world));
            }

            _graphic.SetTrail(_graphicLocalPoints, width, Color);
        }

        /// <summary>
        /// Uses the root canvas, not the nearest one; the final fallback is null when the parent is
        /// not a RectTransform.
        /// </summary>
        RectTransform ResolvePointSpace()
        {
            if (pointSpace != null)
            {
                return pointSpace;
            }

            var canvas = GetComponentInParent<Canvas>();
            if (canvas != null)
            {
                return canvas.rootCanvas.transform as RectTransform;
            }

            return transform.parent as RectTransform;
        }

        /// <summary>
        /// Uses this object's parent, or the root canvas for a root object. An existing graphic is
        /// reparented on change and re-sorted. A new one gets this object's layer and a centred,
        /// zero-size rect with identity transform, so its local origin is the centre of the parent
        /// rect.
        /// </summary>
        void EnsureGraphic()
        {
            var canvas = GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                Debug.LogWarning($"{nameof(CanvasLineTrail)} requires a parent {nameof(Canvas)}.", this);
                return;
            }

            var parent = transform.parent != null ? transform.parent : canvas.rootCanvas.transform;
            if (_graphic != null)
            {
                if (_graphic.transform.parent != parent)
                {
                    _graphic.transform.SetParent(parent, false);
                }
                ApplyGraphicSort();
                return;
            }

            var go = new GameObject(
                "LineTrail Graphic",
                typeof(RectTransform),
                typeof(CanvasRenderer),
                typeof(LineTrailGraphic));
            go.layer = gameObject.layer;

            var rect = (RectTransform)go.transform;
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
            rect.localScale = Vector3.one;
            rect.localRotation = Quaternion.identity;

            _graphic = go.GetComponent<LineTrailGraphic>();
            // Keeps the trail from catching pointer events meant for UI beneath it.
            _graphic.raycastTarget = false;
            _createdGraphic = true;
            ApplyGraphicSort();
        }

        /// <summary>
        /// Does nothing while the graphic is under the root canvas instead of this object's parent.
        /// The index accounts for the shift when the graphic is removed. With the owner at 3 and
        /// BehindThis, a graphic at 5 moves to 3 and the owner slides to 4; a graphic at 1 targets
        /// 2, which lands just before the owner once it has shifted down. InFrontOfThis gives 4 and
        /// 3 respectively.
        /// </summary>
        void ApplyGraphicSort()
        {
            if (_graphic == null || _graphic.transform.parent != transform.parent)
            {
                return;
            }

            var ownerIndex = transform.GetSiblingIndex();
            var graphicIndex = _graphic.transform.GetSiblingIndex();
            var target = graphicSort == GraphicSort.BehindThis
                ? (graphicIndex < ownerIndex ? ownerIndex - 1 : ownerIndex)
                : (graphicIndex < ownerIndex ? ownerIndex : ownerIndex + 1);
            _graphic.transform.SetSiblingIndex(target);
        }
    }
}
