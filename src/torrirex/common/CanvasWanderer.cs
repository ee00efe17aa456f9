/*
 * Moves a UI rect around inside another rect, alternating idle and walk phases of random length.
 * Update checks the phase deadline. A walk picks a random unit direction, steps localPosition at
 * speed and bounces off the limits from TryGetPivotLimits, which account for the rect's size,
 * pivot and current tilt. While walking, the z rotation flips between plus and minus
 * walkTiltDegrees every frameInterval. A left click inside the rect plays a DOTween punch of scale
 * and rotation and invokes onClicked. While that sequence is active, tilt writes are held back so
 * they don't fight it, and its completion restores the phase's lean.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Scripting.APIUpdating;
using UnityEngine.UI;

namespace torrirex.common
{
    /// <summary>
    /// A little canvas actor that wanders inside a bounds rect, stopping now and
    /// then, and rocks its sprite back and forth about its pivot while walking.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [MovedFrom(true, "Sketches", null, null)]
    public sealed class CanvasWanderer : MonoBehaviour
    {
        /// <summary>
        /// Rect that confines the actor. Its rect is compared directly with this transform's
        /// localPosition, so both are read as one coordinate space. Without a usable bounds the
        /// actor never walks.
        /// </summary>
        [SerializeField]
        private RectTransform bounds;

        /// <summary>
        /// Walk speed in localPosition units per second.
        /// </summary>
        [SerializeField]
        private float speed = 90f;

        /// <summary>
        /// Seconds per idle phase, picked uniformly between the two components, which may be given
        /// in either order.
        /// </summary>
        [SerializeField]
        private Vector2 idleDurationRange = new(0.5f, 2f);

        /// <summary>
        /// Seconds per walk phase, read the same way as the idle range.
        /// </summary>
        [SerializeField]
        private Vector2 walkDurationRange = new(0.7f, 2.4f);

        /// <summary>
        /// Z angle the sprite leans to on each side while walking; idle sets it back to zero.
        /// </summary>
        [SerializeField]
        private float walkTiltDegrees = 10f;

        /// <summary>
        /// Seconds between flips of the walking lean.
        /// </summary>
        [SerializeField]
        private float frameInterval = 0.14f;

        /// <summary>
        /// Click punch strength: this much added uniform scale, with clickPunchRotation degrees
        /// about z, both over clickJuiceDuration seconds.
        /// </summary>
        [SerializeField]
        private float clickPunchScale = 0.35f;

        [SerializeField]
        private float clickPunchRotation = 16f;

        [SerializeField]
        private float clickJuiceDuration = 0.28f;

        /// <summary>
        /// Raised on every click that lands on this rect, after the punch has started.
        /// </summary>
        [SerializeField]
        private UnityEvent onClicked = new();

        private RectTransform _rt;
        private Image _image;
        /// <summary>
        /// Image color captured in Awake and restored when a click stops the image's tweens; it
        /// stays white when there is no Image.
        /// </summary>
        private Color _baseColor = Color.white;

        private bool _walking;
        /// <summary>
        /// Time.time at which the current idle or walk phase ends.
        /// </summary>
        private float _phaseEndTime;
        /// <summary>
        /// Time.time of the next lean flip while walking.
        /// </summary>
        private float _nextFrameTime;
        private bool _tiltPositive;
        /// <summary>
        /// Lean the current phase wants. It is restored when the click punch finishes, because tilt
        /// writes are held off while the punch plays.
        /// </summary>
        private float _baseTilt;
        /// <summary>
        /// Unit travel direction, mirrored per axis when it bounces.
        /// </summary>
        private Vector2 _direction = Vector2.right;

        /// <summary>
        /// Running click sequence, or null once it completes or is killed; while it is active it
        /// owns the rotation.
        /// </summary>
        private Sequence _juice;

        private void Awake()
        {
            _rt = (RectTransform)transform;
            _image = GetComponent<Image>();
            if (_image != null)
            {
                _baseColor = _image.color;
            }

            // Starting idle sets the first phase deadline; the clamp then pulls the actor inside
            // bounds without touching its direction.
            BeginIdle();
            ClampInsideBounds(false);
        }

        private void OnDisable()
        {
            _juice?.Kill();
            _juice = null;
            // A killed punch can leave the scale mid-wobble, so it is reset to one.
            _rt.localScale = Vector3.one;
        }

        private void Update()
        {
            // Phases alternate: a deadline reached while walking starts idle, and a deadline
            // reached while idle starts a walk.
            if (Time.time >= _phaseEndTime)
            {
                if (_walking)
                {
                    BeginIdle();
                }
                else
                {
                    BeginWalk();
                }
            }

            if (!_walking)
            {
                if (!IsJuicing())
                {
                    SetTilt(0f);
                }

                // Clamping on every idle frame keeps the actor inside even if bounds shrink or a
                // tilt change widens its box.
                ClampInsideBounds(false);
            }
            else
            {
                //the sprite wobbles between lean-forward and lean-back at a steady
                //frame rate, so collapsing frames reads as the same two poses
                if (!IsJuicing() && Time.time >= _nextFrameTime)
                {
                    _tiltPositive = !_tiltPositive;
                    _baseTilt = _tiltPositive ? walkTiltDegrees : -walkTiltDegrees;
                    SetTilt(_baseTilt);
                    _nextFrameTime = Time.time + frameInterval;
                }

                StepMove(Time.deltaTime);
            }

            // Clicks are tested after moving, against this frame's position.
            if (WasClicked())
            {
                HandleClick();
            }
        }

        private bool IsJuicing()
        {
            // IsActive is false for killed or finished tweens, so a stale reference reads as not
            // juicing.
            return _juice != null && _juice.IsActive();
        }

        private void HandleClick()
        {
            PlayClickJuice();
            onClicked.Invoke();
        }

        private void PlayClickJuice()
        {
            // Punches move relative to the current value, so the previous one is killed and scale
            // reset to one first; this keeps rapid clicks from drifting the size.
            _juice?.Kill();
            _rt.localScale = Vector3.one;

            _juice = DOTween.Sequence()
                .SetTarget(_rt)
                .Append(_rt.DOPunchScale(Vector3.one * clickPunchScale, clickJuiceDuration, 12, 0.55f))
                .Join(_rt.DOPunchRotation(new Vector3(0f, 0f, clickPunchRotation), clickJuiceDuration, 14, 0.45f))
                .OnComplete(() =>
                {
                    // Tilt was frozen during the punch; this applies the lean of whichever phase
                    // is running now.
                    SetTilt(_walking ? _baseTilt : 0f);
                    _juice = null;
                });

            if (_image != null)
            {
                // Stops any tweens on the image and puts back the color captured in Awake.
                _image.DOKill();
                _image.color = _baseColor;
            }
        }

        private bool WasClicked()
        {
            if (Mouse.current == null || !Mouse.current.leftButton.wasPressedThisFrame)
            {
                return false;
            }

            // Inside a subscene, the pointer position and camera come from it, and a failed
            // position lookup counts as no click. Otherwise screen coordinates are used with the
            // canvas camera, or the main camera when there is no parent canvas.
            var subscene = this.ContainingSubscene();
            Vector2 mousePosition;
            Camera camera;
            if (subscene != null)
            {
                if (!subscene.TryGetMousePosition(out mousePosition))
                {
                    return false;
                }

                camera = subscene.Camera;
            }
            else
            {
                mousePosition = Subscene.ScreenMousePosition;
                Canvas canvas = GetComponentInParent<Canvas>();
                camera = canvas != null ? canvas.worldCamera : Camera.main;
            }

            return RectTransformUtility.RectangleContainsScreenPoint(_rt, mousePosition, camera);
        }

        private void BeginIdle()
        {
            _walking = false;
            _baseTilt = 0f;
            if (!IsJuicing())
            {
                SetTilt(0f);
            }

            // With idleDurationRange (0.5, 2), the pause lasts between 0.5 and 2 seconds.
            _phaseEndTime = Time.time + RandomRange(idleDurationRange);
        }

        private void BeginWalk()
        {
            // Without usable bounds the walk is replaced by another idle phase, so the actor keeps
            // idling.
            if (!HasUsableBounds())
            {
                BeginIdle();
                return;
            }

            _walking = true;
            PickNewDirection();
            // The first lean side is random; later flips alternate from it.
            _tiltPositive = Random.value > 0.5f;
            _baseTilt = _tiltPositive ? walkTiltDegrees : -walkTiltDegrees;
            if (!IsJuicing())
            {
                SetTilt(_baseTilt);
            }

            _nextFrameTime = Time.time + frameInterval;
            _phaseEndTime = Time.time + RandomRange(walkDurationRange);
        }

        private void StepMove(float dt)
        {
            if (!HasUsableBounds())
            {
                return;
            }

            var position = (Vector2)_rt.localPosition;
            // With speed 90 and dt 0.02, the actor moves 1.8 units along _direction.
            position += _direction * (speed * dt);
            _rt.localPosition = position;

            // Clamping with bounce mirrors the direction on any edge that was hit.
            ClampInsideBounds(true);
        }

        private void ClampInsideBounds(bool bounce)
        {
            if (!TryGetPivotLimits(out var min, out var max))
            {
                return;
            }

            var position = (Vector2)_rt.localPosition;
            bool hitHorizontal = false;
            bool hitVertical = false;

            // Each axis is clamped on its own, so a corner hit sets both flags.
            if (position.x < min.x)
            {
                position.x = min.x;
                hitHorizontal = true;
            }
            else if (position.x > max.x)
            {
                position.x = max.x;
                hitHorizontal = true;
            }

            if (position.y < min.y)
            {
                position.y = min.y;
                hitVertical = true;
            }
            else if (position.y > max.y)
            {
                position.y = max.y;
                hitVertical = true;
            }

            _rt.localPosition = position;

            if (!bounce)
            {
                return;
            }

            // Mirroring only the hit component reflects off the wall: (0.6, 0.8) hitting the right
            // edge becomes (-0.6, 0.8).
            if (hitHorizontal)
            {
                _direction.x = -_direction.x;
            }

            if (hitVertical)
            {
                _direction.y = -_direction.y;
            }

            // The guard keeps Normalize away from a near-zero vector.
            if (_direction.sqrMagnitude > 0.0001f)
            {
                _direction.Normalize();
            }
        }

        private bool HasUsableBounds()
        {
            if (bounds == null)
            {
                return false;
            }

            var rect = bounds.rect;
            // Both sides must exceed one unit; a zero-size or collapsed bounds counts as absent.
            return rect.width > 1f && rect.height > 1f;
        }

        private bool TryGetPivotLimits(out Vector2 min, out Vector2 max)
        {
            min = max = Vector2.zero;
            if (!HasUsableBounds())
            {
                return false;
            }

            var boundsRect = bounds.rect;
            var size = _rt.rect.size;
            var pivot = _rt.pivot;
            // The current z tilt is included, so the limits track the rotated box the sprite
            // actually covers.
            float angle = _rt.localEulerAngles.z * Mathf.Deg2Rad;
            float angleCos = Mathf.Cos(angle);
            float angleSin = Mathf.Sin(angle);
            float minOffsetX = float.PositiveInfinity;
            float maxOffsetX = float.NegativeInfinity;
            float minOffsetY = float.PositiveInfinity;
            float maxOffsetY = float.NegativeInfinity;

            // Corners 0 to 3 are bottom-left, bottom-right, top-right and top-left, taken as
            // offsets from the pivot and rotated by the tilt. Their extremes give how far the box
            // reaches on each side of the pivot.
            for (int i = 0; i < 4; i++)
            {
                float xOffset = i == 1 || i == 2 ? size.x * (1f - pivot.x) : -size.x * pivot.x;
                float yOffset = i == 2 || i == 3 ? size.y * (1f - pivot.y) : -size.y * pivot.y;
                float rotatedX = xOffset * angleCos - yOffset * angleSin;
                float rotatedY = xOffset * angleSin + yOffset * angleCos;

                minOffsetX = Mathf.Min(minOffsetX, rotatedX);
                maxOffsetX = Mathf.Max(maxOffsetX, rotatedX);
                minOffsetY = Mathf.Min(minOffsetY, rotatedY);
                maxOffsetY = Mathf.Max(maxOffsetY, rotatedY);
            }

            // The pivot may come no closer to an edge than the box reaches past it. A 100x50 rect
            // with a centered pivot and no tilt has offsets -50..50 and -25..25, so with a bounds
            // xMin of -400 the lowest x is -350.
            min = new Vector2(boundsRect.xMin - minOffsetX, boundsRect.yMin - minOffsetY);
            max = new Vector2(boundsRect.xMax - maxOffsetX, boundsRect.yMax - maxOffsetY);

            //when the sprite box is wider or taller than the bounds there is no legal
            //position onto which to clamp it: pin it to the bounds center
            if (min.x > max.x)
            {
                min.x = max.x = (boundsRect.xMin + boundsRect.xMax) * 0.5f;
            }

            if (min.y > max.y)
            {
                min.y = max.y = (boundsRect.yMin + boundsRect.yMax) * 0.5f;
            }

            return true;
        }

        private void PickNewDirection()
        {
            // An angle in [0, 2π) already gives a unit vector, so the guard and Normalize only
            // catch rounding.
            float angle = Random.Range(0f, Mathf.PI * 2f);
            _direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            if (_direction.sqrMagnitude < 0.01f)
            {
                _direction = Vector2.right;
            }

            _direction.Normalize();
        }

        private void SetTilt(float degrees)
        {
            // Only z changes; the x and y rotation are kept.
            var angles = _rt.localEulerAngles;
            angles.z = degrees;
            _rt.localEulerAngles = angles;
        }

        private static float RandomRange(Vector2 range)
        {
            // Sorting the components lets a range be entered in either order.
            return Random.Range(Mathf.Min(range.x, range.y), Mathf.Max(range.x, range.y));
        }
    }
}
