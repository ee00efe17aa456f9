// Stand-in for UnityHawk's Emulator: guest memory, run state, memory watches and input events (no console is emulated).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityHawk
{
    /// <summary>Which player's controller an input event is for.</summary>
    public enum Controller
    {
        Player1,
        Player2,
    }

    /// <summary>One button (or analog axis) value sent to the game.</summary>
    [Serializable]
    public struct InputEvent
    {
        public string name;
        public int value;
        public Controller controller;

        public InputEvent(string name, int value, Controller controller, bool isAnalog = false)
        {
            this.name = name;
            this.value = value;
            this.controller = controller;
        }
    }

    /// <summary>Queues the input events the game receives, in the order they were added.</summary>
    [Serializable]
    public class InputProvider
    {
        public readonly List<InputEvent> events = new List<InputEvent>();

        public void AddInputEvent(InputEvent inputEvent) => events.Add(inputEvent);
    }

    /// <summary>A saved machine state: the guest memory at the moment it was saved.</summary>
    public class Savestate : ScriptableObject
    {
        public byte[] memory;
    }

    /// <summary>
    /// Runs a game from its Start on: sets IsRunning and raises <see cref="OnRunning"/> there.
    /// <see cref="memory"/> is the guest memory (one domain; a scene may fill it). Watches are
    /// checked every frame while running and report a value when first watched and on each change.
    /// </summary>
    public class Emulator : MonoBehaviour
    {
        class MemoryWatch
        {
            public long address;
            public int size;
            public bool bigEndian;
            public Action<uint> callback;
            public uint value;
        }

        /// <summary>Guest memory; allocated with 8 MiB at Awake when unset or empty.</summary>
        public byte[] memory;
        public InputProvider inputProvider = new InputProvider();

        readonly List<MemoryWatch> watches = new List<MemoryWatch>();
        bool paused;
        bool muted;

        Action onRunning;

        /// <summary>
        /// Raised when the game starts running. A handler added while it already runs is called at
        /// once: a real emulator boots after the scene's Starts, so callers subscribe in Start.
        /// </summary>
        public event Action OnRunning
        {
            add
            {
                onRunning += value;
                if (IsRunning)
                {
                    value();
                }
            }
            remove => onRunning -= value;
        }

        public bool IsRunning { get; private set; }
        public bool IsPaused => paused;
        /// <summary>The AudioSource's mute when the emulator has one, else its own flag.</summary>
        public bool IsMuted
        {
            get
            {
                var audioSource = GetComponent<AudioSource>();
                return audioSource != null ? audioSource.mute : muted;
            }
        }

        void Awake()
        {
            if (memory == null || memory.Length == 0)
            {
                memory = new byte[0x800000];
            }
        }

        void Start()
        {
            IsRunning = true;
            onRunning?.Invoke();
        }

        void Update()
        {
            foreach (var watch in watches.ToArray())
            {
                uint value = Read(watch.address, watch.size, watch.bigEndian);
                if (value != watch.value)
                {
                    watch.value = value;
                    watch.callback(value);
                }
            }
        }

        public void Pause() => paused = true;

        public void Unpause() => paused = false;

        public void Mute() => SetMuted(true);

        public void Unmute() => SetMuted(false);

        void SetMuted(bool value)
        {
            muted = value;
            var audioSource = GetComponent<AudioSource>();
            if (audioSource != null)
            {
                audioSource.mute = value;
            }
        }

        /// <summary>Calls <paramref name="callback"/> with the value now and whenever it changes.</summary>
        public void WatchUnsigned(long address, int size, bool bigEndian, string domain, Action<uint> callback)
        {
            var watch = new MemoryWatch { address = address, size = size, bigEndian = bigEndian, callback = callback };
            watch.value = Read(address, size, bigEndian);
            watches.Add(watch);
            callback(watch.value);
        }

        public void WriteUnsigned(long address, uint value, int size, bool bigEndian)
        {
            for (int i = 0; i < size; i++)
            {
                int shift = 8 * (bigEndian ? size - 1 - i : i);
                memory[address + i] = (byte)(value >> shift);
            }
        }

        public void WriteFloat(long address, float value, bool bigEndian)
        {
            WriteUnsigned(address, BitConverter.SingleToUInt32Bits(value), 4, bigEndian);
        }

        /// <summary>Restores the memory the savestate holds.</summary>
        public void LoadState(Savestate savestate)
        {
            if (savestate == null || savestate.memory == null)
            {
                return;
            }

            Array.Copy(savestate.memory, memory, Math.Min(savestate.memory.Length, memory.Length));
        }

        uint Read(long address, int size, bool bigEndian)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
            {
                int shift = 8 * (bigEndian ? size - 1 - i : i);
                value |= (uint)memory[address + i] << shift;
            }

            return value;
        }
    }
}
