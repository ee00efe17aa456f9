/*
 * Tests for subscene rendering and input. A subscene camera renders into a texture, and displays
 * (a quad, a mesh collider, a UI RawImage) show that texture and map outer pointer positions into
 * its pixels. Raycasters carry clicks through those displays, and the tests also cover cursors,
 * anchor baking, trails, a wandering UI element, hover scaling and the coordinate math in
 * DisplayCoordMap. GroupETest supplies the builders: a main camera, subscenes placed along x each
 * with a child camera, and displays wired to a source. Each test builds objects, sets StandIn
 * mouse state, steps, then asserts on positions, depths, textures or counts.
 */
using System.Collections.Generic;
using System.Reflection;
using torrirex.common;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Sketches.Tests;

/// <summary>
/// Counts pointer-down events, so a test can tell which UI element a click reached.
/// </summary>
public class GroupEProbe : MonoBehaviour, IPointerDownHandler
{
    public int downs;
    public void OnPointerDown(PointerEventData eventData) => downs++;
}

/// <summary>
/// Lets the test call Cursor's ApplySpriteLayout directly with applySize set.
/// </summary>
public class GroupESpriteCursor : torrirex.common.Cursor
{
    public void Layout(Sprite sprite) => ApplySpriteLayout(sprite, applySize: true);
}

static class GroupEExtensions
{
    /// <summary>
    /// Objects parented under the returned transform belong to the subscene that holds this camera.
    /// </summary>
    public static Transform In(this SubsceneCamera camera) => camera.ContainingSubscene.transform;
}

