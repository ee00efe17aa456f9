using System;
using System.Linq;
using System.Reflection;
using Obi;
using torrirex.common;
using UnityEngine;
using Xunit;
using static UnityEngine.StandIn;

namespace Sketches.Tests
{
    /// <summary>Group I scenes: a camera at the origin looking down +z, particles in a line 5 units before it.</summary>
    public abstract class GroupIFluidTest : EngineTest
    {
        /// <summary>
        /// Instance fields of either visibility, so Set reaches private serialized fields as well
        /// as public ones.
        /// </summary>
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Climbs from the runtime type toward its bases until one returns the field, because a
        /// private field declared on a base class is only visible from that base type. A name that
        /// no type in the chain has runs t to null and throws NullReferenceException.
        /// </summary>
        protected static void Set(object target, string field, object value)
        {
            Type t = target.GetType();
            while (t.GetField(field, Any) == null) t = t.BaseType;
            t.GetField(field, Any).SetValue(target, value);
        }

        /// <summary>
        /// Passing false keeps the new object's identity local pose, so it sits at the parent's
        /// origin rather than at the world origin.
        /// </summary>
        protected static T Child<T>(Component parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The tag lets components that look up Camera.main find this camera.
        /// </summary>
        protected static Camera MainCamera()
        {
            var cam = Add<Camera>("Main Camera");
            cam.gameObject.tag = "MainCamera";
            return cam;
        }

        /// <summary>
        /// Particles are added in argument order, so particle i sits at (xs[i], 0, 5) and is entry
        /// i of externalForces; LineSolver(-1, 0, 1) puts index 1 on the camera axis.
        /// </summary>
        protected static ObiSolver LineSolver(params float[] xs)
        {
            var solver = Add<ObiSolver>("Solver");
            foreach (float x in xs) solver.AddParticle(new Vector3(x, 0f, 5f), 0.1f);
            return solver;
        }

        /// <summary>
        /// Screen point of x on the particle line, used to aim the cursor at a particle or at the
        /// gap between two.
        /// </summary>
        protected static Vector2 ScreenOf(Camera cam, float x) => cam.WorldToScreenPoint(new Vector3(x, 0f, 5f));

        /// <summary>
        /// The key is down for exactly one frame; the release is not stepped, so the next Step is
        /// the first to see it up.
        /// </summary>
        protected static void Tap(KeyCode key)
        {
            KeyDown(key);
            Step();
            KeyUp(key);
        }

        protected static Vector3 Force(ObiSolver solver, int i) => solver.externalForces[i];

        /// <summary>
        /// Magnitudes only, rounded to two decimals, so 99.999 reads as 100 and whole rows compare
        /// with Assert.Equal; the direction is dropped.
        /// </summary>
        protected static float[] Pushed(ObiSolver solver) =>
            Enumerable.Range(0, solver.externalForces.count).Select(i => MathF.Round(Force(solver, i).magnitude, 2)).ToArray();

        /// <summary>
        /// Compares by Euclidean distance, so tolerance bounds the whole vector error rather than
        /// each component.
        /// </summary>
        protected static void AssertNear(Vector3 expected, Vector3 actual, float tolerance = 1e-3f) =>
            Assert.True((expected - actual).magnitude <= tolerance, $"expected {expected}, got {actual}");
    }

