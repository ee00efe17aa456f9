using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Sketches.Tests;

public abstract class GroupC2Test : EngineTest
{
    /// <summary>
    /// Euclidean distance under 1e-3, so the bound covers the whole vector, not each axis.
    /// </summary>
    protected static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, $"expected {expected}, got {actual}");

    /// <summary>
    /// Searches one level at a time with DeclaredOnly, so a private field declared on any base
    /// class is found on the type that declares it; returns null when no level has it.
    /// </summary>
    protected static FieldInfo F(object o, string name)
    {
        for (Type t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) is FieldInfo f) return f;
        return null;
    }

    // The project's internal static helpers (TransformExtensions, VectorExtensions).
    protected static object Call(string type, string method, params object[] args) =>
        typeof(FaceTracker).Assembly.GetType(type).GetMethods().First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(null, args);

    /// <summary>
    /// With a null parent the node stays at the root; with a parent, false keeps its local pose at
    /// identity under it.
    /// </summary>
    protected static Transform Node(string name, Transform parent = null)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }
}

public class GroupC2MotionTests : GroupC2Test
{
    /// <summary>
    /// At orthographic size 5 on the 16:9 screen, the view is 10 high and 17.78 wide, so the marker
    /// maps to viewport (0.75, 0.75). Its offset from the centre, 0.25, times the plane's scale of
    /// 10 and 6 gives 2.5 and 1.5.
    /// </summary>
    [Fact]
    public void FaceTracker_MapsTheMarkersViewportPositionOntoThePlane()
    {
        var cam = Add<Camera>();
        cam.orthographic = true;
        var plane = Node("Plane");
        plane.localScale = new Vector3(10f, 6f, 1f);
        var marker = Node("Marker");
        marker.position = new Vector3(5f * 16f / 9f * 0.5f, 2.5f, 10f); // viewport (0.75, 0.75) at size 5, 16:9
        var tracker = Add<FaceTracker>();
        tracker.transform.SetParent(plane, false);
        (tracker.marker, tracker.backgroundPlane, tracker.sceneCamera) = (marker, plane, cam);
        StandIn.Step();
        Near(new Vector3(2.5f, 1.5f, -0.05f), tracker.transform.localPosition);
    }

    /// <summary>
    /// Each attacher moves to the closest point on its collider's surface. The box, half-size 1,
    /// clamps x from 5 to 1, and the sphere's point lands 0.5 from its centre along the line to
    /// (10, 3, 0).
    /// </summary>
    [Fact]
    public void AttachToCollider_SnapsOntoTheClosestPointOfBoxSphereAndCapsule()
    {
        var box = Add<BoxCollider>();
        box.size = new Vector3(2f, 2f, 2f);
        var sphere = Add<SphereCollider>();
        sphere.transform.position = new Vector3(10f, 0f, 0f);
        var capsule = Add<CapsuleCollider>();
        capsule.transform.position = new Vector3(0f, 0f, 10f);
        AttachToCollider On(Collider c, Vector3 at)
        {
            var a = Add<AttachToCollider>();
            a.collider = c;
            a.transform.position = at;
            return a;
        }
        var onBox = On(box, new Vector3(5f, 0.5f, 0f));
        var onSphere = On(sphere, new Vector3(10f, 3f, 0f));
        var onCapsule = On(capsule, new Vector3(3f, 4.5f, 10f));
        StandIn.Step();
        Near(new Vector3(1f, 0.5f, 0f), onBox.transform.position);
        Near(new Vector3(10f, 0.5f, 0f), onSphere.transform.position);
        // The segment's top (0, 0.5, 10), then the radius 0.5 toward the point, (3, 4) away.
        Near(new Vector3(0.3f, 0.9f, 10f), onCapsule.transform.position);
    }

