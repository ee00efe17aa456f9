/*
 * Checks rendering helpers against their visible effects. These include per-camera toggles of
 * lights, wireframe and shaders, ambient settings, render queues, light colour taken from a
 * texture, and a heat-haze quad. It also checks the refractive-volume feature's command stream,
 * procedural meshes, the Blitter, and colliders fitted to a crop window. GroupHTest holds the
 * shared helpers: reflection writes to non-public fields, split-colour textures, render-texture
 * readback, a 1e-3 vector comparison and a winding check. Most facts build objects, step one or
 * more frames and read back textures, meshes or recorded commands.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Obi;
using torrirex.common;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityQemu;
using Xunit;

namespace Sketches.Tests
{
    public abstract class GroupHTest : EngineTest
    {
        /// <summary>
        /// Writes an instance field by name, public or not. A misspelled name makes GetField return
        /// null, so SetValue throws.
        /// </summary>
        protected static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>Lower half bottom, upper half top.</summary>
        protected static Texture2D Halves(int w, int h, Color bottom, Color top)
        {
            var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            // Row i / w takes the bottom colour when below h / 2. For a 4 × 2 texture, row 0 is
            // bottom and row 1 is top; an odd height gives the extra row to top.
            tex.SetPixels(Enumerable.Range(0, w * h).Select(i => i / w < h / 2 ? bottom : top).ToArray());
            return tex;
        }

        protected static Color[] Read(RenderTexture rt)
        {
            // ReadPixels reads from RenderTexture.active, so the target must be made active first,
            // and it stays active afterwards.
            RenderTexture.active = rt;
            var read = new Texture2D(rt.width, rt.height);
            read.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            return read.GetPixels();
        }

        /// <summary>
        /// Colors and Vector3s convert implicitly to Vector4, so one tolerance check serves
        /// positions, scales and colours.
        /// </summary>
        protected static void Near(Vector4 expected, Vector4 actual) => Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");

        /// <summary>Every triangle's front (Cross(b-a, c-a), Unity's winding) agrees with its first vertex normal.</summary>
        protected static void FacesFollowNormals(Mesh mesh)
        {
            var v = mesh.vertices; var n = mesh.normals; var t = mesh.triangles;
            for (int i = 0; i < t.Length; i += 3)
                Assert.True(Vector3.Dot(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]), n[t[i]]) > 0f, $"triangle {i / 3}");
        }
    }

    public class GroupHCameraTests : GroupHTest
    {
        /// <summary>
        /// Cameras Inner (under the SceneLights object, with a lamp), Wire (ShadedWireframe), SceneCamera
        /// and Main in depth order, a sun outside; what each camera saw in frame 2, and the state after.
        /// </summary>
        static List<string> RenderFourCameras(out string after)
        {
            var sun = Add<Light>("Sun");
            var room = new GameObject("Room");
            var lamp = Add<Light>("Lamp");
            lamp.transform.SetParent(room.transform);
            room.AddComponent<SceneLights>();
            string[] names = { "Inner", "Wire", "SceneCamera", "Main" };
            for (int i = 0; i < 4; i++)
            {
                var cam = Add<Camera>(names[i]);
                // Depths 0 to 3 fix the render order Inner, Wire, SceneCamera, Main.
                cam.depth = i;
                // Only Inner lies under the SceneLights object.
                if (i == 0) cam.transform.SetParent(room.transform);
                if (i == 1) cam.gameObject.AddComponent<ShadedWireframe>();
            }
            var masks = Add<ShowInvisibleMasksInSceneView>();
            masks.invisibleMask = new Material(Shader.Find("Mask"));
            masks.tempShader = Shader.Find("Visible");
            string State() => $"sun={sun.enabled} lamp={lamp.enabled} wire={GL.wireframe} shader={masks.invisibleMask.shader.name}";
            StandIn.Step(); // Start subscribes the masks
            var log = new List<string>();
            // Subscribing after the first step makes the log hold only the second frame's cameras.
            Camera.onPreRender += cam => log.Add(cam.name + ": " + State());
            StandIn.Step();
            after = State();
            return log;
        }

        [Fact]
        public void SceneLights_OutsideLightsAreOffOnlyWhileACameraUnderItRenders()
        {
            var log = RenderFourCameras(out string after);
            Assert.Equal(new[] { "Inner", "Wire", "SceneCamera", "Main" }, log.Select(l => l.Split(':')[0]));
            // Only while Inner renders are the sun and lamp not both on. Every other camera sees
            // both, and the sun is on again afterwards.
            Assert.Equal(new[] { false, true, true, true }, log.Select(l => l.Contains("sun=True lamp=True")));
            Assert.StartsWith("sun=True", after);
        }

        [Fact]
        public void ShadedWireframe_IsOnOnlyWhileItsCameraRenders()
        {
            var log = RenderFourCameras(out string after);
            // Wireframe is on only while Wire renders, and off again after the frame.
            Assert.Equal(new[] { false, true, false, false }, log.Select(l => l.Contains("wire=True")));
            Assert.Contains("wire=False", after);
        }

        [Fact]
        public void ShowInvisibleMasks_ShaderIsSwappedOnlyWhileSceneCameraRenders()
        {
            var log = RenderFourCameras(out string after);
            // The text after "shader=" is the mask material's shader name. It reads Visible only
            // for SceneCamera and returns to Mask before Main renders.
            Assert.Equal(new[] { "Mask", "Mask", "Visible", "Mask" }, log.Select(l => l.Split("shader=")[1]));
            Assert.EndsWith("shader=Mask", after);
        }

        [Fact]
        public void SetRenderSettingsAndEnvironmentLighting_ApplyAmbientAndRestoreOnDisable()
        {
            Color before = RenderSettings.ambientLight;
            var go = new GameObject("Ambient");
            // Fields are set while inactive so the values are already in place when OnEnable
            // applies them.
            go.SetActive(false);
            var set = go.AddComponent<SetRenderSettings>();
            (set.ambientMode, set.ambientLight) = (AmbientMode.Flat, Color.red);
            go.SetActive(true);
            Assert.Equal((AmbientMode.Flat, Color.red), (RenderSettings.ambientMode, RenderSettings.ambientLight));
            set.enabled = false;
            // Disabling sets the ambient mode to Skybox and puts back the ambient colour seen
            // before enabling.
            Assert.Equal((AmbientMode.Skybox, before), (RenderSettings.ambientMode, RenderSettings.ambientLight));

            var env = Add<EnvironmentLighting>();
            // Adding EnvironmentLighting sets grey ambient at once, and its setters write
            // RenderSettings with no frame in between.
            Near(Color.grey, RenderSettings.ambientLight);
            env.AmbientColor = Color.cyan;
            env.SunSource = Add<Light>("Sun");
            Assert.Equal((Color.cyan, env.SunSource), (RenderSettings.ambientLight, RenderSettings.sun));
        }

        [Fact]
        public void Obscurable_EveryChildRendererGetsQueue2002()
        {
            var shared = new Material(Shader.Find("Lit"));
            var root = Add<Obscurable>("Root");
            for (int i = 0; i < 2; i++)
            {
                var child = Add<MeshRenderer>("Child" + i);
                child.sharedMaterial = shared;
                child.transform.SetParent(root.transform);
            }
            StandIn.Step();
            // Each child's material reports queue 2002 while the shared one keeps 2000, so the
            // renderers no longer hold the shared material.
            Assert.Equal(new[] { 2002, 2002 }, root.GetComponentsInChildren<Renderer>().Select(r => r.sharedMaterial.renderQueue));
            Assert.Equal(2000, shared.renderQueue);
        }

        [Fact]
        public void ColorFromRenderTexture_LightFollowsTheTextureColourAtItsInterval()
        {
            var rt = new RenderTexture(4, 4, 0);
            Graphics.Blit(Halves(4, 4, Color.red, new Color(0f, 0f, 0.6f)), rt);
            var source = Add<Light>("Light").gameObject.AddComponent<ColorFromRenderTexture>();
            source.sourceRenderTexture = rt;
            var light = source.GetComponent<Light>();
            // Rows are half red and half (0, 0, 0.6), so the average is (0.5, 0, 0.3).
            StandIn.Step(); // average (0.5, 0, 0.3), kept by the default curve and maxBrightness 1
            Near(new Color(0.5f, 0f, 0.3f), light.color);

            source.maxBrightness = 0.8f;
            Graphics.Blit(Halves(4, 4, Color.green, Color.green), rt);
            StandIn.Run(3); // before the 0.1 s interval
            Near(new Color(0.5f, 0f, 0.3f), light.color);
            StandIn.Run(4); // V 1 → 1 · 0.8
            Near(new Color(0f, 0.8f, 0f), light.color);

            // The new upper half (0, 0, 0.5) has value 0.5, and the result (0, 0, 0.2) keeps its
            // hue and only rescales the value.
            Graphics.Blit(Halves(4, 4, Color.red, new Color(0f, 0f, 0.5f)), rt);
            source.useAverageColor = false; // centre pixel (2, 2): upper half
            source.brightnessCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0.5f));
            // A direct call samples at once instead of waiting for the interval.
            source.UpdateLightColor();
            Near(new Color(0f, 0f, 0.2f), light.color); // V 0.5 → curve 0.25 → · 0.8
        }

        [Fact]
        public void DreamcoreHeatHaze_QuadFillsTheCameraViewAtItsDistance()
        {
            var cam = Add<Camera>("Cam");
            var haze = Add<MeshRenderer>("Haze").gameObject.AddComponent<DreamcoreHeatHaze>();
            haze.transform.SetParent(cam.transform);
            haze.hazeMaterial = new Material(Shader.Find("Haze"));
            StandIn.Step();
            // At distance 0.35 with the default 60 degree field of view the view is 2 · 0.35 · tan
            // 30° ≈ 0.404 high and, at 16:9, about 0.718 wide.
            float h = 2f * 0.35f * Mathf.Tan(30f * Mathf.Deg2Rad);
            Near(new Vector3(0f, 0f, 0.35f), haze.transform.localPosition);
            Near(new Vector3(h * 16f / 9f, h, 1f), haze.transform.localScale);
            // The haze needs the camera's opaque colour texture, so the camera's URP data must
            // request it.
            Assert.Equal(CameraOverrideOption.On, cam.GetComponent<UniversalAdditionalCameraData>().requiresColorOption);
            Assert.Same(haze.hazeMaterial, haze.GetComponent<MeshRenderer>().sharedMaterial);
        }
    }

    public class GroupHRefractiveTests : GroupHTest
    {
        static Mesh Box(float size)
        {
            var mesh = new Mesh();
            SoftbodyBoxAuthoring.WriteBoxMesh(mesh, size, size, size);
            return mesh;
        }

        /// <summary>A feature with its materials, handed to the host as the renderer data holds it.</summary>
        static RefractiveVolumeFeature Feature(bool accumulate = true)
        {
            var feature = ScriptableObject.CreateInstance<RefractiveVolumeFeature>();
            feature.thicknessMaterial = new Material(Shader.Find("Thickness"));
            feature.accumulateMaterial = accumulate ? new Material(Shader.Find("Accumulate")) : null;
            StandIn.SetRendererFeatures(feature);
            return feature;
        }

        /// <summary>One frame; the commands the pipeline executed for the (one) rendering camera.</summary>
        static List<CommandBuffer.Command> RenderedCommands()
        {
            StandIn.Step();
            return StandIn.RenderGraph.commandBuffer.commands;
        }

        [Fact]
        public void RefractiveVolumePass_DrawsEachActiveVolumeAndPublishesThickness()
        {
            var glassMaterial = new Material(Shader.Find("RefractiveMaterial"));
            glassMaterial.SetColor("_AbsorptionColor", Color.yellow);
            glassMaterial.SetFloat("_AbsorptionDensity", 2.5f);
            var glass = Add<MeshFilter>("Glass");
            glass.sharedMesh = Box(1f);
            glass.gameObject.AddComponent<MeshRenderer>().sharedMaterial = glassMaterial;
            glass.transform.position = new Vector3(1f, 2f, 3f);
            // The glass uses its material's absorption values; the soft body below and the
            // disabled volume "Off" are the other two cases.
            glass.gameObject.AddComponent<RefractiveVolume>();

            var solver = Add<ObiSolver>("Solver");
            solver.transform.position = Vector3.up;
            var skinner = Add<ObiSoftbodySkinner>("Softbody");
            skinner.transform.SetParent(solver.transform);
            skinner.transform.localPosition = new Vector3(0f, 0f, 5f);
            (skinner.softbody, skinner.sourceMesh) = (skinner.gameObject.AddComponent<ObiSoftbody>(), Box(2f));
            skinner.gameObject.AddComponent<ObiSoftbodyRefractiveSource>();

            var off = Add<MeshFilter>("Off");
            off.sharedMesh = Box(1f);
            off.gameObject.AddComponent<RefractiveVolume>().enabled = false;
            Add<Camera>("Cam");   // renders to the 1920×1080 screen
            var feature = Feature();

            var cmds = RenderedCommands();
            // The pass is private, so its event is read through reflection.
            var pass = (ScriptableRenderPass)feature.GetType().GetField("_pass", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(feature);
            Assert.Equal(RenderPassEvent.BeforeRenderingTransparents, pass.renderPassEvent);
            string[] perVolume = { "SetRenderTarget", "ClearRenderTarget", "DrawMesh", "SetGlobalFloat", "BlitCameraTexture" };
            // Setup begins a sample and clears the target. Each of the two drawn volumes then
            // repeats set-target, clear, draw, set-density and blit, and the pass ends by
            // publishing the texture. The disabled volume adds nothing.
            Assert.Equal(new[] { "BeginSample", "SetRenderTarget", "ClearRenderTarget" }
                .Concat(perVolume).Concat(perVolume).Concat(new[] { "SetGlobalTexture", "EndSample" }), cmds.Select(c => c.name));
            var draws = cmds.Where(c => c.name == "DrawMesh").ToArray();
            // The first draw takes the glass mesh and its world matrix, and the sixth argument is
            // a property block carrying the absorption colour.
            Assert.Equal(new object[] { glass.sharedMesh, glass.transform.localToWorldMatrix }, draws[0].args.Take(2));
            Assert.Equal(Color.yellow, ((MaterialPropertyBlock)draws[0].args[5]).GetColor("_AbsorptionColor"));
            // The soft body's render mesh: skinner space carried into solver space, drawn with the solver's matrix.
            Near(new Vector3(-1f, -1f, 4f), ((Mesh)draws[1].args[0]).vertices.Aggregate(Vector3.Min));
            Assert.Equal(solver.transform.localToWorldMatrix, draws[1].args[1]);
            var densityId = Shader.PropertyToID("_AbsorptionDensity");
            // Density is set once per volume: 2.5 from the glass material, and 1 for the soft
            // body.
            Assert.Equal(new object[] { densityId, 2.5f, densityId, 1f }, cmds.Where(c => c.name == "SetGlobalFloat").SelectMany(c => c.args));

            // The second-to-last command publishes the thickness texture globally under
            // _RefractiveThickness.
            Assert.Equal(Shader.PropertyToID("_RefractiveThickness"), cmds[^2].args[0]);
            var transmission = (RTHandle)cmds[^2].args[1];
            // 960 × 540 is half the 1920 × 1080 screen, and the same handle receives the first
            // blit.
            Assert.Equal((960, 540), (transmission.rt.width, transmission.rt.height));
            Assert.Same(transmission, cmds.First(c => c.name == "BlitCameraTexture").args[1]);
        }

        [Fact]
        public void RefractiveVolumeFeature_SkipsWithoutMaterialsAndResizesWithTheCamera()
        {
            var camera = Add<Camera>("Cam");
            camera.targetTexture = new RenderTexture(800, 600, 0);
            // Without the accumulate material the feature records no commands at all.
            Feature(accumulate: false);
            Assert.Empty(RenderedCommands());
            var feature = Feature();
            feature.settings.thicknessDownsample = 0; // counts as 1
            var cmds = RenderedCommands();
            // With no volumes only the setup, the publish step and the sample markers remain.
            Assert.Equal(new[] { "BeginSample", "SetRenderTarget", "ClearRenderTarget", "SetGlobalTexture", "EndSample" }, cmds.Select(c => c.name));
            var first = (RTHandle)cmds[3].args[1];
            Assert.Equal((800, 600), (first.rt.width, first.rt.height));
            // At an unchanged size the same handle is reused on the next frame.
            Assert.Same(first, RenderedCommands()[3].args[1]);
            camera.targetTexture = new RenderTexture(640, 480, 0);
            var resized = (RTHandle)RenderedCommands()[3].args[1];
            // The old handle's rt reads null once the camera target shrinks to 640 × 480.
            Assert.Equal((640, 480, null), (resized.rt.width, resized.rt.height, first.rt)); // the old size was released
        }
    }

    public class GroupHGeometryTests : GroupHTest
    {
        [Fact]
        public void HemicylinderScreen_BuildsAnInwardArcOfTheSetSize()
        {
            var screen = Add<HemicylinderScreen>();
            // The default build has 98 vertices.
            Assert.Equal(98, screen.GetComponent<MeshFilter>().sharedMesh.vertexCount);
            Set(screen, "radius", 2f);
            Set(screen, "height", 1f);
            Set(screen, "arcDegrees", 90f);
            Set(screen, "radialSegments", 4);
            screen.Rebuild();
            var mesh = screen.GetComponent<MeshFilter>().sharedMesh;
            // Four segments give 5 columns of 2 vertices each (10), and 4 quads of 2 triangles
            // give 24 indices.
            Assert.Equal((10, 24), (mesh.vertexCount, mesh.triangles.Length));
            float s = Mathf.Sqrt(2f);
            // A 90 degree arc of radius 2 centred on +Z reaches ±45°: x = ±2 sin 45° = ±√2 and z =
            // √2 at the ends, 2 at the middle, and y spans ±0.5 for height 1.
            Near(new Vector3(-s, -0.5f, s), mesh.bounds.min);
            Near(new Vector3(s, 0.5f, 2f), mesh.bounds.max);
            var v = mesh.vertices; var n = mesh.normals;
            // Every vertex lies at radius 2, so dividing -(x, 0, z) by 2 gives a unit normal
            // pointing at the axis.
            for (int i = 0; i < v.Length; i++) Near(-new Vector3(v[i].x, 0f, v[i].z) / 2f, n[i]);
            FacesFollowNormals(mesh);
        }

        [Fact]
        public void RoundedBoxAndWriteBoxMesh_FillTheBoxWithOutwardFaces()
        {
            var sharp = new Mesh();
            SoftbodyBoxAuthoring.WriteBoxMesh(sharp, 1f, 2f, 3f);
            // A sharp box has 4 vertices and 2 triangles per face: 24 vertices and 36 indices over
            // 6 faces, with no UVs.
            Assert.Equal(("CubeMesh", 24, 36, 0), (sharp.name, sharp.vertexCount, sharp.triangles.Length, sharp.uv?.Length ?? 0));
            Near(new Vector3(1f, 2f, 3f), sharp.bounds.size);
            FacesFollowNormals(sharp);

            var rounded = new Mesh();
            RoundedBoxGeometry.WriteSolidBox(rounded, 1f, 2f, 3f, cornerRadius: 0.2f, roundSegments: 2);
            Near(new Vector3(1f, 2f, 3f), rounded.bounds.size);
            FacesFollowNormals(rounded);
            var v = rounded.vertices; var n = rounded.normals; var uv = rounded.uv;
            Assert.Contains(uv, u => u.x >= 0f);
            for (int i = 0; i < v.Length; i++)
            {
                // The expected UV is u = 0.5 - x and v = 0.5 + y / 2 for the 1 × 2 face, and such
                // vertices must face +Z.
                if (uv[i].x >= 0f) // only the +Z display face has 0–1 UVs, mirrored in u
                    Near(new Vector3(0.5f - v[i].x, 0.5f + v[i].y / 2f, n[i].z > 0.5f ? 1f : 0f), new Vector3(uv[i].x, uv[i].y, 1f));
                // Shrinking the half extents (0.5, 1, 1.5) by the 0.2 radius gives the inner box
                // (0.3, 0.8, 1.3), so every surface point must lie exactly 0.2 outside it.
                var inner = new Vector3(Mathf.Clamp(v[i].x, -0.3f, 0.3f), Mathf.Clamp(v[i].y, -0.8f, 0.8f), Mathf.Clamp(v[i].z, -1.3f, 1.3f));
                Assert.InRange((v[i] - inner).magnitude, 0.199f, 0.201f); // 0.2 out of the inner box
            }

            // A 2×2 frame with 0.2 bars and corner radius 0.5: the outer corner is rounded by 0.5 and
            // the opening's by 0.5 - 0.2, both sampled at 45° on the diagonal.
            var frame = new List<Vector3>();
            RoundedBoxGeometry.AppendRectangularFrame(frame, new List<Vector3>(), new List<Vector2>(), new List<int>(),
                2f, 2f, 0.2f, 0.2f, 0.2f, 0.2f, 0.5f, 4, 1, false);
            // Both corner arcs share the centre (0.5, 0.5), since the opening's half size 0.8
            // minus its 0.3 radius is also 0.5. At 45° a point adds radius · cos 45° to each
            // coordinate, so x + y = 1 + radius · √2.
            var diagonal = frame.Where(p => p.x > 0f && Mathf.Abs(p.x - p.y) < 1e-4f).Select(p => p.x + p.y).ToArray();
            Assert.Equal(1f + 0.5f * Mathf.Sqrt(2f), diagonal.Max(), 3);
            Assert.Equal(1f + 0.3f * Mathf.Sqrt(2f), diagonal.Min(), 3);
        }

        [Fact]
        public void CoffeeCupGeometry_BuildsColliderAndVisualChildren()
        {
            var cup = Add<CoffeeCupGeometry>("Cup");
            var collider = cup.transform.Find("CupCollider").GetComponent<MeshCollider>();
            // The collider child uses its own filter's mesh, stays non-convex and is the
            // ObiCollider's source.
            Assert.Equal((collider.GetComponent<MeshFilter>().sharedMesh, false, collider), (collider.sharedMesh, collider.convex, collider.GetComponent<ObiCollider>().sourceCollider));
            Assert.Equal(97, collider.sharedMesh.vertexCount);
            // The collider is 0.13 wide and 0.1 high, while the visual shell below is 0.138 wide.
            Near(new Vector3(0.13f, 0.1f, 0.13f), collider.sharedMesh.bounds.size);

            var outer = cup.transform.Find("CupVisual").GetComponent<MeshFilter>().sharedMesh;
            // The visual mesh has 32 × 24 = 768 triangle indices.
            Assert.Equal((194, 32 * 24), (outer.vertexCount, outer.triangles.Length));
            Near(new Vector3(0.138f, 0.1f, 0.138f), outer.bounds.size);
            // The first vertex's normal points down and the last vertex's (index 193) points up.
            Near(Vector3.down, outer.normals[0]); // floor bottom, seen from below
            Near(Vector3.up, outer.normals[193]); // floor top, seen from inside

            cup.segments = 3; // clamped to 12; the same children are reused
            cup.Rebuild();
            // Rebuild clamps the segment count and keeps the same two children, with a 74-vertex
            // visual mesh at 12 segments.
            Assert.Equal((12, 2, 74), (cup.segments, cup.transform.childCount, cup.transform.Find("CupVisual").GetComponent<MeshFilter>().sharedMesh.vertexCount));
        }
    }

    public class GroupHBlitterTests : GroupHTest
    {
        static Blitter AddBlitter(GameObject go, Blitter.DestinationKind kind, params (string field, object value)[] fields)
        {
            // Deactivating first lets the kind and fields be written before the component's enable
            // logic runs.
            go.SetActive(false);
            var blitter = go.AddComponent<Blitter>();
            Set(blitter, "destinationKind", kind);
            foreach (var (field, value) in fields) Set(blitter, field, value);
            go.SetActive(true);
            return blitter;
        }

        [Fact]
        public void Blitter_CopiesEachPassIntoAnAutoSizedDestinationAndItsDisplay()
        {
            var tex = Halves(4, 2, Color.red, Color.blue);
            var blitter = AddBlitter(new GameObject("Blitter"), Blitter.DestinationKind.RenderTexture);
            blitter.Passes = new[] { Blitter.BlitPass.TexturePass(null), Blitter.BlitPass.TexturePass(tex) };
            var image = new GameObject("Image", typeof(RectTransform)).AddComponent<RawImage>();
            AddBlitter(image.gameObject, Blitter.DestinationKind.RawImage).Passes = new[] { Blitter.BlitPass.TexturePass(tex) };
            var quad = Add<MeshRenderer>("Quad");
            var toQuad = AddBlitter(quad.gameObject, Blitter.DestinationKind.MeshRenderer);
            toQuad.Passes = new[] { Blitter.BlitPass.TexturePass(tex) };
            StandIn.Step();

            // The destination takes its size from the 4 × 2 texture; the null pass gives no size.
            Assert.Equal((4, 2), (blitter.Destination.width, blitter.Destination.height));
            // The later pass writes over the earlier one, so the result equals the texture.
            Assert.Equal(tex.GetPixels(), Read(blitter.Destination));
            Assert.Equal(tex.GetPixels(), Read((RenderTexture)image.texture));
            var block = new MaterialPropertyBlock();
            quad.GetPropertyBlock(block);
            // The MeshRenderer kind hands its destination to both texture names through a property
            // block.
            Assert.Equal(new[] { toQuad.Destination, toQuad.Destination }, new[] { block.GetTexture("_BaseMap"), block.GetTexture("_MainTex") });
            tex.SetPixel(0, 0, Color.green); // blitted again every frame
            StandIn.Step();
            Assert.Equal(Color.green, Read(blitter.Destination)[0]);
        }

        [Fact]
        public void Blitter_VirtualMachinePassBlitsWhenTheMachineUpdatesItsTexture()
        {
            var vm = Add<VirtualMachine>("VM");
            var blitter = AddBlitter(new GameObject("Blitter"), Blitter.DestinationKind.RenderTexture);
            blitter.Passes = new[] { Blitter.BlitPass.VirtualMachinePass(vm) };
            StandIn.Run(3); // the machine's first update went out before the blitter subscribed
            Assert.Null(blitter.Destination);
            // After MarkTextureUpdated the blitter sizes its destination to the 640 × 480 machine
            // texture. Pixel (10, 20) is read at index 20 · 640 + 10 = 12810.
            vm.Texture.SetPixel(10, 20, Color.magenta);
            vm.MarkTextureUpdated();
            StandIn.Step();
            Assert.Equal((640, 480), (blitter.Destination.width, blitter.Destination.height));
            Assert.Equal(Color.magenta, Read(blitter.Destination)[20 * 640 + 10]);

            // After a texture pass every frame blits, and the machine still sets the size.
            blitter.Passes = new[] { Blitter.BlitPass.TexturePass(Halves(4, 4, Color.white, Color.white)), blitter.Passes[0] };
            // No MarkTextureUpdated here; the texture pass alone makes the next frame blit, so the
            // cyan pixel arrives.
            vm.Texture.SetPixel(10, 20, Color.cyan);
            StandIn.Step();
            Assert.Equal(Color.cyan, Read(blitter.Destination)[20 * 640 + 10]);
        }

        [Fact]
        public void Blitter_MigratesLegacyFieldsToPasses()
        {
            var background = Halves(2, 2, Color.black, Color.black);
            var source = Halves(2, 2, Color.red, Color.green);
            var material = new Material(Shader.Find("Chroma"));
            var blitter = AddBlitter(new GameObject("Legacy"), Blitter.DestinationKind.RenderTexture,
                ("background", background), ("source", source), ("blitMaterial", material));
            // The legacy fields become two passes: background with no material, then source with
            // the blit material.
            Assert.Equal(new[] { background, source }, blitter.Passes.Select(p => p.Texture));
            Assert.Equal(new[] { null, material }, blitter.Passes.Select(p => p.Material));
            StandIn.Step();
            // During the blit the material's main texture is set to the source, and the output
            // matches the source pixels.
            Assert.Same(source, material.mainTexture);
            Assert.Equal(source.GetPixels(), Read(blitter.Destination));
        }
    }

    public class GroupHCropTests : GroupHTest
    {
        [Fact]
        public void CropBoundaryCollidersAndBackdrop_FitTheCropWindowOfTheView()
        {
            var root = new GameObject("Fluid");
            var cam = Add<Camera>("Camera");
            cam.transform.SetParent(root.transform);
            cam.transform.localPosition = new Vector3(1f, 2f, -10f);
            (cam.orthographic, cam.targetTexture) = (true, new RenderTexture(1920, 1080, 24));
            var walls = new GameObject("BoundaryColliders").transform;
            walls.SetParent(root.transform);
            foreach (var name in new[] { "Left", "Right", "Bottom", "Top", "Back", "Front" })
                Add<BoxCollider>(name).transform.SetParent(walls);
            var boundaries = root.AddComponent<CropBoundaryColliders>();
            float w = 10f * 16f / 9f;
            Near(new Vector2(w, 10f), boundaries.InteriorSize); // no crop yet: the whole view

            var display = new GameObject("Display", typeof(RectTransform)).AddComponent<RawImage>();
            display.rectTransform.sizeDelta = new Vector2(200f, 100f);
            var crop = new GameObject("Crop", typeof(RectTransform)).GetComponent<RectTransform>();
            crop.SetParent(display.transform, false);
            (crop.anchorMin, crop.anchorMax, crop.sizeDelta) = (new Vector2(0.5f, 0f), Vector2.one, Vector2.zero); // the right half
            Set(boundaries, "overlayDisplay", display.gameObject.AddComponent<SubsceneUIDisplay>());
            Set(boundaries, "cropRect", crop);
            StandIn.Step();
            // The right-half crop halves the interior width and keeps the full height.
            Near(new Vector2(w / 2f, 10f), boundaries.InteriorSize);
            // The walls centre on the right half: the camera's x plus w / 4, its y, and z 0.
            Near(new Vector3(1f + w / 4f, 2f, 0f), walls.localPosition);
            // The left wall sits at -w / 4 and moves out by half its 16-unit thickness, 8.
            Near(new Vector3(-w / 4f - 8f, 0f, 0f), walls.Find("Left").localPosition);
            // The side wall is 16 thick and 32 longer than the 10-unit height, and its depth is
            // the 1.5 slab plus 32.
            Near(new Vector3(16f, 10f + 32f, 1.5f + 32f), walls.Find("Right").GetComponent<BoxCollider>().size);
            boundaries.EnableDepthCaps = false;
            // Turning depth caps off hides the front cap.
            Assert.False(walls.Find("Front").gameObject.activeSelf);
            Near(new Vector3(w / 2f, 16f, 32f), walls.Find("Top").GetComponent<BoxCollider>().size); // no caps to span

            var quad = Add<MeshRenderer>("Backdrop");
            quad.transform.SetParent(root.transform);
            var tex = Halves(2, 2, Color.red, Color.blue);
            quad.gameObject.AddComponent<CropBackdropQuad>().SetTexture(tex);
            // The backdrop sits at the camera's x and y, half the 1.5 slab depth plus 0.05 behind
            // it, and is scaled to the full uncropped view.
            Near(new Vector3(1f, 2f, 0.75f + 0.05f), quad.transform.localPosition);
            Near(new Vector3(w, 10f, 1f), quad.transform.localScale);
            var block = new MaterialPropertyBlock();
            quad.GetPropertyBlock(block);
            Assert.Equal(new[] { tex, tex }, new[] { block.GetTexture("_BaseMap"), block.GetTexture("_MainTex") });
            // Tiling y of -1 with offset y of 1 flips the texture vertically.
            Assert.Equal(new Vector4(1f, -1f, 0f, 1f), block.GetVector("_BaseMap_ST"));
            boundaries.SlabDepth = 3f; // the quad follows the slab on the next frame
            StandIn.Step();
            // With SlabDepth 3 the depth becomes 3 / 2 + 0.05 = 1.55.
            Near(new Vector3(1f, 2f, 1.55f), quad.transform.localPosition);
        }
    }
}