    public class GroupICursorTests : GroupIFluidTest
    {
        /// <summary>
        /// The default mode, then a constant force, then Motion mode with the solver turned, all
        /// aimed at particle 1 on the camera axis.
        /// </summary>
        [Fact]
        public void CursorParticleForce_ImpulseThenDragOnTheParticleUnderTheCursor_ClearedOffIt()
        {
            var cam = MainCamera();
            var solver = LineSolver(-1f, 0f, 1f);
            var force = solver.gameObject.AddComponent<CursorParticleForce>();
            MousePosition = ScreenOf(cam, 0f);
            Step();
            MouseButton(0, true);
            Step();
            // 1100 is the 1000 that the Motion-mode press below gives with no constant force, plus
            // the 100 that each later held frame keeps, both along the ray, which is +z here.
            AssertNear(new Vector3(0f, 0f, 1100f), Force(solver, 1), 0.1f);
            Run(7);
            // Only the particle under the cursor is pushed; its neighbours at x = ±1 stay at zero.
            Assert.Equal(new[] { 0f, 100f, 0f }, Pushed(solver));
            MouseButton(0, false);
            Step();
            // One frame after release the particle's force is back to zero.
            Assert.Equal(0f, Pushed(solver)[1]);

            // With the button up, a nonzero ConstantForce alone pushes the particle under the
            // cursor.
            force.ConstantForce = 50f;
            Step();
            Assert.Equal(new[] { 0f, 50f, 0f }, Pushed(solver));
            MousePosition = ScreenOf(cam, 1f); // straight onto the next particle: the last one is let go
            Step();
            Assert.Equal(new[] { 0f, 0f, 50f }, Pushed(solver));
            MousePosition = ScreenOf(cam, 0.5f); // between particles: nothing hit
            Step();
            Assert.Equal(new[] { 0f, 0f, 0f }, Pushed(solver));

            // Motion mode, with the solver turned a quarter about z (forces are in solver space).
            solver.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            force.Mode = CursorForceMode.Motion;
            force.ConstantForce = 0f;
            // Pixels between x = 0 and x = 1 at depth 5, used to turn the 2 px cursor move below
            // into world units.
            float pixelsPerUnit = ScreenOf(cam, 1f).x - ScreenOf(cam, 0f).x;
            MousePosition = ScreenOf(cam, 0f);
            MouseButton(0, true);
            Step();
            AssertNear(new Vector3(0f, 0f, 1000f), Force(solver, 1), 0.1f); // the click impulse wins, along the ray
            Run(8);
            Assert.Equal(Vector3.zero, Force(solver, 1)); // a still cursor pushes nothing
            // Moves the cursor 2 px right between two frames, the motion that the next Step turns
            // into force.
            MousePosition += new Vector2(2f, 0f);
            Step();
            // 2 px in 1/60 s at depth 5, times the 100 drag force, along world +x = solver -y.
            AssertNear(new Vector3(0f, -2f / pixelsPerUnit * 60f * 100f, 0f), Force(solver, 1), 0.5f);
        }

        /// <summary>
        /// ComputerFluidSetup feeds brush size, radius multiplier, click force and mode into the
        /// child brush. Particles at -0.9, -0.3, 0.3, 0.9 and 1.5 lie 0.9, 0.3, 0.3, 0.9 and 1.5
        /// from the ray at x = 0, so radii of 0.4, 0.8 and 1.0 take in two, two and four of them.
        /// </summary>
        [Fact]
        public void CursorForceBrush_DrivenByComputerFluidSetup_PushesEveryParticleUnderTheBrush_InBothModes()
        {
            var cam = MainCamera();
            var setup = Add<ComputerFluidSetup>("Fluid");
            var solver = LineSolver(-0.9f, -0.3f, 0.3f, 0.9f, 1.5f);
            solver.transform.SetParent(setup.transform, false);
            var brush = Child<CursorForceBrush>(solver, "Brush");
            Set(setup, "enableColliders", false);
            // Every particle inside the brush is expected to get exactly this magnitude, hence the
            // 30s in the rows below.
            Set(setup, "clickForce", 30f);
            MousePosition = ScreenOf(cam, 0f);
            Set(setup, "forceRadiusMultiplier", 1.6f); // 0.5 / 2 · 1.6 = 0.4 from the ray
            Step();
            // After one frame the brush's radius already follows the setup's fields.
            Assert.Equal(0.4f, brush.ForceRadius, 4);
            MouseButton(0, true);
            Step();
            Assert.Equal(new[] { 0f, 30f, 30f, 0f, 0f }, Pushed(solver));
            Set(setup, "brushSize", 1f); // 0.8
            Step();
            Assert.Equal(new[] { 0f, 30f, 30f, 0f, 0f }, Pushed(solver));
            Set(setup, "forceRadiusMultiplier", 2f); // 1.0
            Step();
            // At 1.0 the pair at ±0.9 joins; the particle at 1.5 is still 1.5 away.
            Assert.Equal(new[] { 30f, 30f, 30f, 30f, 0f }, Pushed(solver));
            MousePosition = ScreenOf(cam, 1.5f); // those the brush leaves are cleared
            Step();
            // With the ray at x = 1.5, the particles at 0.9 (0.6 away) and 1.5 are inside radius
            // 1.0, and the one at 0.3 (1.2 away) has dropped out.
            Assert.Equal(new[] { 0f, 0f, 0f, 30f, 30f }, Pushed(solver));
            MouseButton(0, false);
            Step();
            Assert.All(Pushed(solver), f => Assert.Equal(0f, f));

            MousePosition = ScreenOf(cam, 0f);
            Set(setup, "forceDrive", CursorForceMode.Motion);
            Set(setup, "brushSize", 0.5f); // 0.5 from the ray
            Step();
            // The brush's mode follows forceDrive after a frame.
            Assert.Equal(CursorForceMode.Motion, brush.Mode);
            MouseButton(0, true);
            Run(3);
            // Held but still, Motion mode pushes nothing.
            Assert.All(Pushed(solver), f => Assert.Equal(0f, f));
            MousePosition += new Vector2(4f, 0f);
            Step();
            Vector3 a = Force(solver, 1);
            // A 4 px move right gives a force along +x with no z part.
            Assert.True(a.x > 1f && Mathf.Abs(a.z) < 1e-3f, a.ToString());
            AssertNear(a, Force(solver, 2));
            // Only the two particles 0.3 from the ray are inside radius 0.5, and both receive the
            // same vector.
            Assert.Equal(new[] { 0f, 1f, 1f, 0f, 0f }, Pushed(solver).Select(f => f > 0f ? 1f : 0f));
            Step();
            Assert.All(Pushed(solver), f => Assert.Equal(0f, f)); // stopping clears it
        }
    }