    /// <summary>
    /// Local position, rotation and scale are copied between children matched by name. The copy
    /// flag is cleared after one pass, and a child missing in the destination is reported with a
    /// warning.
    /// </summary>
    [Fact]
    public void CopyTransformsRecursive_CopiesLocalPosesByName_AndWarnsOnAMissingChild()
    {
        Transform from = Node("Rig"), fromArm = Node("Arm", from), fromHand = Node("Hand", fromArm);
        Node("Tail", from);
        fromArm.localPosition = new Vector3(1f, 2f, 3f);
        fromHand.localRotation = Quaternion.Euler(0f, 90f, 0f);
        fromHand.localScale = new Vector3(2f, 2f, 2f);
        Transform to = Node("Copy"), toArm = Node("Arm", to), toHand = Node("Hand", toArm);
        var copier = Add<CopyTransformsRecursive>();
        (copier.copyFrom, copier.copyTo, copier.copy) = (from, to, true);
        StandIn.Step();
        Assert.False(copier.copy);
        Assert.Equal(new Vector3(1f, 2f, 3f), toArm.localPosition);
        Assert.True(Quaternion.Angle(fromHand.localRotation, toHand.localRotation) < 0.01f);
        Assert.Equal(new Vector3(2f, 2f, 2f), toHand.localScale);
        Assert.Contains(StandIn.Logs, l => l.type == LogType.Warning && l.message == "Expected child of Copy named Tail");
    }

    /// <summary>
    /// FindDeep returns the root itself on a name match, and ax before bx for X. ApplyDFS visits in
    /// pre-order and returns true as soon as the callback does, so B's X is never visited. ApplyBFS
    /// goes level by level and returns false when no call is true.
    /// </summary>
    [Fact]
    public void TransformExtensions_FindDeepBreadthFirst_WalksStopOnTrue_SetLossyScale()
    {
        Transform root = Node("Root"), a = Node("A", root), ax = Node("X", a), b = Node("B", root), bx = Node("X", b);
        Node("Deep", ax);
        Assert.Same(ax, Call("TransformExtensions", "FindDeep", root, "X"));
        Assert.Same(root, Call("TransformExtensions", "FindDeep", root, "Root"));
        Assert.Null(Call("TransformExtensions", "FindDeep", root, "Nope"));

        var dfs = new List<string>();
        var bfs = new List<string>();
        Assert.True((bool)Call("TransformExtensions", "ApplyDFS", root, (Func<Transform, bool>)(t => { dfs.Add(t.name); return t.name == "B"; })));
        Assert.False((bool)Call("TransformExtensions", "ApplyBFS", root, (Func<Transform, bool>)(t => { bfs.Add(t.name); return false; })));
        Assert.Equal(new[] { "Root", "A", "X", "Deep", "B" }, dfs);
        Assert.Equal(new[] { "Root", "A", "B", "X", "X", "Deep" }, bfs);

        // SetLossyScale divides by the parent chain's scale: (2, 4, 1) from the root times 1 for
        // B. So (1, 1, 3) becomes local (0.5, 0.25, 3), and the parent is unchanged.
        root.localScale = new Vector3(2f, 4f, 1f);
        Call("TransformExtensions", "SetLossyScale", bx, new Vector3(1f, 1f, 3f));
        Assert.Same(b, bx.parent);
        Near(new Vector3(1f, 1f, 3f), bx.lossyScale);
        Near(new Vector3(0.5f, 0.25f, 3f), bx.localScale);
    }

    /// <summary>
    /// -10 × 1.24 = -12.4, read back as the int -12.
    /// </summary>
    [Fact]
    public void AxisSort_SortingOrderIsMinusTenTimesY()
    {
        var sprite = Add<SpriteRenderer>();
        sprite.gameObject.AddComponent<AxisSort>();
        sprite.transform.position = new Vector3(3f, 1.24f, 0f);
        StandIn.Step();
        Assert.Equal(-12, sprite.sortingOrder);
    }