/// <summary>
/// The main camera at (0,0,-10) looks at the origin; subscene n sits at (100n,0,0) with its
/// camera 10 units in front, rendering into a 200×100 texture.
/// </summary>
public abstract class GroupETest : EngineTest
{
    /// <summary>
    /// The static field is looked up by name through reflection; if it is renamed, GetField yields
    /// null and every test fails in this constructor.
    /// </summary>
    protected GroupETest()
    {
        // Depth requests wait in a static set that a runner object flushes; the reset destroyed
        // any runner, so an entry left by an earlier test is dropped.
        ((HashSet<Scene>)typeof(Subscene).GetField("PendingPriorityScenes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    }

    /// <summary>
    /// GetField with these flags does not return private fields declared on a base type, so a miss
    /// retries on BaseType, walking up until the declaring class is found.
    /// </summary>
    protected static FieldInfo Field(object target, string name, System.Type t = null) =>
        (t ??= target.GetType()).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic) ?? Field(target, name, t.BaseType);

    /// <summary>
    /// With the default forward of +z, a camera at z = -10 looks straight at the origin, where most
    /// displays sit.
    /// </summary>
    protected static Camera MainCamera()
    {
        var cam = Add<Camera>("Main");
        // The tag makes this the camera found as the main camera.
        cam.tag = "MainCamera";
        cam.transform.position = new(0f, 0f, -10f);
        return cam;
    }

    protected static GameObject Child(string name, Transform parent, params System.Type[] types)
    {
        var go = new GameObject(name, types);
        // Passing false keeps the new object's local transform as created rather than preserving a
        // world pose; a null parent leaves it at the root.
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Worked example: Sub("A", 100) puts the subscene at (100,0,0) and its camera at (100,0,-10),
    /// so it frames the subscene's origin exactly as the main camera frames the world origin.
    /// </summary>
    protected static SubsceneCamera Sub(string name, float x)
    {
        var s = Add<Subscene>(name);
        s.transform.position = new(x, 0f, 0f);
        var cam = Child(name + "Cam", s.transform).AddComponent<SubsceneCamera>();
        cam.transform.localPosition = new(0f, 0f, -10f);
        // The 200×100 size is what every expected pixel value in these tests is measured against.
        cam.AutoRenderTextureSize = new(200, 100);
        return cam;
    }

    /// <summary>Built inactive, source set, then enabled, as a loaded scene does.</summary>
    protected static T Display<T>(SubsceneCamera source, GameObject go) where T : SubsceneDisplayBase
    {
        // While inactive, the new component's enable step cannot run; re-activating after
        // SourceCamera is set runs it with the source in place.
        go.SetActive(false);
        var display = go.AddComponent<T>();
        display.SourceCamera = source;
        go.SetActive(true);
        return display;
    }

    /// <summary>
    /// A scale of (4,2,1) gives a 4×2 quad at the origin, matching the texture's 2:1 aspect, so one
    /// world unit covers 50 texels.
    /// </summary>
    protected static SubsceneQuadDisplay Quad(SubsceneCamera source, Transform parent, Vector3 scale, QuadEdgeMode mode = QuadEdgeMode.RequireInside)
    {
        var go = Child("Quad", parent, typeof(MeshRenderer));
        go.transform.localScale = scale;
        var quad = Display<SubsceneQuadDisplay>(source, go);
        quad.EdgeMode = mode;
        return quad;
    }

    protected static Canvas NewCanvas(Transform parent = null, Camera camera = null)
    {
        var canvas = Child("Canvas", parent, typeof(RectTransform)).AddComponent<Canvas>();
        // Without a camera the canvas keeps Unity's default overlay mode, where canvas units equal
        // screen pixels.
        if (camera != null) { canvas.renderMode = RenderMode.ScreenSpaceCamera; canvas.worldCamera = camera; }
        return canvas;
    }

    /// <summary>
    /// The new RectTransform has centred anchors, so `at` is an offset from the parent's centre.
    /// </summary>
    protected static T Ui<T>(Transform parent, Vector2 size, Vector2 at = default) where T : Component
    {
        var c = Child(typeof(T).Name, parent, typeof(RectTransform)).AddComponent<T>();
        ((RectTransform)c.transform).sizeDelta = size;
        ((RectTransform)c.transform).anchoredPosition = at;
        return c;
    }

    /// <summary>
    /// At 400×200 the RawImage is twice the 200×100 texture, so on an overlay canvas each texel
    /// spans two screen pixels.
    /// </summary>
    protected static SubsceneUIDisplay RawImageDisplay(SubsceneCamera source, Transform canvas, Vector2 at = default) =>
        Display<SubsceneUIDisplay>(source, Ui<RawImage>(canvas, new(400f, 200f), at).gameObject);

    /// <summary>
    /// A unit quad in the XY plane; passing Vector2.one gives the plain 0..1 mapping, while a
    /// larger top-right UV stretches coordinates toward that corner.
    /// </summary>
    protected static Mesh QuadMesh(Vector2 topRightUv) => new Mesh
    {
        vertices = new Vector3[] { new(-0.5f, -0.5f, 0f), new(0.5f, -0.5f, 0f), new(-0.5f, 0.5f, 0f), new(0.5f, 0.5f, 0f) },
        uv = new Vector2[] { new(0f, 0f), new(1f, 0f), new(0f, 1f), topRightUv },
        triangles = new[] { 0, 2, 3, 0, 3, 1 },
    };

    /// <summary>
    /// Reads the renderer's current property block so a test can see which texture a display bound.
    /// </summary>
    protected static MaterialPropertyBlock Block(Renderer renderer)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block;
    }

    /// <summary>
    /// Compares by Euclidean distance, so the tolerance bounds the combined error of both axes.
    /// </summary>
    protected static void Near(Vector2 expected, Vector2 actual, float tolerance = 0.01f) =>
        Assert.True(Vector2.Distance(expected, actual) <= tolerance, $"expected {expected}, got {actual}");
}

public class GroupESubsceneTests : GroupETest
{
    [Fact]
    public void E1_SubsceneCamera_TextureSoloCustomDepthsAndLayer()
    {
        var main = MainCamera();
        var a = Sub("A", 100f);
        var b = Sub("B", 200f);
        var quad = Quad(a, null, new(4f, 2f, 1f));
        // B's quad is parented under A, so B is rendered inside A and must draw before it.
        Quad(b, a.In(), Vector3.one);
        StandIn.Step();
        var rt = a.Camera.targetTexture;
        // A's camera now targets a texture of its AutoRenderTextureSize, already created.
        Assert.Equal((200, 100, true), (rt.width, rt.height, rt.IsCreated()));
        // B is seen inside A, A on the main screen (depth 0): B, then A, then main.
        Assert.Equal((-2f, -1f, 0f), (b.Camera.depth, a.Camera.depth, main.depth));

        // In solo mode the camera drops its target texture after a sync.
        a.solo = true;
        a.SyncCameraTarget();
        Assert.Null(a.Camera.targetTexture);
        a.solo = false;
        var custom = new RenderTexture(64, 32, 0);
        a.ContainingSubscene.OutputTexture = custom;
        // Setting OutputTexture replaces the camera's target at once, without a step.
        Assert.Same(custom, a.Camera.targetTexture);
        StandIn.Step();
        // Unity's overloaded equality reports a destroyed object as null, so this shows the
        // replaced auto texture was destroyed.
        Assert.True(rt == null);
        // Null goes back to an auto texture of the set size, on the camera and its display.
        a.AutoRenderTextureSize = new(64, 48);
        a.ContainingSubscene.OutputTexture = null;
        var auto = a.Camera.targetTexture;
        Assert.Equal((64, 48), (auto.width, auto.height));
        Assert.Same(auto, Block(quad.GetComponent<MeshRenderer>()).GetTexture("_MainTex"));

        var subscene = b.ContainingSubscene;
        var light = Child("Light", subscene.transform).AddComponent<Light>();
        var urp = b.gameObject.AddComponent<UniversalAdditionalCameraData>();
        subscene.layer = 9;
        subscene.ApplyLayer();
        // 1 << 9 is 512: the light's culling mask, the camera's culling mask and the URP volume
        // mask all narrow to layer 9 alone.
        Assert.Equal((9, 1 << 9, 1 << 9, 1 << 9), (b.gameObject.layer, light.cullingMask, b.Camera.cullingMask, (int)urp.volumeLayerMask));
    }

    [Fact]
    public void AssignCameraPriorities_CycleIsReportedAndDepthsKept()
    {
        var a = Sub("A", 100f);
        var b = Sub("B", 200f);
        Quad(b, a.In(), Vector3.one);
        Quad(a, b.In(), Vector3.one);
        (a.Camera.depth, b.Camera.depth) = (5f, 7f);
        StandIn.Step();
        Assert.Contains(StandIn.Logs, l => l.type == LogType.Warning && (l.message.Contains("cycle detected") && l.message.Contains("ACam -> BCam -> ACam")));
        Assert.Equal((5f, 7f), (a.Camera.depth, b.Camera.depth));
    }

    [Fact]
    public void AssignCameraPriorities_UnconstrainedCamerasKeepTheirDepthOrder()
    {
        var a = Sub("A", 100f);
        var b = Sub("B", 200f);
        (a.Camera.depth, b.Camera.depth) = (5f, 1f);
        StandIn.Step();
        Assert.Equal((1f, 0f), (a.Camera.depth, b.Camera.depth));
    }

    [Fact]
    public void E2_QuadDisplay_BindsTextureMapsEdgesAndFeedsInnerMouse()
    {
        var main = MainCamera();
        var a = Sub("A", 100f);
        var quad = Quad(a, null, new(4f, 2f, 1f));
        // Records the mouse positions seen inside A; one step should yield exactly one entry.
        var probe = Child("Probe", a.In()).AddComponent<TestMousePositions>();
        StandIn.MousePosition = main.WorldToScreenPoint(new(1f, 0.5f, 0f));
        StandIn.Step();
        Assert.Same(a.OutputTexture, Block(quad.GetComponent<MeshRenderer>()).GetTexture("_MainTex"));
        Near(new(150f, 75f), Assert.Single(probe.mousePositions));

        // World x = 3 gives u = 3/4 + 0.5 = 1.25, a quarter past the quad's right edge.
        Vector2 outside = main.WorldToScreenPoint(new(3f, 0f, 0f));
        Assert.False(quad.TryMapScreenPosition(outside, out _, out _));
        quad.EdgeMode = QuadEdgeMode.ClampToEdges;
        Assert.True(quad.TryMapScreenPosition(outside, out var clamped, out var inside));
        // ClampToEdges pulls u back to 1 (pixel 200) and reports that the point was outside.
        Near(new(200f, 50f), clamped);
        Assert.False(inside);
        quad.EdgeMode = QuadEdgeMode.AllowOutside;
        Assert.True(quad.TryMapScreenPosition(outside, out var free, out _));
        // AllowOutside keeps u = 1.25 as pixel 250.
        Near(new(250f, 50f), free);
    }

    [Fact]
    public void E3_MeshDisplay_MapsThroughColliderUvsAndRestoresBlock()
    {
        var main = MainCamera();
        var a = Sub("A", 100f);
        var go = Child("Mesh", null, typeof(MeshRenderer));
        go.transform.localScale = new(4f, 2f, 1f);
        // The display maps through the collider's UVs, so the mesh collider carries the UV-mapped
        // quad.
        go.AddComponent<MeshCollider>().sharedMesh = QuadMesh(Vector2.one);
        var display = Display<SubsceneMeshDisplay>(a, go);
        var probe = Child("Probe", a.In()).AddComponent<TestMousePositions>();
        // UV (0.7525, 0.755) lies in texel (150, 75) of the 200×100 texture: its centre is read.
        StandIn.MousePosition = main.WorldToScreenPoint(new(1.01f, 0.51f, 0f));
        StandIn.Step();
        Near(new(150.5f, 75.5f), Assert.Single(probe.mousePositions));
        var renderer = go.GetComponent<MeshRenderer>();
        // The mesh display binds _BaseMap, whereas the quad display checked above binds _MainTex.
        Assert.Same(a.OutputTexture, Block(renderer).GetTexture("_BaseMap"));
        display.enabled = false;
        // Disabling the display removes the property block it set.
        Assert.False(renderer.HasPropertyBlock());
    }

    [Fact]
    public void E4_UIDisplay_ShowsTextureAndMapsPointerThroughRect()
    {
        var a = Sub("A", 100f);
        var display = RawImageDisplay(a, NewCanvas().transform);
        var probe = Child("Probe", a.In()).AddComponent<TestMousePositions>();
        // With the RawImage centred on a 1920×1080 screen, (1060, 590) is offset (100, 50) over
        // half-size (200, 100), so UV (0.75, 0.75) gives pixel (150, 75).
        StandIn.MousePosition = new(1060f, 590f);
        StandIn.Step();
        Assert.Same(a.OutputTexture, display.target.texture);
        Near(new(150f, 75f), Assert.Single(probe.mousePositions));
        // An offset of 300 gives u = 1.25, pixel 250, past the image's right edge.
        StandIn.MousePosition = new(1260f, 540f);
        StandIn.Step();
        Near(new(250f, 50f), Assert.Single(probe.mousePositions));
        // The probe still receives the out-of-range position, but the subscene's
        // TryGetMousePosition returns false for it.
        Assert.False(a.ContainingSubscene.TryGetMousePosition(out _));
    }

    [Fact]
    public void E5_Raycasters_PointerOverDisplaysReachesInnerButton()
    {
        var main = MainCamera();
        // The world display raycaster sits on the event system object so clicks on the 3D quad can
        // be traced into A.
        new GameObject("EventSystem").AddComponent<WorldSubsceneDisplayRaycaster>();
        var a = Sub("A", 100f);
        var inner = NewCanvas(a.In(), a.Camera);
        inner.gameObject.AddComponent<SubsceneRaycaster>().subscene = a.ContainingSubscene;
        // A 100×50 button centred on A's 200×100 camera canvas covers pixels 50..150 by 25..75.
        var button = Ui<Image>(inner.transform, new(100f, 50f)).gameObject.AddComponent<GroupEProbe>();
        Quad(a, null, new(4f, 2f, 1f)).transform.position = new(-3f, 0f, 0f);
        var outer = NewCanvas();
        outer.gameObject.AddComponent<SubsceneRaycaster>();
        Ui<Image>(outer.transform, new(10f, 10f), new(-800f, 0f));  // drawn first, away from the display
        RawImageDisplay(a, outer.transform, new(500f, 0f));
        var cover = Ui<Image>(outer.transform, new(20f, 20f), new(460f, 20f)).gameObject.AddComponent<GroupEProbe>();
        // Presses and releases across two steps, so each call is one full click.
        void Click(Vector2 at)
        {
            StandIn.MousePosition = at;
            StandIn.MouseButton(0, true);
            StandIn.Step();
            StandIn.MouseButton(0, false);
            StandIn.Step();
        }

        // The quad's centre maps to pixel (100, 50), inside the button.
        Click(main.WorldToScreenPoint(new(-3f, 0f, 0f)));
        Assert.Equal(1, button.downs);
        Click(main.WorldToScreenPoint(new(-1.5f, 0.8f, 0f)));  // quad UV (0.875, 0.9): beside the button
        Assert.Equal(1, button.downs);
        // The RawImage is centred at screen (1460, 540): (1500-1460)/400 + 0.5 = 0.6 and
        // (520-540)/200 + 0.5 = 0.4, pixel (120, 40), on the button.
        Click(new(1500f, 520f));  // RawImage UV (0.6, 0.4)
        Assert.Equal(2, button.downs);
        Click(new(1420f, 560f));  // UV (0.4, 0.6) on the button, under outer UI drawn over the display
        // The cover sits exactly at (1420, 560) in front of the display, so only it gets the press
        // and the inner button count stays at 2.
        Assert.Equal((2, 1), (button.downs, cover.downs));
    }

    [Fact]
    public void E6_ColliderClickAndMousePositions_ThroughNestedDisplays()
    {
        // A is shown on a screen-centred RawImage and B on an 8×4 quad inside A, so the pointer
        // passes through two displays before reaching B.
        var a = Sub("A", 100f);
        var b = Sub("B", 200f);
        RawImageDisplay(a, NewCanvas().transform);
        Quad(b, a.In(), new(8f, 4f, 1f));
        var cube = Child("Cube", b.In(), typeof(BoxCollider));
        var click = cube.AddComponent<InvokeOnColliderClick>();
        // Allows the cube's click action to fire on every press rather than only once.
        click.canRepeatInvoke = true;
        int clicks = 0;
        click.action.AddListener(() => clicks++);
        var probe = cube.AddComponent<TestMousePositions>();
        var ball = Child("Ball", b.In(), typeof(SphereCollider));
        // The ball sits three units above the cube, away from both pointer positions used below.
        ball.transform.localPosition = new(0f, 3f, 0f);
        int ballClicks = 0;
        ball.AddComponent<InvokeOnColliderClick>().action.AddListener(() => ballClicks++);

        // The screen centre maps to A's centre, whose camera ray hits the centre of B's quad,
        // pixel (100, 50), where the cube is.
        StandIn.MousePosition = new(960f, 540f);
        StandIn.Step();
        Near(new(100f, 50f), Assert.Single(probe.mousePositions));
        StandIn.MouseButton(0, true);
        StandIn.Step();
        Assert.Equal(1, clicks);
        // Released without a step; the press below must still count as new.
        StandIn.MouseButton(0, false);
        // RawImage UV 0.6 → A pixel 120 → quad UV ≈ 0.789 → B pixel ≈ 157.7: beside the cube.
        StandIn.MousePosition = new(1000f, 540f);
        StandIn.Step();
        Assert.InRange(Assert.Single(probe.mousePositions).x, 157f, 158.5f);
        StandIn.MouseButton(0, true);
        StandIn.Step();
        Assert.Equal(1, clicks);
        Assert.Equal(0, ballClicks);  // the ray misses the ball too
    }

    [Fact]
    public void E7_Cursor_FollowsMappedMouseInCanvasSpaceClampedSnapped()
    {
        var main = MainCamera();
        var a = Sub("A", 100f);
        Quad(a, null, new(4f, 2f, 1f), QuadEdgeMode.AllowOutside);
        var cursor = Ui<torrirex.common.Cursor>(NewCanvas(a.In(), a.Camera).transform, new(10f, 10f));
        void Expect(float worldX, float worldY, Vector2 local)
        {
            StandIn.MousePosition = main.WorldToScreenPoint(new(worldX, worldY, 0f));
            StandIn.Step();
            Near(local, cursor.transform.localPosition, 0.05f);
        }

        // Source pixel (150, 75) minus the centre (100, 50) gives local (50, 25).
        Expect(1f, 0.5f, new(50f, 25f));
        Expect(3f, 0f, new(100f, 0f));  // source x 250, clamped to the canvas edge
        cursor.snapToPixel = true;
        // 1.012/4 + 0.5 = 0.753, times 200 is 150.6.
        Expect(1.012f, 0f, new(51f, 0f));  // source x 150.6 snaps to 151

        var sprite = cursor.gameObject.AddComponent<GroupESpriteCursor>();
        // The sprite's 32×32 rect and normalized pivot (0.25, 0.75) become the rect's size and
        // pivot.
        sprite.Layout(Sprite.Create(null, new Rect(0f, 0f, 32f, 32f), new(0.25f, 0.75f)));
        var rect = (RectTransform)cursor.transform;
        Assert.Equal((new Vector2(32f, 32f), new Vector2(0.25f, 0.75f)), (rect.sizeDelta, rect.pivot));  // canvas pixels at 100 pixels per unit
    }

    [Fact]
    public void E8_BakeProportionalAnchors_FromCurrentBounds()
    {
        var parent = Ui<RectTransform>(NewCanvas().transform, new(400f, 400f));
        var rect = Ui<RectTransform>(parent, new(200f, 200f), new(50f, 0f));
        ProportionalLayout.BakeProportionalAnchors(rect);
        Near(new(0.375f, 0.25f), rect.anchorMin, 1e-4f);
        Near(new(0.875f, 0.75f), rect.anchorMax, 1e-4f);
        // Once baked, the anchors alone carry the bounds, so the offsets are zero.
        Near(Vector2.zero, rect.offsetMin, 1e-3f);
        parent.sizeDelta = new(800f, 400f);
        // Doubling the parent's width to 800 doubles the child's to 0.5 × 800 = 400.
        Assert.Equal(400f, rect.rect.width, 3);
    }
}

public class GroupETrailTests : GroupETest
{
    [Fact]
    public void E9_LineTrails_SampleCapGateAndDraw()
    {
        var emitter = Ui<CanvasLineTrail>(NewCanvas().transform, new(10f, 10f));
        // Private settings are set through reflection: the canvas trail keeps at most 4 points and
        // clears when not emitting.
        Field(emitter, "maxPoints").SetValue(emitter, 4);
        Field(emitter, "clearWhenNotEmitting").SetValue(emitter, true);
        emitter.RequireLeftMouseButton = true;
        var world = Add<WorldLineTrail>();
        StandIn.MouseButton(0, true);
        // Seven moves: x = 0, 10, ..., 50 on the canvas and 0, 0.1, ..., 0.5 in the world, then a
        // final tiny move.
        for (int i = 0; i <= 6; i++)
        {
            // The last move (1 unit, 0.02 world) is under the minimum distance.
            ((RectTransform)emitter.transform).anchoredPosition = new(i < 6 ? 10f * i : 51f, 0f);
            world.transform.position = new(i < 6 ? 0.1f * i : 0.52f, 0f, 0f);
            StandIn.Step();
        }
        var mesh = emitter.transform.parent.GetComponentInChildren<LineTrailGraphic>().canvasRenderer;
        // The cap keeps points 20, 30, 40, 50: two vertices per point gives 8, and three segments
        // of two triangles gives 18 indices.
        Assert.Equal((8, 18), (mesh.vertexCount, mesh.indices.Count));
        Assert.Equal((20f, 50f), (mesh.vertices[0].position.x, mesh.vertices[7].position.x));
        var line = world.GetComponent<LineRenderer>();
        // The world trail has no cap set, so all six accepted points remain and the last ends at x
        // = 0.5.
        Assert.Equal(6, line.positionCount);
        Assert.Equal(0.5f, line.GetPosition(5).x, 4);

        StandIn.MouseButton(0, false);
        StandIn.Step();
        // Releasing the button stops emission, and clearWhenNotEmitting empties the mesh.
        Assert.Equal(0, mesh.vertexCount);
    }

    [Fact]
    public void E10_ParticleTrail_EmitsByDistanceAndFrameWithGate()
    {
        var trail = Add<ParticleTrail>();
        var particles = trail.GetComponent<ParticleSystem>();
        StandIn.Step();
        Assert.True(particles.isPlaying);
        trail.transform.position = new(0.5f, 0f, 0f);
        StandIn.Step();
        // Moving 0.5 units emits 10 particles while scaling by distance.
        Assert.Equal(10, particles.particleCount);
        trail.ScaleByDistanceMoved = false;
        trail.ParticlesPerFrame = 1.5f;
        StandIn.Run(2);
        // Per-frame mode at 1.5 per frame over two frames adds 3.
        Assert.Equal(13, particles.particleCount);
        trail.RequireLeftMouseButton = true;
        StandIn.Run(2);
        // With the mouse gate on and the button up, nothing is emitted.
        Assert.Equal(13, particles.particleCount);
        StandIn.MouseButton(0, true);
        StandIn.Step();
        Assert.Equal(14, particles.particleCount);
    }

    [Fact]
    public void E11_CanvasWanderer_WalksInsideBoundsTiltsAndPunchesOnClick()
    {
        var bounds = Ui<RectTransform>(NewCanvas().transform, new(400f, 300f));
        var rt = Ui<RectTransform>(bounds, new(40f, 40f));
        // Kept inactive until the private bounds and click event are wired through reflection.
        rt.gameObject.SetActive(false);
        var wanderer = rt.gameObject.AddComponent<CanvasWanderer>();
        Field(wanderer, "bounds").SetValue(wanderer, bounds);
        int clicks = 0;
        ((UnityEngine.Events.UnityEvent)Field(wanderer, "onClicked").GetValue(wanderer)).AddListener(() => clicks++);
        rt.gameObject.SetActive(true);

        var tilts = new HashSet<float>();
        float farthest = 0f;
        for (int i = 0; i < 600; i++)
        {
            StandIn.Step();
            Vector2 p = rt.localPosition;
            // The bounds are 400×300 and centred, so the position must stay within ±200 by ±150.
            Assert.InRange(p.x, -200f, 200f);
            Assert.InRange(p.y, -150f, 150f);
            farthest = Mathf.Max(farthest, p.magnitude);
            // DeltaAngle turns an angle such as 350 into -10, so the tilt set reads as signed
            // degrees.
            tilts.Add(Mathf.Round(Mathf.DeltaAngle(0f, rt.localEulerAngles.z)));
        }
        Assert.True(farthest > 50f);
        Assert.Equal(new HashSet<float> { -10f, 0f, 10f }, tilts);

        // The overlay canvas is centred on the 1920×1080 screen at scale 1, so the element's local
        // position plus (960, 540) is its screen point.
        StandIn.MousePosition = new Vector2(960f, 540f) + (Vector2)rt.localPosition;
        StandIn.MouseButton(0, true);
        StandIn.Run(5);
        Assert.Equal(1, clicks);
        // Shortly after the click the scale is still away from 1; thirty frames later it has
        // settled back.
        Assert.NotEqual(1f, rt.localScale.x, 3);
        StandIn.Run(30);
        Assert.Equal(1f, rt.localScale.x, 3);
    }

    [Fact]
    public void E12_HoverScale_EnterTweensUpExitBackInUnscaledTime()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var canvas = NewCanvas();
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        var image = Ui<Image>(canvas.transform, new(100f, 100f));
        image.gameObject.AddComponent<HoverScale>();
        // With the time scale at zero, only unscaled time can move the tween.
        Time.timeScale = 0f;
        StandIn.MousePosition = new(960f, 540f);
        StandIn.Run(20);
        Assert.Equal(1.1f, image.transform.localScale.x, 3);
        StandIn.MousePosition = new(10f, 10f);
        StandIn.Run(20);
        Assert.Equal(1f, image.transform.localScale.x, 3);
    }
}

public class GroupEDisplayCoordMapTests : GroupETest
{
    [Fact]
    public void TextureUvToGuest_FlipAndClamp()
    {
        // Height is w*3/4 in integer math, so 640 gives 480.
        static Vector2Int G(float u, float v, int w, bool flip, bool clamp) => DisplayCoordMap.TextureUvToGuest(new(u, v), w, w * 3 / 4, flip, clamp);
        // With flip, v = 1 maps to the top row, y = 0.
        Assert.Equal(new Vector2Int(0, 0), G(0f, 1f, 640, true, false));
        Assert.Equal(new Vector2Int(0, 480), G(0f, 1f, 640, false, false));
        // Unflipped, v = 1 gives 480, one past the last row; clamping gives 479.
        Assert.Equal(new Vector2Int(0, 479), G(0f, 1f, 640, false, true));
        // Unclamped: 1.2 × 640 = 768, and flipped y = (1 - (-0.1)) × 480 = 528.
        Assert.Equal(new Vector2Int(768, 528), G(1.2f, -0.1f, 640, true, false));
        Assert.Equal(new Vector2Int(639, 479), G(1.2f, -0.1f, 640, true, true));
        // A zero-size target with clamping yields (0, 0) rather than a negative index.
        Assert.Equal(new Vector2Int(0, 0), G(-0.5f, 0.5f, 0, false, true));
    }