    public class GroupIFluidSetupTests : GroupIFluidTest
    {
        /// <summary>
        /// Sizing from the crop, walls, gravity, colour and viscosity, then the 2D switch and
        /// changes to particle count and inset, each checked on the frame after it is set.
        /// </summary>
        [Fact]
        public void ComputerFluidSetup_SizesTheSheetFromTheCrop_BuildsWalls_TogglesGravityAndMode_Restarts()
        {
            var setup = Add<ComputerFluidSetup>("Fluid");
            var solver = Child<ObiSolver>(setup, "Solver");
            var emitter = Child<ObiEmitter>(solver, "Emitter");
            emitter.emissionMethod = ObiEmitter.EmissionMethod.BURST;
            var shape = Child<ObiEmitterShapeCube>(emitter, "Shape");
            var config = Child<ObiFluidConfig>(setup, "Config");
            var blueprint = ScriptableObject.CreateInstance<ObiFluidEmitterBlueprint>();
            Set(config.GetComponent<ObiFluidBlueprintConfig>(), "target", blueprint);
            var crop = new GameObject("Crop", typeof(RectTransform)).GetComponent<RectTransform>();
            crop.sizeDelta = new Vector2(4f, 2f);
            Set(setup, "fluidConfig", config);
            Set(setup, "sheetSizeMode", ComputerFluidSetup.SheetSizeMode.FromCropRect);
            Set(setup, "cropRect", crop);
            Step();

            // (4 - 0.4) · 0.9 by (2 - 0.4) · 0.9 by 1.5 - 0.4; 16 across: smoothing radius 0.2025.
            AssertNear(new Vector3(3.24f, 1.44f, 1.1f), shape.size);
            Assert.Equal(1f / Mathf.Pow(2.025f, 3f), blueprint.resolution, 4);
            Assert.Same(blueprint, emitter.emitterBlueprint);
            Assert.InRange(emitter.activeParticleCount, 600, 900);
            // The first particle carries the colour the setup gives before goopColor is changed.
            Assert.Equal(new Color(0.05f, 0.05f, 0.05f, 1f), solver.colors[emitter.solverIndices[0]]);
            var walls = setup.transform.Find("BoundaryColliders");
            // Left sits at -2.5 = -(4 / 2 + 1 / 2), so its box, 1 thick, has its inner face at x =
            // -2, half the crop's width of 4.
            Assert.Equal(6, walls.childCount);
            Assert.Equal(new Vector3(-2.5f, 0f, 0f), walls.Find("Left").localPosition);
            AssertNear(new Vector3(1f, 4f, 3.5f), walls.Find("Left").GetComponent<BoxCollider>().size);

            Set(setup, "enableGravity", false);
            Step();
            Assert.Equal(Vector3.zero, solver.gravity);
            Set(setup, "enableGravity", true);
            // Viscosity is set on the config directly rather than through Set. It shows up, along
            // with goopColor, on the last active particle after the next frame.
            config.Blueprint.Viscosity = 0.5f;
            Set(setup, "goopColor", Color.red);
            Step();
            Assert.Equal(new Vector3(0f, -9.81f, 0f), solver.gravity);
            int last = emitter.solverIndices[emitter.activeParticleCount - 1];
            Assert.Equal(Color.red, solver.colors[last]);
            Assert.Equal(0.5f, solver.fluidMaterials[last].z);

            Set(setup, "simulate3D", false);
            Step();
            Assert.Equal(Oni.SolverParameters.Mode.Mode2D, solver.parameters.mode);
            Assert.False(walls.Find("Front").gameObject.activeSelf);
            int flat = emitter.activeParticleCount;
            Assert.InRange(flat, 80, 150); // restarted as one layer
            Set(setup, "particlesAcross", 8);
            Step();
            // Halving particlesAcross to 8 leaves fewer particles than the 16-across layer, but at
            // least one.
            Assert.InRange(emitter.activeParticleCount, 1, flat - 1);
            Set(setup, "inset", 0.7f); // (4 - 1.4) · 0.9 by (2 - 1.4) · 0.9, one radius 2.34 / 8 deep
            Step();
            AssertNear(new Vector3(2.34f, 0.54f, 0.2925f), shape.size);
        }

