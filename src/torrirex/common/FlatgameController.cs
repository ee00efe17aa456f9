using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace torrirex.common
{
    /// <summary>
    /// A free camera over a flat 2D world: the content is panned around a fixed
    /// viewport so the player can take in the whole picture.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [MovedFrom(true, "Sketches", null, null)]
    public sealed class FlatgameController : MonoBehaviour
    {
        [Header("Input")]
        [SerializeReference]
        private Vector2InputSource input = new CompositeVector2InputSource(new Vector2InputSource[]
        {
            new PointerEdgeVector2InputSource(PointerEdgeDirection.FromCenter, PointerEdgeMarginUnit.Pixels, 40f, true, false, Vector2.one),
            new KeyboardVector2InputSource(true, true),
        });

        [SerializeField, Min(0f), Tooltip("Content units per second at full pan strength.")]
        private float panSpeed = 800f;

        private RectTransform _content;

        private void Awake()
        {
            _content = (RectTransform)transform;
        }

        private void Update()
        {
            // With no input source assigned this reads as zero, and the view stays still.
            var direction = input?.Read(this) ?? Vector2.zero;

            // Skips tiny readings, for example stick noise, so the content does not creep when
            // nothing is pressed.
            if (direction.sqrMagnitude < 0.0001f)
            {
                return;
            }

            //content moves opposite the camera
            _content.anchoredPosition -= direction * (panSpeed * Time.deltaTime);
        }
    }
}