    [Fact]
    public void QuadAndMesh_RejectBehindParallelFarDisabled_SnapLastTexel()
    {
        var main = MainCamera();
        var quad = new GameObject().transform;
        Vector2 centre = new(960f, 540f);
        // The centre ray from z = -10 meets the quad at the origin, ten units away, at UV (0.5,
        // 0.5).
        Assert.True(DisplayCoordMap.TryMapQuad(main, centre, quad, Vector2.one, 100f, out var uv, out var inside));
        Assert.True(inside);
        Near(new(0.5f, 0.5f), uv, 1e-4f);
        // A maximum distance of 5 is short of the quad's 10.
        Assert.False(DisplayCoordMap.TryMapQuad(main, centre, quad, Vector2.one, 5f, out _, out _));
        quad.position = new(0f, 0f, -20f);
        // At z = -20 the quad is behind the camera.
        Assert.False(DisplayCoordMap.TryMapQuad(main, centre, quad, Vector2.one, 100f, out _, out _));
        quad.position = Vector3.zero;
        // Turned 90° about y, the quad lies parallel to the ray.
        quad.rotation = Quaternion.Euler(0f, 90f, 0f);
        Assert.False(DisplayCoordMap.TryMapQuad(main, centre, quad, Vector2.one, 100f, out _, out _));

        var collider = Add<MeshCollider>();
        collider.sharedMesh = QuadMesh(new(1.5f, 1f));
        var ray = new Ray(new(0.45f, 0.4f, -5f), Vector3.forward);
        // Hit UV (1.4, 0.9): u clamps to 1, which is the last of 4 texels, not one past it.
        Assert.True(DisplayCoordMap.TryMapMeshTextureUv(collider, ray, 100f, null, new Texture2D(4, 2), out _, out var meshUv));
        // In a 4×2 texture, u = 1 is texel 3 and v = 0.9 is texel 1; their centres are (3.5/4,
        // 1.5/2) = (0.875, 0.75).
        Near(new(0.875f, 0.75f), meshUv, 1e-4f);
        collider.enabled = false;
        // A disabled collider is not hit, so mapping fails.
        Assert.False(DisplayCoordMap.TryMapMeshTextureUv(collider, ray, 100f, null, null, out _, out _));
    }

