/*
 * While the left mouse button is held over the overlay's source image, converts the cursor
 * position to a world point through the crop camera and emits a burst of particles there. It then
 * adds to a score value in guest memory through the virtual machine's GDB connection. The camera
 * comes from CropBoundaryColliders when present, otherwise from the overlay's source subscene.
 * Each score update reads the watched address, adds scoreIncrement and writes the result back
 * within one memory session. A missing GDB connection, a missing watch and failed writes produce
 * one-time or rate-limited warnings and do not stop emission.
 */
using torrirex.common;
using UnityEngine;

namespace Sketches
{
    /// <summary>
    /// Hold mouse: emit flat particles at the cursor through the micro display (see <see cref="CropBoundaryColliders"/>).
    /// Each emission bumps guest score via GDB.
    /// </summary>
    public sealed class SolitaireCursorAugment : MonoBehaviour
    {
        [SerializeField] private UnityQemu.VirtualMachine virtualMachine;
        [SerializeField] private UnityQemu.GuestProcessMemoryMap memoryMap;
        [SerializeField] private SubsceneUIDisplay overlayDisplay;
        [SerializeField] private ParticleSystem particles;
        [SerializeField] private CropBoundaryColliders boundaries;

        [SerializeField] private int particlesPerFrame = 4;
        [SerializeField] private float emitSpeed = 180f;
        [SerializeField] private float emitLifetime = 10f;
        [SerializeField] private float emitSize = 8f;
        [SerializeField] private uint scoreIncrement = 1;
        [SerializeField] private bool littleEndian = true;

        [Tooltip("Index into memoryMap.watches (default: sole score watch).")]
        [SerializeField] private int scoreWatchIndex;

        /// <summary>
        /// One-time warning flags; _warnedGdb is cleared after any frame with GDB connected, so a
        /// later disconnect warns again.
        /// </summary>
        private bool _warnedMissingWatch;
        private bool _warnedGdb;
        /// <summary>
        /// Shared throttle time: set 5 seconds ahead after a disconnect check and 2 seconds ahead
        /// after a failed write.
        /// </summary>
        private float _nextGdbWarnTime;

        private void Reset()
        {
            virtualMachine = FindAnyObjectByType<UnityQemu.VirtualMachine>();
            memoryMap = null;
            overlayDisplay = GetComponentInChildren<SubsceneUIDisplay>(true);
            particles = GetComponentInChildren<ParticleSystem>(true);
            boundaries = GetComponent<CropBoundaryColliders>();
        }

        private void Update()
        {
            if (!Input.GetMouseButton(0))
                return;
            if (overlayDisplay == null || particles == null)
                return;

            Vector2 sourcePos;
            bool inSource;
            // inSource is false when the cursor lies outside the source area; nothing is emitted
            // or scored then.
            if (!overlayDisplay.TryGetMousePositionInSourceSpace(out sourcePos, out inSource) || !inSource)
                return;

            EmitAtSourcePosition(sourcePos);
            TryIncrementScore();
        }

        private void EmitAtSourcePosition(Vector2 sourcePos)
        {
            Camera cam = boundaries != null ? boundaries.ViewCamera : null;
            if (cam == null)
                cam = overlayDisplay.SourceSubscene != null ? overlayDisplay.SourceSubscene.Camera : null;
            if (cam == null)
                return;

            // Uses the Z gap between the camera and the particle system as the ScreenToWorldPoint
            // depth, so particles land on the particle system's plane.
            float distance = Mathf.Abs(cam.transform.position.z - particles.transform.position.z);
            Vector3 world = cam.ScreenToWorldPoint(new Vector3(sourcePos.x, sourcePos.y, distance));

            var emit = new ParticleSystem.EmitParams
            {
                position = world,
                velocity = Random.insideUnitSphere * emitSpeed,
                startLifetime = emitLifetime,
                startSize = emitSize,
                applyShapeToPosition = true
            };
            // Z velocity is zeroed to keep particles flat in that plane.
            emit.velocity = new Vector3(emit.velocity.x, emit.velocity.y, 0f);
            // Every particle in the burst shares the same random velocity; at least one particle
            // is emitted.
            particles.Emit(emit, Mathf.Max(1, particlesPerFrame));
        }

        private void TryIncrementScore()
        {
            if (virtualMachine == null || !virtualMachine.GdbConnected)
            {
                if (Time.unscaledTime >= _nextGdbWarnTime)
                {
                    if (!_warnedGdb)
                    {
                        Debug.LogWarning("[SolitaireCursorAugment] GDB not connected — score increments skipped.", this);
                        _warnedGdb = true;
                    }

                    _nextGdbWarnTime = Time.unscaledTime + 5f;
                }

                return;
            }

            _warnedGdb = false;

            UnityQemu.GuestWinXpProcessMemoryMap winXpMap = (UnityQemu.GuestWinXpProcessMemoryMap)memoryMap;
            if (winXpMap == null || winXpMap.watches == null || scoreWatchIndex < 0 || scoreWatchIndex >= winXpMap.watches.Count)
            {
                if (!_warnedMissingWatch)
                {
                    Debug.LogWarning("[SolitaireCursorAugment] No score watch on memory map.", this);
                    _warnedMissingWatch = true;
                }

                return;
            }

            UnityQemu.GuestWinXpProcessMemoryMap.Watch watch = winXpMap.watches[scoreWatchIndex];
            // Reads and writes 1 to 4 bytes; a wider watch is treated as 4.
            int bytes = Mathf.Clamp(watch.byteCount, 1, 4);
            bool bigEndian = !littleEndian;

            try
            {
                using (UnityQemu.VirtualMachine.GdbMemorySession session = virtualMachine.BeginMemorySession())
                {
                    uint current = virtualMachine.ReadUnsigned(watch.address, bytes, bigEndian);
                    // Unsigned addition wraps on overflow instead of throwing.
                    uint next = current + scoreIncrement;
                    virtualMachine.WriteUnsigned(watch.address, next, bytes, bigEndian);
                }
            }
            catch (System.Exception ex)
            {
                if (Time.unscaledTime >= _nextGdbWarnTime)
                {
                    Debug.LogWarning($"[SolitaireCursorAugment] Score write failed: {ex.Message}", this);
                    _nextGdbWarnTime = Time.unscaledTime + 2f;
                }
            }
        }
    }
}