        /// <summary>
        /// Public fields of the target whose name also appears as a private instance field of the
        /// config type: the values that config mirrors.
        /// </summary>
        static FieldInfo[] Mirrored(object target, Type config) =>
            target.GetType().GetFields().Where(f => config.GetField(f.Name, BindingFlags.Instance | BindingFlags.NonPublic) != null).ToArray();

        /// <summary>
        /// Writes a distinct, non-default value into each mirrored field: n starts at 2 and grows
        /// per field, enums take their last value, and objects are fresh instances. Any type not
        /// listed falls through to a new Texture2D.
        /// </summary>
        static void Fill(object target, Type config)
        {
            int n = 1;
            foreach (FieldInfo f in Mirrored(target, config))
            {
                Type t = f.FieldType;
                n++;
                f.SetValue(target, t == typeof(float) ? 0.01f * n : t == typeof(uint) ? (uint)n : t == typeof(int) ? n : t == typeof(bool) ? true
                    : t == typeof(Color) ? new Color(0.1f, 0.2f, 0.3f, 0.01f * n) : t == typeof(Vector2) ? new Vector2(n, -n)
                    : t == typeof(Vector4) ? new Vector4(n, 1f, 2f, 3f) : t.IsEnum ? Enum.GetValues(t).Cast<object>().Last()
                    : t == typeof(RenderBatchParams) ? new RenderBatchParams(false) : t == typeof(Material) ? new Material((Shader)null)
                    : t == typeof(Cubemap) ? new Cubemap(4, TextureFormat.RGBA32, false) : new Texture2D(2, 2));
            }
        }

        static void AssertSameConfigFields(object expected, object actual, Type config)
        {
            var fields = Mirrored(expected, config);
            // At least eight matched fields, so a name mismatch that matches nothing cannot pass
            // vacuously.
            Assert.True(fields.Length >= 8);
            Assert.All(fields, f => Assert.Equal(f.GetValue(expected), f.GetValue(actual)));
        }