    /// <summary>
    /// The fixed step becomes timeScale times fixedTimestepRelative, 2 × 0.02 = 0.04. Disabling
    /// restores the scale and step set beforehand and sets the target frame rate to -1.
    /// </summary>
    [Fact]
    public void SetTimescale_AppliesScaleAndStep_AndRestoresTheOriginalsOnDisable()
    {
        Time.timeScale = 0.5f;
        Time.fixedDeltaTime = 0.01f;
        var setter = Add<SetTimescale>();
        (setter.timeScale, setter.fixedTimestepRelative, setter.targetFrameRate) = (2f, 0.02f, 30);
        StandIn.Step();
        Assert.Equal((2f, 30), (Time.timeScale, Application.targetFrameRate));
        Assert.Equal(0.04f, Time.fixedDeltaTime, 5);
        setter.enabled = false;
        Assert.Equal((0.5f, -1), (Time.timeScale, Application.targetFrameRate));
        Assert.Equal(0.01f, Time.fixedDeltaTime, 5);
    }

    [Fact]
    public void Turbo_PressesPushAndReleasesPopTheTimeScale_InOrder_OnlyWhileEnabled()
    {
        var turbo = Add<Turbo>();
        // The actions are assigned while the component is disabled, so enabling happens with both
        // references set.
        turbo.enabled = false;
        F(turbo, "turboAction").SetValue(turbo, InputActionReference.Create(new InputAction("turbo", binding: "<Keyboard>/t")));
        F(turbo, "slowmoAction").SetValue(turbo, InputActionReference.Create(new InputAction("slowmo", binding: "<Keyboard>/s")));
        turbo.enabled = true;
        var scales = new List<float>();
        // Each press pushes onto a stack and each release pops the top, whichever key it is. T
        // gives 5 and S gives 0.2; releasing T pops 0.2 back to 5, releasing S pops to 1, and T
        // again gives 5.
        foreach (var (key, down) in new[] { (Key.T, true), (Key.S, true), (Key.T, false), (Key.S, false), (Key.T, true) })
        {
            if (down) StandIn.KeyDown(key); else StandIn.KeyUp(key);
            StandIn.Step();
            scales.Add(Time.timeScale);
        }
        Assert.Equal(new[] { 5f, 0.2f, 5f, 1f, 5f }, scales);
        // Disabled while T is held: the scale from before the hold comes back, and S does nothing.
        turbo.enabled = false;
        Assert.Equal(1f, Time.timeScale);
        StandIn.KeyUp(Key.T);
        StandIn.KeyDown(Key.S);
        StandIn.Step();
        Assert.Equal(1f, Time.timeScale);
        Assert.DoesNotContain(StandIn.Logs, l => l.type == LogType.Exception);
    }
}

public class GroupC2SceneAndUiTests : GroupC2Test
{
    /// <summary>
    /// A full tap: one frame with the key down, one with it up.
    /// </summary>
    static void Press(Key key)
    {
        StandIn.KeyDown(key);
        StandIn.Step();
        StandIn.KeyUp(key);
        StandIn.Step();
    }

    /// <summary>
    /// Each load runs the registered builder, so builds counts loads. After R the old Prop is
    /// destroyed and a fresh one stands at the origin; Unity's == reports a destroyed object as
    /// null, hence the comparison rather than Assert.Null.
    /// </summary>
    [Fact]
    public void RestartScene_RKeyReloadsTheActiveScene()
    {
        int builds = 0;
        StandIn.RegisterScene("Main", () => { builds++; Add<RestartScene>(); new GameObject("Prop"); });
        StandIn.LoadScene("Main");
        var prop = GameObject.Find("Prop");
        prop.transform.position = Vector3.one;
        StandIn.Step();
        Press(Key.R);
        Assert.Equal(2, builds);
        Assert.True(prop == null);
        Assert.Equal(Vector3.zero, GameObject.Find("Prop").transform.position);
    }