    [Fact]
    public void RawImageUvRect_ConstrainClamp()
    {
        var canvas = NewCanvas();
        var image = Ui<RawImage>(canvas.transform, new(400f, 200f));
        image.uvRect = new Rect(0.5f, 0f, 0.5f, 0.5f);
        // (1060, 540) is offset 100 of half-width 200, so rect UV (0.75, 0.5); the uvRect maps
        // that to (0.5 + 0.75 × 0.5, 0.5 × 0.5) = (0.875, 0.25).
        Assert.True(DisplayCoordMap.TryMapRawImage(image, new(1060f, 540f), out var rectUv, out var textureUv, out var inside));
        Assert.True(inside);
        Near(new(0.75f, 0.5f), rectUv, 1e-4f);
        Near(new(0.875f, 0.25f), textureUv, 1e-4f);
        image.rectTransform.sizeDelta = new(0f, 200f);
        // A zero-width rect cannot be mapped.
        Assert.False(DisplayCoordMap.TryMapRawImage(image, new(960f, 540f), out _, out _, out _));

        var area = Ui<RectTransform>(canvas.transform, new(200f, 100f));
        // The 200×100 area spans screen x 860..1060, so x = 1260 clamps to 1060 while y = 550 is
        // already inside.
        Assert.True(DisplayCoordMap.TryConstrainToRectTransform(area, new(1260f, 550f), true, out var clamped, out var contains));
        Assert.False(contains);
        Near(new(1060f, 550f), clamped);
    }
}