        /// <summary>
        /// Values filled into the A targets are read into the config. The config is then pointed at
        /// the B targets, and Apply writes the values there.
        /// </summary>
        [Fact]
        public void ObiFluidConfig_CopyFromTargetThenApply_MovesEveryValue_ApplyLeavesSizingToTheBlueprint()
        {
            var config = Add<ObiFluidConfig>();
            var blueprintA = ScriptableObject.CreateInstance<ObiFluidEmitterBlueprint>();
            var blueprintB = ScriptableObject.CreateInstance<ObiFluidEmitterBlueprint>();
            var materialA = ScriptableObject.CreateInstance<ObiCollisionMaterial>();
            var materialB = ScriptableObject.CreateInstance<ObiCollisionMaterial>();
            var passA = Add<ObiFluidRenderingPass>();
            var passB = Add<ObiFluidRenderingPass>();
            Fill(blueprintA, typeof(ObiFluidBlueprintConfig));
            Fill(materialA, typeof(ObiFluidCollisionMaterialConfig));
            Fill(passA, typeof(ObiFluidRenderingConfig));
            config.Apply(); // wires its siblings; no target yet, nothing is written
            // Points each of the config's three parts at new targets through their private target
            // field.
            void Retarget(object blueprint, object material, object pass)
            {
                Set(config.Blueprint, "target", blueprint);
                Set(config.CollisionMaterial, "target", material);
                Set(config.Rendering, "target", pass);
            }
            Retarget(blueprintA, materialA, passA);
            config.Blueprint.CopyFromTarget();
            config.CollisionMaterial.CopyFromTarget();
            config.Rendering.CopyFromTarget();
            Retarget(blueprintB, materialB, passB);
            config.Apply();

            AssertSameConfigFields(materialA, materialB, typeof(ObiFluidCollisionMaterialConfig));
            AssertSameConfigFields(passA, passB, typeof(ObiFluidRenderingConfig));
            Assert.NotNull(passB.fluidMaterial); // Custom type: the runtime material is rebuilt
            // Apply leaves the blueprint's resolution at 1; only Blueprint.Apply below brings the
            // blueprint fields over.
            Assert.Equal(1f, blueprintB.resolution);
            config.Blueprint.Apply();
            AssertSameConfigFields(blueprintA, blueprintB, typeof(ObiFluidBlueprintConfig));
        }

        /// <summary>
        /// The binder puts the subscene's output texture under _ScreenColorTex on both of the
        /// pass's materials. It enables OBI_FLUID_INDIRECT with the Compute backend and not with
        /// Burst, and an explicit ColorTexture then replaces the subscene's texture.
        /// </summary>
        [Fact]
        public void ObiFluidScreenSpaceColorBinder_PutsTheSubsceneTextureOnTheFluidMaterials_IndirectForCompute()
        {
            var solver = Add<ObiSolver>("Solver");
            solver.backendType = ObiSolver.BackendType.Compute;
            var pass = Add<ObiFluidRenderingPass>();
            pass.fluidMaterial = new Material((Shader)null);
            pass.customFluidMaterial = new Material((Shader)null);
            // The mesher, on an emitter under the solver, is the only link in this scene between
            // the pass and the solver's backend.
            Child<ObiEmitter>(solver, "Emitter").gameObject.AddComponent<ObiFluidSurfaceMesher>().pass = pass;
            var subscene = Add<Subscene>("Desktop");
            Child<Camera>(subscene, "SubCam").gameObject.AddComponent<SubsceneCamera>();
            var texture = new RenderTexture(64, 32, 0);
            subscene.OutputTexture = texture;
            var binder = Add<ObiFluidScreenSpaceColorBinder>();
            Set(binder, "renderingPass", pass);
            binder.ColorSource = subscene;
            Step();
            Assert.Same(texture, pass.fluidMaterial.GetTexture("_ScreenColorTex"));
            Assert.Same(texture, pass.customFluidMaterial.GetTexture("_ScreenColorTex"));
            Assert.True(pass.fluidMaterial.IsKeywordEnabled("OBI_FLUID_INDIRECT"));

            solver.backendType = ObiSolver.BackendType.Burst;
            // The next Step picks up both changes: the keyword goes off and the explicit texture
            // is bound.
            binder.ColorTexture = new Texture2D(2, 2);
            Step();
            Assert.False(pass.fluidMaterial.IsKeywordEnabled("OBI_FLUID_INDIRECT"));
            Assert.Same(binder.ColorTexture, pass.fluidMaterial.GetTexture("_ScreenColorTex"));
        }
    }