    [Fact]
    public void CycleScenes_TabLoadsTheNextBuildScene_Wraps_AndSurvivesTheLoad()
    {
        // Scenes get build indices in registration order, A 0, B 1, C 2, so three Tabs give B1, C2
        // and, after wrapping, A0.
        foreach (string name in new[] { "A", "B", "C" })
            StandIn.RegisterScene(name, () => new GameObject("In " + name));
        StandIn.LoadScene("A");
        Add<CycleScenes>(); // only its DontDestroyOnLoad keeps Tab working after the first load
        StandIn.Step();
        var seen = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            Press(Key.Tab);
            Scene s = SceneManager.GetActiveScene();
            seen.Add(s.name + s.buildIndex);
            Assert.NotNull(GameObject.Find("In " + s.name));
        }
        Assert.Equal(new[] { "B1", "C2", "A0" }, seen);
        // Objects of a scene that was left are gone.
        Assert.Null(GameObject.Find("In B"));
    }

    /// <summary>
    /// 30 frames of 0.02 s pass one 0.5 s period and show 1 / 0.02 = 50. Five frames of 0.025 s
    /// bring no refresh, but the next twenty do, showing 1 / 0.025 = 40.
    /// </summary>
    [Fact]
    public void Stats_ShowsFpsFromTheFrameTime_RefreshedEachPeriod()
    {
        var stats = Add<Stats>();
        stats.updatePeriod = 0.5f;
        stats.text = new GameObject("Label", typeof(RectTransform)).AddComponent<Text>();
        StandIn.Run(30, 0.02f);
        Assert.Equal("FPS: " + (1f / 0.02f), stats.text.text);
        StandIn.Run(5, 0.025f);
        Assert.Equal("FPS: " + (1f / 0.02f), stats.text.text);
        StandIn.Run(20, 0.025f);
        Assert.Equal("FPS: " + (1f / 0.025f), stats.text.text);
    }

    /// <summary>
    /// The GraphicRaycaster lets the event system hit Images on the canvas with the mouse.
    /// </summary>
    static (EventSystem, Canvas) Ui()
    {
        var es = Add<EventSystem>();
        var canvas = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        return (es, canvas);
    }

    /// <summary>
    /// The Image gives the raycaster something to hit. x is measured from the canvas centre, which
    /// the tests address as (960, 540) on the 1920 × 1080 screen.
    /// </summary>
    static GameObject Button(Canvas canvas, string name, float x)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(canvas.transform, false);
        go.AddComponent<Image>();
        ((RectTransform)go.transform).anchoredPosition = new Vector2(x, 0f);
        return go;
    }

    /// <summary>
    /// Clicking empty space at (10, 10) clears the selection; within two frames ControllerRefocus
    /// selects First again.
    /// </summary>
    [Fact]
    public void ControllerRefocus_RestoresThePreviousSelectionWhenFocusIsLost()
    {
        var (es, canvas) = Ui();
        var first = Button(canvas, "First", 0f);
        Add<ControllerRefocus>();
        es.SetSelectedGameObject(first);
        StandIn.Step();
        StandIn.MousePosition = new Vector2(10f, 10f); // a press on empty space drops the selection
        StandIn.MouseButton(0, true);
        StandIn.Run(2);
        Assert.Same(first, es.currentSelectedGameObject);
    }

    /// <summary>
    /// Holding Up for 31 frames moves the scanner about halfway from 0 toward scannerMaxPosition.y
    /// = 1, and 60 more frames clamp it there. Holding Right for 61 frames at 90°/s spins the
    /// sculpture about 90°, and it stops on release.
    /// </summary>
    [Fact]
    public void CTScan_HoldingUiButtonsMovesTheScannerToItsLimit_AndSpinsTheSculpture()
    {
        var (_, canvas) = Ui();
        var ct = Add<CTScanController>();
        (ct.scanner, ct.sculpture, ct.rotateSpeed) = (Node("Scanner"), Node("Sculpture"), 90f);
        (ct.scannerMinPosition, ct.scannerMaxPosition) = (Vector3.down, Vector3.up);
        foreach (var (dir, x) in new[] { (CTScanController.PushDirection.Up, -200f), (CTScanController.PushDirection.Right, 200f) })
        {
            var button = Button(canvas, dir.ToString(), x).AddComponent<CTScanButton>();
            (button.controller, button.direction) = (ct, dir);
        }
        StandIn.MousePosition = new Vector2(960f - 200f, 540f);
        StandIn.MouseButton(0, true);
        StandIn.Run(31);
        Assert.InRange(ct.scanner.localPosition.y, 0.45f, 0.52f);
        StandIn.Run(60);
        Assert.Equal(1f, ct.scanner.localPosition.y, 5);
        StandIn.MouseButton(0, false);
        StandIn.MousePosition = new Vector2(960f + 200f, 540f);
        StandIn.Step();
        StandIn.MouseButton(0, true);
        StandIn.Run(61);
        StandIn.MouseButton(0, false);
        StandIn.Run(10);
        Assert.InRange(ct.sculpture.localEulerAngles.y, 88f, 92f);
    }

    /// <summary>
    /// No shots without Fire1. Held for 40 frames × 0.025 s = 1 s, it fires 10 times, one per 0.1
    /// s, and release stops it.
    /// </summary>
    [Fact]
    public void GunControl_FiresOncePerFireRateWhileFire1IsHeld()
    {
        var gun = Add<GunControl>();
        int shots = 0;
        gun.onFire.AddListener(() => shots++);
        StandIn.Run(10, 0.05f);
        Assert.Equal(0, shots);
        StandIn.SetButton("Fire1", true);
        StandIn.Run(40, 0.025f);
        Assert.Equal(10, shots);
        StandIn.SetButton("Fire1", false);
        StandIn.Run(20, 0.05f);
        Assert.Equal(10, shots);
    }

    /// <summary>
    /// The test never adds the LineRenderer; the object has one holding the two endpoints, with the
    /// width at both ends.
    /// </summary>
    [Fact]
    public void ConnectionLine_SpansStartToEndWithTheWidth()
    {
        var line = Add<ConnectionLine>();
        (line.start, line.end, line.width) = (Node("Start"), Node("End"), 0.25f);
        line.end.position = new Vector3(1f, 2f, 3f);
        StandIn.Step();
        var lr = line.GetComponent<LineRenderer>();
        Assert.Equal(new[] { Vector3.zero, new Vector3(1f, 2f, 3f) }, new[] { lr.GetPosition(0), lr.GetPosition(1) });
        Assert.Equal((2, 0.25f, 0.25f), (lr.positionCount, lr.startWidth, lr.endWidth));
    }
}

