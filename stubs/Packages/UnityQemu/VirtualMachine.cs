// Stand-in for UnityQemu's VirtualMachine: framebuffer texture, per-frame input polling, guest memory over a GDB session (no VM runs).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityQemu
{
    /// <summary>A key press or release the guest received (QEMU key name).</summary>
    public struct QemuKeyEvent
    {
        public string key;
        public bool down;

        public QemuKeyEvent(string key, bool down)
        {
            this.key = key;
            this.down = down;
        }
    }

    /// <summary>An absolute pointer state in guest pixels (top-left origin) with the three buttons.</summary>
    public struct QemuMouseState
    {
        public int x;
        public int y;
        public bool left;
        public bool middle;
        public bool right;

        public QemuMouseState(int x, int y, bool left, bool middle, bool right)
        {
            this.x = x;
            this.y = y;
            this.left = left;
            this.middle = middle;
            this.right = right;
        }
    }

    /// <summary>The input gathered from the providers in one frame.</summary>
    public sealed class QemuInputFrame
    {
        public readonly List<QemuKeyEvent> keys = new List<QemuKeyEvent>();
        public bool hasMouse;
        public QemuMouseState mouse;

        public void AddKey(string key, bool down) => keys.Add(new QemuKeyEvent(key, down));

        /// <summary>Sets the frame's pointer state; a later call in the same frame replaces it.</summary>
        public void SetMouse(int x, int y, bool left, bool middle, bool right)
        {
            mouse = new QemuMouseState(x, y, left, middle, right);
            hasMouse = true;
        }
    }

    /// <summary>
    /// Feeds input to a <see cref="VirtualMachine"/>, which polls every enabled provider whose
    /// <see cref="Machine"/> it is, once per frame.
    /// </summary>
    public abstract class QemuInputProvider : MonoBehaviour
    {
        [SerializeField]
        VirtualMachine machine;

        /// <summary>The assigned machine, else the one in the parents, else any in the scene.</summary>
        public VirtualMachine Machine
        {
            get
            {
                if (machine == null)
                {
                    machine = GetComponentInParent<VirtualMachine>();
                }

                if (machine == null)
                {
                    machine = FindAnyObjectByType<VirtualMachine>();
                }

                return machine;
            }
        }

        /// <summary>The frame being polled, or null outside <see cref="PollInput"/>.</summary>
        protected QemuInputFrame CurrentFrame { get; private set; }

        protected internal abstract void PollInput(QemuInputFrame frame);

        internal void Poll(QemuInputFrame frame)
        {
            CurrentFrame = frame;
            try
            {
                PollInput(frame);
            }
            finally
            {
                CurrentFrame = null;
            }
        }
    }

    /// <summary>
    /// A QEMU guest. Its framebuffer is <see cref="Texture"/> (Width × Height); after the host
    /// calls <see cref="MarkTextureUpdated"/> the next Update raises <see cref="OnTextureUpdated"/>,
    /// then polls the input providers. What the guest received is kept in
    /// <see cref="ReceivedKeys"/> and <see cref="ReceivedMouseStates"/>. Guest memory is read and
    /// written through the GDB stub while <see cref="GdbConnected"/>.
    /// </summary>
    public class VirtualMachine : MonoBehaviour
    {
        /// <summary>A batch of GDB memory accesses; dispose to end it.</summary>
        public sealed class GdbMemorySession : IDisposable
        {
            internal GdbMemorySession()
            {
            }

            public void Dispose()
            {
            }
        }

        [SerializeField]
        int width = 640;

        [SerializeField]
        int height = 480;

        readonly Dictionary<ulong, byte> memory = new Dictionary<ulong, byte>();
        bool textureUpdated;

        public int Width => width;
        public int Height => height;
        public Texture2D Texture { get; private set; }
        public bool GdbConnected { get; set; } = true;

        /// <summary>Key events the guest received, in order.</summary>
        public readonly List<QemuKeyEvent> ReceivedKeys = new List<QemuKeyEvent>();
        /// <summary>Every pointer state the guest received, in order.</summary>
        public readonly List<QemuMouseState> ReceivedMouseStates = new List<QemuMouseState>();

        /// <summary>The last pointer state the guest received.</summary>
        public QemuMouseState MouseState => ReceivedMouseStates.Count > 0 ? ReceivedMouseStates[ReceivedMouseStates.Count - 1] : default;

        public event Action OnTextureUpdated;

        void Awake()
        {
            Texture = new Texture2D(width, height, TextureFormat.RGB24, false);
            textureUpdated = true;
        }

        /// <summary>The guest drew a new frame into <see cref="Texture"/>.</summary>
        public void MarkTextureUpdated() => textureUpdated = true;

        void Update()
        {
            if (textureUpdated)
            {
                textureUpdated = false;
                OnTextureUpdated?.Invoke();
            }

            var frame = new QemuInputFrame();
            foreach (var provider in FindObjectsByType<QemuInputProvider>(FindObjectsSortMode.None))
            {
                if (provider.isActiveAndEnabled && provider.Machine == this)
                {
                    provider.Poll(frame);
                }
            }

            ReceivedKeys.AddRange(frame.keys);
            if (frame.hasMouse)
            {
                ReceivedMouseStates.Add(frame.mouse);
            }
        }

        public GdbMemorySession BeginMemorySession()
        {
            RequireGdb();
            return new GdbMemorySession();
        }

        /// <summary>Reads <paramref name="byteCount"/> (1..4) bytes of guest memory in the byte order asked.</summary>
        public uint ReadUnsigned(ulong address, int byteCount, bool bigEndian)
        {
            RequireGdb();
            uint value = 0;
            for (int i = 0; i < byteCount; i++)
            {
                memory.TryGetValue(address + (ulong)i, out byte b);
                value |= (uint)b << (8 * (bigEndian ? byteCount - 1 - i : i));
            }

            return value;
        }

        /// <summary>Writes the low <paramref name="byteCount"/> (1..4) bytes of <paramref name="value"/> in the byte order asked.</summary>
        public void WriteUnsigned(ulong address, uint value, int byteCount, bool bigEndian)
        {
            RequireGdb();
            for (int i = 0; i < byteCount; i++)
            {
                memory[address + (ulong)i] = (byte)(value >> (8 * (bigEndian ? byteCount - 1 - i : i)));
            }
        }

        void RequireGdb()
        {
            if (!GdbConnected)
            {
                throw new InvalidOperationException("GDB is not connected.");
            }
        }
    }

    /// <summary>Where values live in a guest process's memory.</summary>
    public abstract class GuestProcessMemoryMap : MonoBehaviour
    {
    }

    /// <summary>Named values in a Windows XP guest process.</summary>
    public class GuestWinXpProcessMemoryMap : GuestProcessMemoryMap
    {
        [Serializable]
        public class Watch
        {
            public ulong address;
            public int byteCount = 4;
        }

        public List<Watch> watches = new List<Watch>();
    }
}