    public class GroupIParticleSketchTests : GroupIFluidTest
    {
        /// <summary>
        /// At 1/60 s a frame, 30 frames cover one 2 Hz period, so the sampled heights reach 1 ±
        /// 0.1.
        /// </summary>
        [Fact]
        public void CoffeeCupResonanceDriver_VibratesAtTheFrequency_StopsFilling_RRefills()
        {
            var solver = Add<ObiSolver>("Solver");
            var emitter = Child<ObiEmitter>(solver, "Spout");
            emitter.emitterBlueprint = ScriptableObject.CreateInstance<ObiFluidEmitterBlueprint>();
            var cup = Add<CoffeeCupResonanceDriver>("Cup");
            cup.transform.position = new Vector3(0f, 1f, 0f);
            cup.emitter = emitter;
            cup.fillSeconds = 0.5f;
            cup.frequencyHz = 2f;
            cup.verticalAmplitude = 0.1f;
            var ys = Enumerable.Range(0, 30).Select(_ => { Step(); return cup.transform.position.y; }).ToList(); // one 2 Hz period
            Assert.InRange(ys.Max(), 1.09f, 1.1001f);
            Assert.InRange(ys.Min(), 0.8999f, 0.91f);
            Assert.Equal(0f, cup.transform.position.x);
            Run(30);
            int filled = emitter.activeParticleCount;
            Assert.InRange(filled, 4, 7); // 1.2 / 0.1 per second for 0.5 s
            // Once the 0.5 s fill is over, the spout's speed is 0 and the count stays where it
            // was.
            Assert.Equal(0f, emitter.speed);
            Run(30);
            Assert.Equal(filled, emitter.activeParticleCount);

            // After H, the cup stays at height 1 and moves in a horizontal circle; holding ] for
            // 30 frames raises the frequency from 2 to 6 Hz.
            Tap(KeyCode.H);
            KeyDown(KeyCode.RightBracket);
            Run(30);
            KeyUp(KeyCode.RightBracket);
            Assert.Equal(6f, cup.frequencyHz, 1);
            Run(2);
            Vector3 p = cup.transform.position;
            Assert.Equal(1f, p.y, 4); // horizontal orbit of radius 0.0012
            Assert.Equal(0.0012f, new Vector2(p.x, p.z).magnitude, 4);

            // R empties the emitter and restores its speed of 1.2, and the next 40 frames refill
            // it to the earlier count or one less.
            Tap(KeyCode.R);
            Assert.Equal(0, emitter.activeParticleCount);
            Assert.Equal(1.2f, emitter.speed);
            Run(40);
            Assert.InRange(emitter.activeParticleCount, filled - 1, filled);
        }

        /// <summary>
        /// A left press pushes the particle under the cursor with 1000 along the camera ray. A
        /// right click starts a poke whose z force is between 1000 and 9999 one frame after release
        /// and reaches 10000 ten frames later. A press on the gap between particles logs a warning.
        /// </summary>
        [Fact]
        public void Controller20250919_LeftDragPushesTheParticleUnderTheMouse_RightClickTweensAPoke()
        {
            var cam = MainCamera();
            var solver = LineSolver(-1f, 0f, 1f);
            Add<_20250919Controller>().obiSolver = solver;
            MousePosition = ScreenOf(cam, 1f);
            MouseButton(0, true);
            Step();
            // At x = 1 the ray is tilted off +z, so the expected force is built from the ray
            // itself.
            AssertNear(cam.ScreenPointToRay(ScreenOf(cam, 1f)).direction * 1000f, Force(solver, 2), 0.1f);
            Assert.Equal(Vector3.zero, Force(solver, 1));
            MouseButton(0, false);

            MousePosition = ScreenOf(cam, 0f);
            MouseButton(1, true);
            Step();
            MouseButton(1, false);
            Step();
            Assert.InRange(Force(solver, 1).z, 1000f, 9999f);
            Run(10);
            AssertNear(new Vector3(0f, 0f, 10000f), Force(solver, 1), 0.5f);

            MousePosition = ScreenOf(cam, 0.5f);
            MouseButton(0, true);
            Step();
            Assert.Contains(Logs, l => l.type == LogType.Warning && l.message.Contains("No particle hit"));
        }
    }
}