public class GroupC2HelperTests : GroupC2Test
{
    /// <summary>
    /// GunControl only hosts the timer. 20 frames of 0.02 s (0.4 s) fall short of 0.5 s, and ten
    /// more (0.6 s) fire it once.
    /// </summary>
    [Fact]
    public void Utility_TimeoutRunsAfterTheDelay_AndRandomPointsLieInOrOnTheirShapes()
    {
        int fired = 0;
        Utility.SetTimeout(Add<GunControl>(), () => fired++, 0.5f);
        StandIn.Run(20, 0.02f);
        Assert.Equal(0, fired);
        StandIn.Run(10, 0.02f);
        Assert.Equal(1, fired);

        // Centre (1, 2, 3) and size (2, 1, 1) give min (0, 1.5, 2.5) and max (2, 2.5, 3.5), so a
        // point on the bounds has one coordinate on one of those six planes.
        var bounds = new Bounds(new Vector3(1f, 2f, 3f), new Vector3(2f, 1f, 1f));
        for (int i = 0; i < 200; i++)
        {
            Assert.True(bounds.Contains(Utility.RandomPointInBounds(bounds)));
            Vector3 p = Utility.RandomPointOnBounds(bounds);
            Assert.True(bounds.Contains(p) && (p.x == 0f || p.x == 2f || p.y == 1.5f || p.y == 2.5f || p.z == 2.5f || p.z == 3.5f), p.ToString());
            // On the perimeter of (1,1)-(5,3): inside, and on an edge.
            Vector2 q = Utility.RandomPointOnRectPerimeter(new Rect(1f, 1f, 4f, 2f));
            // Enlarged by 0.001 on each side, so a point computed exactly on an edge is not lost
            // to float error.
            Assert.True(new Rect(0.999f, 0.999f, 4.002f, 2.002f).Contains(q), q.ToString());
            Assert.InRange(Mathf.Min(Mathf.Abs(q.x - 1f), Mathf.Abs(q.x - 5f), Mathf.Abs(q.y - 1f), Mathf.Abs(q.y - 3f)), 0f, 1e-4f);
        }
    }

