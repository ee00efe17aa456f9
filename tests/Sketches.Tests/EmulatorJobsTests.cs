/*
 * Shared helpers and tests for components that connect scene input with emulated memory. Emulator
 * controllers read big-endian guest memory to move a cursor, show an object or change which
 * emulator is captured, and input providers turn pointer and key input into guest mouse and key
 * states. GroupJKTest builds cameras, subscenes, a UV sphere and emulators with capture textures,
 * and sets private fields by reflection. Each test then writes memory or moves the simulated
 * pointer, steps frames and asserts on memory, captured flags, input events or mouse states. Most
 * components are added through Inactive so that all their fields are set before the first enable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Plundertools;
using torrirex.common;
using UnityEngine;
using UnityEngine.UI;
using UnityHawk;
using UnityQemu;
using Xunit;

namespace Sketches.Tests
{
    /// <summary>
    /// Base for both test groups; only its static helpers are shared.
    /// </summary>
    public abstract class GroupJKTest : EngineTest
    {
        /// <summary>
        /// GetField on a derived type does not return private fields declared on a base type, so
        /// the loop climbs BaseType until a class declares the field; if none does, t becomes null
        /// and the call throws.
        /// </summary>
        protected static void Set(object target, string field, object value)
        {
            var t = target.GetType();
            while (t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null) t = t.BaseType;
            t.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        /// <summary>A component added to an inactive object, set up, then enabled.</summary>
        protected static T Inactive<T>(Action<T> setup, GameObject go = null) where T : Component
        {
            // With no object given, a new one is named after the component type.
            go ??= new GameObject(typeof(T).Name);
            // Deactivating first defers the component's Awake and OnEnable until setup has filled
            // its fields.
            go.SetActive(false);
            var c = go.AddComponent<T>();
            setup(c);
            go.SetActive(true);
            return c;
        }

        /// <summary>
        /// worldPositionStays is false, so at is an offset local to the parent.
        /// </summary>
        protected static GameObject Child(string name, Transform parent, Vector3 at, params Type[] types)
        {
            var go = new GameObject(name, types);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = at;
            return go;
        }

        /// <summary>A subscene at x = 100 whose camera, 10 units in front, renders into a texture of the size given.</summary>
        protected static SubsceneCamera Micro(int width, int height)
        {
            // The camera child sits at local z = -10; moving the Subscene root afterwards carries
            // it to world (100, 0, -10).
            var cam = Child("Cam", Add<Subscene>("Micro").transform, new Vector3(0f, 0f, -10f)).AddComponent<SubsceneCamera>();
            cam.transform.parent.position = new Vector3(100f, 0f, 0f);
            cam.AutoRenderTextureSize = new Vector2Int(width, height);
            return cam;
        }

        /// <summary>
        /// Orthographic size s gives 540 / s screen pixels a unit on the 1080 px screen: 432 for
        /// 1.25 and 108 for 5.
        /// </summary>
        protected static void MainCamera(float orthographicSize)
        {
            var cam = Add<Camera>("Main");
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 0f, -10f);
            cam.orthographic = true;
            cam.orthographicSize = orthographicSize;
        }

        protected static void Press(KeyCode key)
        {
            // The key is held for exactly one Step, and the release is seen on the caller's next
            // step.
            StandIn.KeyDown(key);
            StandIn.Step();
            StandIn.KeyUp(key);
        }

        /// <summary>A lat-long sphere of radius 1 whose front (facing -z) is U 0.5; U grows to the right, V upward.</summary>
        protected static Mesh Sphere(int lon = 24, int lat = 12)
        {
            // Vertex k sits in row k / (lon + 1) and column k % (lon + 1); U is column / lon and V
            // is row / lat, so each ring repeats its first vertex at U = 1 to close the seam.
            var uv = Enumerable.Range(0, (lat + 1) * (lon + 1)).Select(k => new Vector2((float)(k % (lon + 1)) / lon, (float)(k / (lon + 1)) / lat)).ToArray();
            // Each point starts on the y-z meridian at latitude π(V - 0.5) and is turned -360U
            // degrees about y; at U = 0.5 the turn is -180, which puts V = 0.5 at (0, 0, -1), the
            // front.
            var v = uv.Select(c => Quaternion.Euler(0f, -360f * c.x, 0f) * new Vector3(0f, Mathf.Sin(Mathf.PI * (c.y - 0.5f)), Mathf.Cos(Mathf.PI * (c.y - 0.5f)))).ToArray();
            var t = new List<int>();
            // a covers every vertex except the top row and skips each row's last column, so each
            // grid cell gives two triangles reaching to the row above.
            for (int a = 0; a < lat * (lon + 1); a++)
                if (a % (lon + 1) < lon)
                    foreach (var (p, q, r) in new[] { (a, a + lon + 1, a + lon + 2), (a, a + lon + 2, a + 1) })
                        // Front faces outward: the winding is flipped where it would face inward.
                        t.AddRange(Vector3.Dot(Vector3.Cross(v[q] - v[p], v[r] - v[p]), v[p] + v[q] + v[r]) > 0f ? new[] { p, q, r } : new[] { p, r, q });
            return new Mesh { vertices = v, uv = uv, triangles = t.ToArray() };
        }

        /// <summary>
        /// Every emulator gets a CaptureTexture, whose enabled flag Captures reads to tell which
        /// emulator is currently captured.
        /// </summary>
        protected static Emulator Emu(string name, params Type[] extra)
        {
            var go = new GameObject(name, extra);
            go.AddComponent<CaptureTexture>();
            return go.AddComponent<Emulator>();
        }

        protected static bool[] Captures(Emulator[] emus) => emus.Select(e => e.GetComponent<CaptureTexture>().enabled).ToArray();

        /// <summary>
        /// Folds size bytes starting at address, most significant first: bytes 0x12, 0x34 give
        /// 0x1234. With size 4 the top byte shifts into the sign bit, so callers compare the result
        /// as bits.
        /// </summary>
        protected static int ReadBE(Emulator e, int address, int size) => e.memory.Skip(address).Take(size).Aggregate(0, (acc, b) => (acc << 8) | b);
    }

    public class GroupJEmulatorTests : GroupJKTest
    {
        [Fact]
        public void J1_20251120Controller_WatchesDriveCursorAndBeast_HitsKillIt()
        {
            var emu = Emu("Emu");
            // Each value is written as two big-endian bytes; the first two drive the cursor and
            // the third decides whether the beast is shown.
            foreach (var (address, value) in new[] { (0x12C46A, 128u), (0x12C47A, 112u), (0x7FB016, 0x3319u) }) emu.WriteUnsigned(address, value, 2, true);
            var micro = Micro(256, 224).ContainingSubscene;
            var beast = Child("Beast", micro.transform, Vector3.zero, typeof(BoxCollider), typeof(Rotate));
            var cursor = new GameObject("Cursor", typeof(RectTransform)).GetComponent<RectTransform>();
            AudioClip hit = AudioClip.Create("hit", 100, 1, 100, false), death = AudioClip.Create("death", 100, 1, 100, false);
            var controller = Inactive<_20251120Controller>(c =>
            {
                c.emulator = emu; c.virtualCursor = cursor; c.beastMicroscene = micro; c.beastObject = beast;
                c.animator = c.gameObject.AddComponent<Animator>(); c.hitClip = hit; c.deathClip = death;
            }, new GameObject("Controller", typeof(AudioSource)));
            var audio = controller.GetComponent<AudioSource>();

            StandIn.Run(2);
            // The cursor takes the first value as x and the second, negated, as y.
            Assert.Equal(new Vector2(128f, -112f), cursor.anchoredPosition);
            Assert.False(beast.activeSelf);
            Press(KeyCode.A);
            Assert.Equal(3, controller.health);   // a hidden beast is not hit

            // A different third value shows the beast, and the new first value moves the cursor to
            // x = 130.
            emu.WriteUnsigned(0x7FB016, 0x1234, 2, true);
            emu.WriteUnsigned(0x12C46A, 130, 2, true);
            StandIn.Run(2);
            Assert.True(beast.activeSelf);
            Assert.Equal(new Vector2(130f, -112f), cursor.anchoredPosition);
            var spin = beast.transform.rotation;
            Press(KeyCode.A);
            // A hit on a visible beast costs one health, plays the hit clip, sets Damage and turns
            // the beast.
            Assert.True(controller.health == 2 && audio.resource == hit && controller.animator.GetBool("Damage"));
            Assert.NotEqual(spin, beast.transform.rotation);

            StandIn.Step();
            Press(KeyCode.A);
            StandIn.Step();
            Press(KeyCode.A);
            // Three hits in all take health from 3 to 0, which switches to the death clip and sets
            // Die.
            Assert.True(controller.health == 0 && audio.isPlaying && audio.resource == death && controller.animator.GetBool("Die"));
            spin = beast.transform.rotation;
            StandIn.Run(3);
            Assert.Equal(spin, beast.transform.rotation);   // the Rotate was disabled
        }

        [Fact]
        public void J2_20250919Controller_SphereUvBecomesCursor_EdgeBandPressesStick()
        {
            MainCamera(1.25f);   // 432 px a unit
            var emu = Emu("Emu");
            var sphere = new GameObject("Sphere");
            sphere.AddComponent<MeshCollider>().sharedMesh = Sphere();
            var controller = Inactive<_20250919Controller>(c => { c.emulator = emu; c.sphere = sphere; c.obiSolver = Add<Obi.ObiSolver>(); });

            // One pixel right of centre hits the sphere's front near UV (0.5, 0.5), which lands
            // near (320, 240) on the 640 × 480 cursor.
            StandIn.MousePosition = new Vector2(961f, 540f);
            StandIn.Run(2);
            Assert.InRange(controller.cursorX, 319f, 322f);
            Assert.InRange(controller.cursorY, 239f, 241f);
            // The bits of the cursorY float are written big-endian at this offset; comparing as
            // uint sidesteps the sign that ReadBE can give a 4-byte value.
            Assert.Equal((uint)BitConverter.SingleToInt32Bits(controller.cursorY), (uint)ReadBE(emu, 0xAFD9C + 0x28, 4));
            // At the centre, no input event is sent.
            Assert.Empty(emu.inputProvider.events);

            // 0.995 units up is near the top of the sphere, where V nears 1 and the flipped cursor
            // Y falls within 5% of 0.
            StandIn.MousePosition = new Vector2(961f, 540f + 0.995f * 432f);
            StandIn.Run(3);
            Assert.InRange(controller.cursorY, 0f, 0.05f * 480f);
            StandIn.MousePosition = new Vector2(961f, 540f);
            StandIn.Run(2);
            // Entering the edge band presses A Up with value 1, and coming back to the centre
            // releases it with value 0, one event each.
            Assert.Equal(new[] { ("A Up", 1, Controller.Player1), ("A Up", 0, Controller.Player1) },
                emu.inputProvider.events.Select(e => (e.name, e.value, e.controller)));
        }

        /// <summary>
        /// Each emulator gets an AudioSource, and the cycler receives them in order, index 0 first.
        /// </summary>
        static (CycleEmulators cycle, Emulator[] emus) Cycle(int count)
        {
            var emus = Enumerable.Range(0, count).Select(i => Emu("Emu" + i, typeof(AudioSource))).ToArray();
            return (Inactive<CycleEmulators>(c => c.emulators = emus.ToList()), emus);
        }

        [Fact]
        public void J3_DoubleFPSController_DeathLoadsOthersStates_HurtCycles()
        {
            var (cycle, emus) = Cycle(2);
            // Health is one byte at 0x100 starting at 3; each death state is all zero except for a
            // marker at 0x10, 0xA0 for the first emulator and 0xA1 for the second.
            var health = new List<DoubleFPSController.HealthAddress>();
            for (int i = 0; i < 2; i++)
            {
                emus[i].WriteUnsigned(0x100, 3, 1, true);
                var state = ScriptableObject.CreateInstance<Savestate>();
                state.memory = new byte[0x200];
                state.memory[0x10] = (byte)(0xA0 + i);
                health.Add(new DoubleFPSController.HealthAddress { emulator = emus[i], hexAddress = "100", size = 1, deathState = state });
            }
            // This third entry writes its address with a 0x prefix; the assertion below expects a
            // warning naming it.
            health.Add(new DoubleFPSController.HealthAddress { emulator = emus[1], hexAddress = "0x100", size = 1 });
            Inactive<DoubleFPSController>(c => { c.healthAddresses = health; c.cycleEmulators = cycle; });

            StandIn.Run(2);   // each first value cycles once: two steps land back on the first
            Assert.Equal(new[] { true, false }, Captures(emus));
            Assert.Contains(StandIn.Logs, l => l.type == LogType.Warning && l.message.Contains("0x100"));

            // Health falling from 3 to 2 counts as hurt and moves capture to the other emulator.
            emus[1].WriteUnsigned(0x100, 2, 1, true);
            StandIn.Step();
            Assert.Equal(new[] { false, true }, Captures(emus));

            // Zero health on the first emulator is a death, not a hurt.
            emus[0].WriteUnsigned(0x100, 0, 1, true);
            StandIn.Step();
            Assert.Equal(0xA1, emus[1].memory[0x10]);   // the other one loads its death state
            Assert.Equal(new[] { false, true }, Captures(emus));   // a death does not cycle
            // The loaded state is zero at 0x100, so the second emulator now reads 0 health and
            // dies in turn.
            StandIn.Step();
            Assert.Equal(0xA0, emus[0].memory[0x10]);   // whose 0 health in turn loads the first's
        }

        [Fact]
        public void J4_SimulateButtonTap_PressesNowReleasesAfterDuration()
        {
            var tap = Inactive<_20251126SimulateButtonTap>(t => { t.buttonName = "P1 A"; t.controller = Controller.Player2; }, Emu("Emu").gameObject);
            StandIn.Step();
            // Tap sends the press at once; the release waits for 0.1 s.
            tap.Tap(0.1f);
            var events = tap.emulator.inputProvider.events;
            Assert.Equal(("P1 A", 1, Controller.Player2), (events[0].name, events[0].value, events[0].controller));
            // Five more steps still fall within the 0.1 s, so only the press has been sent.
            StandIn.Run(5);
            Assert.Single(events);
            // Two further steps pass 0.1 s, and the release follows.
            StandIn.Run(2);
            Assert.Equal(("P1 A", 0, Controller.Player2), (events[1].name, events[1].value, events[1].controller));
        }

        [Fact]
        public void J5_MarioTVController_TurokHiddenMutedPaused_HealthDrivesMario_Fades()
        {
            var mario = Emu("Mario");
            var turok = Emu("Turok", typeof(AudioSource));
            var material = new Material((Shader)null);
            // The one-second animationDuration sets how long the material's _BackgroundAlpha takes
            // to fade.
            var tv = Inactive<MarioTVController>(c => { c.marioEmulator = mario; c.turokEmulator = turok; c.marioMaterial = material; c.animationDuration = 1f; });
            // A one-byte value in the second emulator's memory, which the controller turns into a
            // two-byte value in the first; 15 here gives 1088 there.
            turok.WriteUnsigned(2889093, 15, 1, true);

            StandIn.Run(30);
            // Until activated, the second emulator is not captured and is kept muted and paused.
            Assert.False(turok.GetComponent<CaptureTexture>().enabled);
            Assert.True(turok.IsMuted && turok.IsPaused);
            Assert.Equal(1088, ReadBE(mario, 3387934, 2));
            Assert.Equal(0.095f, material.GetFloat("_BackgroundAlpha"), 3);   // 0.25 (1 - ln(1 + 0.5 (e - 1)))

            turok.WriteUnsigned(2889093, 45, 1, true);
            StandIn.Step();
            Assert.Equal(2176, ReadBE(mario, 3387934, 2));

            // Activation restores capture, sound and running, and the alpha fades to 0 within 40
            // steps.
            tv.ActivateTurok();
            Assert.True(turok.GetComponent<CaptureTexture>().enabled);
            Assert.False(turok.IsMuted || turok.IsPaused);
            StandIn.Run(40);
            Assert.Equal(0f, material.GetFloat("_BackgroundAlpha"), 5);
        }

        [Fact]
        public void J6_CycleEmulators_ZAdvancesAfterDelay_HoldingRepeats()
        {
            var (cycle, emus) = Cycle(3);
            StandIn.Step();
            // At start only the first emulator is captured, and the others are paused.
            Assert.Equal(new[] { true, false, false }, Captures(emus));
            Assert.Equal(new[] { false, true, true }, emus.Select(e => e.IsPaused));

            Press(KeyCode.Z);
            StandIn.Run(9);   // 0.167 s
            // The press has not advanced capture yet.
            Assert.Equal(new[] { true, false, false }, Captures(emus));
            StandIn.Run(3);
            // Three more steps pass the delay: capture moves to index 1, which is unpaused, while
            // the one it left is paused.
            Assert.Equal(new[] { false, true, false }, Captures(emus));
            Assert.Equal(new[] { true, false, true }, emus.Select(e => e.IsPaused));

            cycle.whileHeld = true;
            StandIn.KeyDown(KeyCode.Z);
            StandIn.Run(25);   // two delays: 1 → 2 → 0
            StandIn.KeyUp(KeyCode.Z);
            StandIn.Run(15);
            // Once the key is released no further advance follows, leaving index 0 captured.
            Assert.Equal(new[] { true, false, false }, Captures(emus));

            cycle.pauseInactive = false;   // the one left is muted instead
            // Next moves capture on to index 1; with pauseInactive off, the emulator it leaves is
            // muted instead of paused.
            cycle.Next();
            Assert.True(emus[0].IsMuted && !emus[0].IsPaused && !emus[1].IsPaused);
        }
    }

    public class GroupKQemuTests : GroupJKTest
    {
        /// <summary>
        /// Flattens the last mouse state the guest received into (x, y, left, middle, right) for
        /// one-line comparisons.
        /// </summary>
        static (int, int, bool, bool, bool) M(VirtualMachine vm) => (vm.MouseState.x, vm.MouseState.y, vm.MouseState.left, vm.MouseState.middle, vm.MouseState.right);

        /// <summary>A 640×480 guest and a 4×3 surface at the origin under an orthographic main camera (108 px a unit).</summary>
        static VirtualMachine Guest(out GameObject surface)
        {
            // Size 5 gives 108 px a unit, so the 4 × 3 surface covers 432 × 324 px around the
            // screen centre (960, 540).
            MainCamera(5f);
            surface = new GameObject("Surface");
            surface.transform.localScale = new Vector3(4f, 3f, 1f);
            return Add<VirtualMachine>("VM");
        }

        // (860, 630) is UV (0.2685, 0.7778) on the surface: guest (171, 106) with V flipped.
        static readonly Vector2 OnSurface = new Vector2(860f, 630f), OffLeft = new Vector2(100f, 630f);

        [Fact]
        public void K1_KeyMapped_KeysAndMappedButtonsReachGuest_MouseWhenPassed()
        {
            var vm = Add<VirtualMachine>("VM");
            // Return maps to the guest key "ret", and Space to the guest's right mouse button.
            var p = vm.gameObject.AddComponent<KeyMappedBasicInputProvider>();
            p.keyMappings.Add(new KeyMappedBasicInputProvider.KeyMapping { hostKey = KeyCode.Return, guestKey = "ret" });
            p.keyMappings.Add(new KeyMappedBasicInputProvider.KeyMapping { hostKey = KeyCode.Space, kind = QemuButtonKind.MouseRight });
            // Screen (480, 270) scales to guest (160, 360): 480 / 1920 × 640 across, and 270 /
            // 1080 × 480 measured from the bottom, then flipped.
            StandIn.MousePosition = new Vector2(480f, 270f);
            Press(KeyCode.Return);
            StandIn.Step();
            Assert.Equal(new[] { ("ret", true), ("ret", false) }, vm.ReceivedKeys.Select(k => (k.key, k.down)));
            Assert.Equal((160, 360, false, false, false), M(vm));

            StandIn.KeyDown(KeyCode.Space);
            StandIn.MouseButton(0, true);
            StandIn.Step();
            // Left comes from the host mouse button and right from the mapped Space key.
            Assert.Equal((160, 360, true, false, true), M(vm));

            // Without the host mouse only a mapped button's change is sent, at the last pointer position.
            p.passMouseInput = false;
            StandIn.MousePosition = Vector2.zero;
            StandIn.KeyUp(KeyCode.Space);
            StandIn.Run(2);
            Assert.Equal(4, vm.ReceivedMouseStates.Count);
            // Releasing Space sends right off at (160, 360), even though the pointer moved to the
            // origin, and the host's held left button is not passed.
            Assert.Equal((160, 360, false, false, false), M(vm));
            StandIn.KeyDown(KeyCode.Space);
            StandIn.Step();
            Assert.Equal((160, 360, false, false, true), M(vm));
        }

        [Fact]
        public void K2_QuadProvider_MapsPointer_EdgeModes_AlphaTest_LeavingReleasesOnce()
        {
            var vm = Guest(out var quad);
            // The private edgeMode field is set through Set before the provider first enables.
            var p = Inactive<QemuQuadInputProvider>(q => Set(q, "edgeMode", QuadEdgeMode.RequireInside), quad);
            StandIn.MousePosition = new Vector2(960f, 540f);
            StandIn.Step();
            // The screen centre is the surface centre: UV (0.5, 0.5), guest (320, 240).
            Assert.Equal((320, 240, false, false, false), M(vm));
            StandIn.MousePosition = OnSurface;
            StandIn.MouseButton(0, true);
            StandIn.Step();
            // OnSurface is 100 px left and 90 px up from centre: U = 0.5 - 100 / 432, V = 0.5 + 90
            // / 324, which gives guest (171, 106) after scaling, flipping V and truncating.
            Assert.Equal((171, 106, true, false, false), M(vm));

            StandIn.MousePosition = OffLeft;
            StandIn.Run(3);
            // Under RequireInside, leaving the surface keeps the last position and releases the
            // button; three steps outside add only one state.
            Assert.Equal((171, 106, false, false, false), M(vm));
            Assert.Equal(3, vm.ReceivedMouseStates.Count);

            Set(p, "edgeMode", QuadEdgeMode.ClampToEdges);
            StandIn.Step();
            // ClampToEdges pins the far-left pointer to guest x = 0 and passes the still-held
            // button again.
            Assert.Equal((0, 106, true, false, false), M(vm));

            var alpha = new Texture2D(2, 1);   // left texel transparent, right opaque
            alpha.SetPixel(0, 0, Color.clear);
            alpha.SetPixel(1, 0, Color.white);
            Set(p, "alphaSource", alpha);
            p.AlphaHitMinimumThreshold = 0.5f;
            // 100 px right of centre is U ≈ 0.73, inside the opaque right texel, and maps to guest
            // x 468.
            StandIn.MousePosition = new Vector2(1060f, 630f);
            StandIn.Step();
            Assert.Equal((468, 106, true, false, false), M(vm));
            StandIn.MousePosition = OnSurface;
            StandIn.Run(2);
            // Back at OnSurface, U ≈ 0.27 falls in the transparent left texel, below the 0.5
            // threshold, so it counts as outside and the button is released with one more state.
            Assert.Equal(6, vm.ReceivedMouseStates.Count);
            Assert.False(vm.MouseState.left);
        }

        [Fact]
        public void K3_MeshProvider_MapsUvToGuest_LeavingReleasesOnce()
        {
            var vm = Guest(out var surface);
            surface.AddComponent<MeshCollider>().sharedMesh = new Mesh   // the 1×1 quad, UV (0,0) at its lower left
            {
                vertices = new[] { new Vector3(-.5f, -.5f), new Vector3(-.5f, .5f), new Vector3(.5f, .5f), new Vector3(.5f, -.5f) },
                uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right },
                triangles = new[] { 0, 1, 2, 0, 2, 3 },
            };
            // The mesh provider maps the hit UV; for this quad scaled 4 × 3 the UV of OnSurface
            // matches the quad provider's mapping.
            surface.AddComponent<QemuMeshInputProvider>();
            StandIn.MousePosition = OnSurface;
            StandIn.MouseButton(1, true);
            StandIn.Step();
            // Mouse button 1 reaches the guest as right.
            Assert.Equal((171, 106, false, false, true), M(vm));
            StandIn.MousePosition = OffLeft;
            StandIn.Run(3);
            Assert.Equal((171, 106, false, false, false), M(vm));
            // One state for the press and one release on leaving; the later steps outside send
            // nothing.
            Assert.Equal(2, vm.ReceivedMouseStates.Count);
        }

        [Fact]
        public void K4_UIProvider_RawImage_ConstraintRectClampAndClickInsideOnly()
        {
            var vm = Add<VirtualMachine>("VM");
            var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
            var image = Child("Image", canvas.transform, Vector3.zero, typeof(RawImage)).GetComponent<RawImage>();
            var middle = (RectTransform)Child("Middle", canvas.transform, Vector3.zero, typeof(RectTransform)).transform;
            // The image is 640 × 480 and centred, so one image pixel is one guest pixel, with
            // screen x = 640 + image x and screen y = 300 + image y.
            image.rectTransform.sizeDelta = new Vector2(640f, 480f);
            middle.sizeDelta = new Vector2(320f, 240f);
            var p = Inactive<QemuUIInputProvider>(q => q.Display = image);

            StandIn.MousePosition = new Vector2(960f - 320f + 171.5f, 540f - 240f + 373.5f);   // image pixel (171.5, 373.5)
            StandIn.MouseButton(0, true);
            StandIn.Step();
            // Image y 373.5 counted from the bottom becomes guest y 480 - 373.5 = 106.5, truncated
            // to 106.
            Assert.Equal((171, 106, true, false, false), M(vm));

            p.ConstraintRect = middle;   // the pointer is above it
            p.CursorUpdateInsideOnly = true;
            StandIn.Run(3);
            // With updates only inside the constraint, the pointer above it sends a single
            // release.
            Assert.Equal((171, 106, false, false, false), M(vm));
            Assert.Equal(2, vm.ReceivedMouseStates.Count);

            p.CursorUpdateInsideOnly = false;
            p.ClampCursor = true;
            StandIn.Step();
            Assert.Equal((171, false), (vm.MouseState.x, vm.MouseState.left));   // buttons only inside
            // The middle rect spans image y 120 to 360, so clamping to its top edge gives a guest
            // y near 480 - 360 = 120.
            Assert.InRange(vm.MouseState.y, 119, 120);   // on the middle rect's top edge
            p.ClickInsideOnly = false;
            StandIn.Step();
            // With ClickInsideOnly off, the held button passes at the clamped spot.
            Assert.True(vm.MouseState.left);
        }

        [Fact]
        public void K5_SolitaireCursorAugment_HoldEmitsAtCursor_AddsScore_SkipsWithoutGdb()
        {
            var vm = Add<VirtualMachine>("VM");
            var map = Add<GuestWinXpProcessMemoryMap>("Map");
            // The watched four bytes at 0x1000 start at 0xFF, written little-endian.
            map.watches.Add(new GuestWinXpProcessMemoryMap.Watch { address = 0x1000, byteCount = 4 });
            vm.WriteUnsigned(0x1000, 0xFF, 4, false);
            // The source camera renders 200 × 100 and the overlay shows it at 400 × 200, so
            // overlay pixels halve into source pixels.
            var source = Micro(200, 100);
            var particles = Child("Particles", source.transform.parent, Vector3.zero).AddComponent<ParticleSystem>();
            var overlay = Child("Overlay", new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>().transform, Vector3.zero, typeof(RawImage));
            ((RectTransform)overlay.transform).sizeDelta = new Vector2(400f, 200f);
            var display = Inactive<SubsceneUIDisplay>(d => d.SourceCamera = source, overlay);
            Inactive<Sketches.SolitaireCursorAugment>(a =>
            {
                Set(a, "virtualMachine", vm); Set(a, "memoryMap", map); Set(a, "overlayDisplay", display); Set(a, "particles", particles);
            });

            StandIn.MousePosition = new Vector2(960f + 100f, 540f + 50f);   // source pixel (150, 75)
            StandIn.Step();
            // Hovering without the button emits nothing.
            Assert.Equal(0, particles.particleCount);
            StandIn.MouseButton(0, true);
            StandIn.Run(3);
            // Each of the three held steps emits four particles and adds one to the watched value.
            Assert.Equal(12, particles.particleCount);
            Assert.Equal(0xFFu + 3, vm.ReadUnsigned(0x1000, 4, false));
            var emitted = new ParticleSystem.Particle[12];
            particles.GetParticles(emitted);
            // Viewport (0.75, 0.75) at depth 10: half extents 11.547 × 5.774.
            Assert.Equal(105.774f, emitted[11].position.x, 2);
            // Viewport 0.75 is half a half-extent from centre: 100 + 11.547 / 2 on x and 5.774 / 2
            // on y, since the camera sits at x = 100.
            Assert.Equal(2.887f, emitted[11].position.y, 2);
            // Particles get no velocity along z.
            Assert.Equal(0f, emitted[11].velocity.z);

            StandIn.MousePosition = new Vector2(700f, 540f);   // off the overlay
            StandIn.Step();
            // Off the overlay, no particles are added.
            Assert.Equal(12, particles.particleCount);

            StandIn.MousePosition = new Vector2(1060f, 590f);
            vm.GdbConnected = false;
            // With GdbConnected false, particles are still emitted, but the watched value is not
            // changed and one warning is logged across the three steps.
            StandIn.Run(3);
            Assert.Equal(24, particles.particleCount);
            Assert.Single(StandIn.Logs, l => l.type == LogType.Warning && l.message.Contains("GDB not connected"));
            vm.GdbConnected = true;
            // The value written earlier is still the same after reconnecting.
            Assert.Equal(0xFFu + 3, vm.ReadUnsigned(0x1000, 4, false));
        }
    }
}