    [Fact]
    public void Utility_UnionAndBoundingRect_VectorHelpers_DebugStrings()
    {
        // The union of the box from -1 to 1 and a unit box centred at x = 3 spans min (-1, -1, -1)
        // to max (3.5, 1, 1). The bounding rect of the three points starts at min x -2, min y 1
        // and is 5 by 3.
        Bounds u = Utility.UnionOfBounds(new[] { new Bounds(Vector3.zero, Vector3.one * 2f), new Bounds(new Vector3(3f, 0f, 0f), Vector3.one) });
        Assert.Equal((new Vector3(-1f, -1f, -1f), new Vector3(3.5f, 1f, 1f)), (u.min, u.max));
        Assert.Equal(new Rect(-2f, 1f, 5f, 3f), Utility.BoundingRect(new[] { new Vector2(-2f, 4f), new Vector2(3f, 1f), new Vector2(0f, 2f) }));
        // An empty point list throws InvalidOperationException rather than returning an empty
        // rect.
        Assert.Throws<InvalidOperationException>(() => Utility.BoundingRect(new Vector2[0]));
        // Division is per component, and 3 / 0 gives positive infinity.
        Assert.Equal(new Vector3(0.5f, 1f, float.PositiveInfinity), Call("VectorExtensions", "Divide", new Vector3(1f, 2f, 3f), new Vector3(2f, 2f, 0f)));

        Assert.Equal("{1, 2, 3}", DebugUtils.ToString(new[] { 1, 2, 3 }));
        Assert.Equal("{a:1, b:2}", DebugUtils.ToString(new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }));
        // A null dictionary value makes ToString throw NullReferenceException.
        Assert.Throws<NullReferenceException>(() => DebugUtils.ToString(new Dictionary<string, string> { ["a"] = null }));
    }

    [Fact]
    public void SerializableDictionaries_RoundTripThroughTheirArrays_FirstDuplicateWins()
    {
        // As loaded from a scene: a duplicate key keeps the first value, a null key is skipped; the arrays stay until a change.
        var loaded = new StringStringDictionary();
        F(loaded, "m_keys").SetValue(loaded, new[] { "a", "b", "a", null });
        F(loaded, "m_values").SetValue(loaded, new[] { "1", "2", "3", "4" });
        loaded.OnAfterDeserialize();
        Assert.Equal((2, "1"), (loaded.Count, loaded["a"]));
        loaded.OnBeforeSerialize();
        Assert.Equal(4, ((string[])F(loaded, "m_keys").GetValue(loaded)).Length);
        loaded.Remove("b");
        loaded.OnBeforeSerialize();
        // After Remove the arrays are rebuilt from the dictionary, so only a is left.
        Assert.Equal(new[] { "a" }, F(loaded, "m_keys").GetValue(loaded));

        // A round trip, with values kept in storage objects.
        var colors = new StringColorArrayDictionary { ["warm"] = new[] { Color.red, Color.yellow } };
        colors.OnBeforeSerialize();
        var colorsLoaded = new StringColorArrayDictionary();
        // Copies the serialized arrays into a new dictionary, as a scene load would, before
        // OnAfterDeserialize rebuilds it.
        foreach (string f in new[] { "m_keys", "m_values" }) F(colors, f).SetValue(colorsLoaded, F(colors, f).GetValue(colors));
        colorsLoaded.OnAfterDeserialize();
        Assert.Equal(new[] { Color.red, Color.yellow }, colorsLoaded["warm"]);

        var setLoaded = new StringHashSet();
        F(setLoaded, "m_keys").SetValue(setLoaded, new[] { "x", "y", "x", null });
        setLoaded.OnAfterDeserialize();
        // The set keeps one x and skips the null key.
        Assert.Equal(new[] { "x", "y" }, setLoaded.OrderBy(s => s));
    }
}
