/*
 * Unity tests for a group of camera and pointer controllers, each building its scene in code,
 * driving input and frames through StandIn, then checking transforms, UI positions, camera rects,
 * video render modes or cursor state. The worked numbers assume a 1920×1080 screen, with Centre as
 * its middle, and a default 60° vertical field of view on the cameras made by NewCamera. Each step
 * sets input before Run or Step and reads results only afterwards, so the order of calls inside a
 * test is part of what it checks. The helpers Set, NewCamera, CurvedStrip and Entry build the
 * fixtures that several tests share.
 */
using System.Collections.Generic;
using System.Reflection;
using torrirex.common;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Video;
using Xunit;
using Cursor = UnityEngine.Cursor;

namespace Sketches.Tests
{
    public class GroupDCameraJobs : EngineTest
    {
        static readonly Vector2 Centre = new Vector2(960f, 540f);

        /// <summary>
        /// Writes a field by reflection, public or not, on the runtime type; a misspelt name makes
        /// GetField return null and the test fails with a NullReferenceException rather than a
        /// silent pass.
        /// </summary>
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        static Camera NewCamera(string name, Vector3 position, Vector3 lookAt)
        {
            var cam = new GameObject(name).AddComponent<Camera>();
            cam.transform.position = position;
            // The rotation makes the camera's forward point from position toward lookAt, with
            // world up as its up hint.
            cam.transform.rotation = Quaternion.LookRotation(lookAt - position, Vector3.up);
            return cam;
        }

        [Fact]
        public void D1_CameraOrbit_PointerEdgeAndArrowKeysOrbitAtConstantRadius()
        {
            // The pointer starts at the middle so no edge band pushes during setup.
            StandIn.MousePosition = Centre;
            var target = new GameObject("Target").transform;
            target.position = new Vector3(1f, 2f, 3f);
            var orbit = Add<CameraOrbitController>();
            // The start offset is 10 units behind on z and 1 unit up; every later check compares
            // against that radius and height.
            orbit.transform.position = target.position + new Vector3(0f, 1f, -10f);
            orbit.SetTarget(target);

            // Right band (15 % of 1920 = 288 px): full push, 30°/s, for one second.
            StandIn.MousePosition = new Vector2(1800f, 540f);
            StandIn.Run(60);
            Vector3 offset = orbit.transform.position - target.position;
            Assert.Equal(30f, Vector3.Angle(new Vector3(0f, 0f, -10f), new Vector3(offset.x, 0f, offset.z)), 1);
            // Removing the 1 unit of height leaves the horizontal radius, which must stay 10 while
            // the angle changes.
            Assert.Equal(10f, new Vector3(offset.x, offset.y - 1f, offset.z).magnitude, 3);
            // The camera must still face the target after orbiting.
            Assert.Equal(0f, Vector3.Angle(orbit.transform.forward, -offset), 1);

            // The left arrow turns it back; the pointer outside the screen pushes nothing.
            StandIn.MousePosition = new Vector2(2500f, 540f);
            StandIn.KeyDown(Key.LeftArrow);
            // At 2500 px the pointer is past the 1920 px edge, so only the arrow key acts, and 60
            // frames undo the earlier 30°.
            StandIn.Run(60);
            offset = orbit.transform.position - target.position;
            Assert.Equal(0f, offset.x, 2);
            Assert.Equal(-10f, offset.z, 2);

            // No WASD here.
            StandIn.KeyUp(Key.LeftArrow);
            StandIn.KeyDown(Key.D);
            StandIn.Run(30);
            // D held for 30 frames must leave x at 0, because this controller ignores WASD.
            Assert.Equal(0f, (orbit.transform.position - target.position).x, 2);
        }

        /// <summary>A strip bent over a cylinder of radius r, axis along z through (0, -r, 0), facing out.</summary>
        static MeshCollider CurvedStrip(float r, int segments, float halfAngle)
        {
            // Each column i adds two vertices, at z = -2 and z = +2, so the strip is 4 units wide,
            // and its top at angle 0 sits on the origin.
            var verts = new List<Vector3>();
            var tris = new List<int>();
            for (int i = 0; i <= segments; i++)
            {
                float a = Mathf.Lerp(-halfAngle, halfAngle, (float)i / segments);
                var p = new Vector3(r * Mathf.Sin(a), r * Mathf.Cos(a) - r, 0f);
                verts.Add(p + new Vector3(0f, 0f, -2f));
                verts.Add(p + new Vector3(0f, 0f, 2f));
                if (i == 0) continue;
                // The quad between column i-1 (a0, a1) and column i (b0, b1) becomes two
                // triangles, so the first column adds vertices only.
                int a0 = 2 * i - 2, a1 = 2 * i - 1, b0 = 2 * i, b1 = 2 * i + 1;
                tris.AddRange(new[] { a0, a1, b0, b0, a1, b1 });
            }
            var mesh = new Mesh();
            mesh.SetVertices(verts);
            mesh.SetTriangles(tris, 0);
            var collider = new GameObject("Surface").AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
            return collider;
        }

        [Fact]
        public void D2_SurfaceHover_FindsHoversAndFollowsTheCurve_StopsWhenSurfaceDisabled()
        {
            StandIn.MousePosition = Centre;
            // Radius 5 with a half angle of 1.2 rad gives a strip well wider than the 0.4 rad the
            // test later travels.
            var surface = CurvedStrip(5f, 61, 1.2f);
            var hover = Add<SurfaceHoverCameraController>();
            hover.transform.position = new Vector3(0f, 4f, 0f);
            // Pitch 90° points the camera straight down at the surface.
            hover.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            hover.SetSurface(surface);
            Assert.True(hover.IsTracking);

            StandIn.Run(120);
            // After two seconds it must have settled one unit above the top of the surface.
            Assert.Equal(0f, Vector3.Distance(new Vector3(0f, 1f, 0f), hover.transform.position), 2);

            // D for two seconds: two units of arc to the right (0.4 rad), then settle.
            StandIn.KeyDown(Key.D);
            StandIn.Run(120);
            StandIn.KeyUp(Key.D);
            StandIn.Run(120);
            Vector3 fromAxis = hover.transform.position - new Vector3(0f, -5f, 0f);
            // Radius 5 plus the one-unit hover height gives 6 from the axis, and 2 units of arc
            // over radius 5 gives 0.4 rad.
            Assert.Equal(6f, fromAxis.magnitude, 1);
            Assert.Equal(0.4f, Mathf.Atan2(fromAxis.x, fromAxis.y), 1);
            // The camera must face the cylinder axis, within 3°.
            Assert.True(Vector3.Angle(hover.transform.forward, -fromAxis) < 3f);

            // The bottom band of the view pushes too (graded: half-way into the band is half speed).
            StandIn.MousePosition = new Vector2(960f, 0.075f * 1080f);
            StandIn.Run(60);
            // 81 px is half-way into a 162 px band (15 % of 1080), so the strip expects between
            // 0.35 and 0.5 units of travel toward -z in one second.
            Assert.InRange(hover.transform.position.z, -0.5f, -0.35f);
            StandIn.MousePosition = Centre;

            // With the collider disabled, tracking must stop and the position must stay where it
            // was even though D is held.
            surface.enabled = false;
            Vector3 held = hover.transform.position;
            StandIn.KeyDown(Key.D);
            StandIn.Run(30);
            Assert.False(hover.IsTracking);
            Assert.Equal(held, hover.transform.position);
        }

        [Fact]
        public void D3_Flatgame_PointerNearEdgeAndKeysPanTheContentOpposite()
        {
            StandIn.MousePosition = Centre;
            var flat = Add<FlatgameController>();
            var content = (RectTransform)flat.transform;
            StandIn.Run(10);
            // With the pointer centred, ten frames must leave the content unmoved.
            Assert.Equal(Vector2.zero, content.anchoredPosition);

            // 20 px from the right edge of a 40 px band: half strength, 400 units/s.
            StandIn.MousePosition = new Vector2(1900f, 540f);
            // 50 steps of 0.02 s is one second, so 400 units of travel means half of an 800
            // units/s full speed.
            StandIn.Run(50, 0.02f);
            Assert.Equal(new Vector2(-400f, 0f), content.anchoredPosition);

            // Past the top-right corner (outside counts here): full strength toward it from the centre.
            StandIn.MousePosition = Centre + new Vector2(1500f, 1500f);
            StandIn.Run(50, 0.02f);
            // The direction from the centre to the pointer is (1500, 1500), normalised to 0.7071
            // on each axis; at 800 units/s for one second that adds -565.7 to x and to y.
            Assert.Equal(-400f - 800f * 0.7071f, content.anchoredPosition.x, 0);
            Assert.Equal(-800f * 0.7071f, content.anchoredPosition.y, 0);

            // W and the up arrow together still pan at full speed only.
            StandIn.MousePosition = Centre;
            Vector2 before = content.anchoredPosition;
            StandIn.KeyDown(Key.W);
            StandIn.KeyDown(Key.UpArrow);
            // 25 steps of 0.02 s is half a second, so 400 units means one full speed of 800 and
            // not the two keys added together.
            StandIn.Run(25, 0.02f);
            Assert.Equal(before.y - 400f, content.anchoredPosition.y, 1);
        }

        [Fact]
        public void D3_Flatgame_InsideASubscene_ReadsThePointerThroughItsDisplay()
        {
            NewCamera("Main", new Vector3(0f, 0f, -10f), Vector3.zero).tag = "MainCamera";
            var sub = new GameObject("Sub").AddComponent<Subscene>();
            var subCam = new GameObject("SubCam").AddComponent<SubsceneCamera>();
            subCam.transform.SetParent(sub.transform, false);
            subCam.AutoRenderTextureSize = new Vector2Int(200, 100);
            var displayObject = new GameObject("Display");
            // The object is inactive while the component is added, so its Awake and OnEnable run
            // only on SetActive(true), after SourceCamera is assigned.
            displayObject.SetActive(false);
            displayObject.transform.localScale = new Vector3(4f, 2f, 1f);
            displayObject.AddComponent<SubsceneQuadDisplay>().SourceCamera = subCam;
            displayObject.SetActive(true);
            var content = new GameObject("Content");
            content.transform.SetParent(sub.transform, false);
            // The FlatgameController sits inside the subscene, so its pointer should come through
            // the display rather than from the raw screen.
            var rt = (RectTransform)content.AddComponent<FlatgameController>().transform;

            // Mid-screen, but 5 px from the right of the 200×100 subscene view: pans left at 0.875 strength.
            float halfW = 10f * Mathf.Tan(30f * Mathf.Deg2Rad) * 16f / 9f;
            // World x 1.9 is 0.1 from the right edge of the 4-unit-wide display, which is 2.5 % of
            // 200 px, or 5 px; in a 40 px band that is 1 − 5/40 = 0.875, and 0.875 · 800 for one
            // second gives -700.
            StandIn.MousePosition = new Vector2(960f + 1.9f / halfW * 960f, 540f);
            StandIn.Run(50, 0.02f);
            Assert.Equal(-700f, rt.anchoredPosition.x, 0);

            // The screen's own right band is not the subscene's.
            StandIn.MousePosition = new Vector2(1900f, 540f);
            // At 1900 px the pointer's world x is about 10.2, far past the display, so the content
            // must stay at -700.
            StandIn.Run(10, 0.02f);
            Assert.Equal(-700f, rt.anchoredPosition.x, 0);
        }

        [Fact]
        public void D4_YawLook_KeysAndMouseXChangeOnlyYaw_Clamped_LocksCursor()
        {
            var look = Add<Sketches.YawLookController>();
            // Cursor locking is off unless this field is set, so it is switched on before the
            // first frame.
            Set(look, "lockCursorWhileMouseLook", true);
            look.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
            StandIn.Step();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

            StandIn.KeyDown(KeyCode.RightArrow);
            StandIn.Run(60);
            StandIn.KeyUp(KeyCode.RightArrow);
            // 60 frames of the right arrow reach a yaw of 60°, while the 10° pitch set above must
            // not change.
            Assert.Equal(60f, look.transform.localEulerAngles.y, 1);
            Assert.Equal(10f, look.transform.localEulerAngles.x, 2);

            // Mouse X 5 → 5·10·0.12 = 6° a frame, stopped at 85.
            StandIn.SetAxis("Mouse X", 5f);
            StandIn.Run(3);
            Assert.Equal(78f, look.transform.localEulerAngles.y, 1);
            StandIn.Run(10);
            // Ten more frames would pass 138°, so a yaw of exactly 85 shows the clamp.
            Assert.Equal(85f, look.transform.localEulerAngles.y, 1);
            Assert.Equal(10f, look.transform.localEulerAngles.x, 2);
        }

        static CycleCameras.KeyForCamera Entry(string key, Camera cam)
        {
            // The VideoPlayer is the probe: the chosen camera's player is expected in
            // RenderTexture mode and the others in APIOnly.
            cam.gameObject.AddComponent<VideoPlayer>();
            // An empty boost array leaves the loss unchanged until a test assigns regions.
            return new CycleCameras.KeyForCamera { key = key, camera = cam, boostRegions = new CycleCameras.BoostRegion[0] };
        }

        [Fact]
        public void D5_CycleCameras_PicksLowestLossCameraThatSeesTarget_BoostRegionsAndDebugKeys()
        {
            var target = new GameObject("Target").transform;
            var far = NewCamera("Far", new Vector3(0f, 0f, -5f), Vector3.zero);
            // Near sits at x = 1.7 looking along +x, away from the target at the origin.
            var near = NewCamera("Near", new Vector3(1.7f, 0f, 0f), new Vector3(5f, 0f, 0f));
            var cycle = Add<CycleCameras>();
            cycle.target = target;
            cycle.cameras = new List<CycleCameras.KeyForCamera> { Entry("1", far), Entry("leftArrow", near) };
            VideoPlayer Video(Camera c) => c.GetComponent<VideoPlayer>();

            // Near looks away: only Far sees the target.
            StandIn.Run(2);
            // The cycling object takes on the chosen camera's pose, here its position.
            Assert.Equal(far.transform.position, cycle.transform.position);
            Assert.Equal(VideoRenderMode.RenderTexture, Video(far).renderMode);
            Assert.Equal(VideoRenderMode.APIOnly, Video(near).renderMode);

            // Near turns to the target: loss 0.7 + 1/1.7 + 2/1.7 = 2.46 beats Far's 4.6 / 1.2 = 3.8.
            near.transform.rotation = Quaternion.LookRotation(-near.transform.position);
            StandIn.Step();
            Assert.Equal(near.transform.rotation, cycle.transform.rotation);
            Assert.Equal(VideoRenderMode.APIOnly, Video(far).renderMode);

            // A boost region around the target (factor 0.1) brings Far back; outside it, it does not count.
            var region = new GameObject("Region").AddComponent<BoxCollider>();
            region.size = new Vector3(2f, 2f, 2f);
            cycle.cameras[0].boostRegions = new[] { new CycleCameras.BoostRegion { collider = region, factor = 0.1f } };
            // At y = 5 the 2-unit box does not contain the target at the origin, so Near must stay
            // chosen.
            region.transform.position = new Vector3(0f, 5f, 0f);
            StandIn.Step();
            Assert.Equal(VideoRenderMode.RenderTexture, Video(near).renderMode);
            region.transform.position = Vector3.zero;
            StandIn.Step();
            // Once the box surrounds the target, the 0.1 factor lets Far win again.
            Assert.Equal(VideoRenderMode.RenderTexture, Video(far).renderMode);

            // Debug mode: the keys named in the list switch, whatever the loss.
            cycle.debug = true;
            // The entry keys "leftArrow" and "1" match Key.LeftArrow and Key.Digit1; in debug mode
            // each press picks its camera even though Far has the lower loss.
            StandIn.KeyDown(Key.LeftArrow);
            StandIn.Step();
            Assert.Equal(VideoRenderMode.RenderTexture, Video(near).renderMode);
            StandIn.KeyUp(Key.LeftArrow);
            StandIn.KeyDown(Key.Digit1);
            StandIn.Step();
            Assert.Equal(VideoRenderMode.RenderTexture, Video(far).renderMode);
        }

        [Fact]
        public void D6_ForceAspect_LetterboxesAndPillarboxes_WhenTheScreenChanges()
        {
            var cam = Add<Camera>();
            cam.gameObject.AddComponent<ForceAspect>();
            // Runs one frame and then compares the rect as a four-component vector within 1e-4,
            // putting the actual rect in the failure message.
            void Expect(float x, float y, float w, float h)
            {
                StandIn.Step();
                Rect r = cam.rect;
                Assert.True((new Vector4(x, y, w, h) - new Vector4(r.x, r.y, r.width, r.height)).magnitude < 1e-4f, r.ToString());
            }
            Expect(0f, 0f, 1f, 1f);
            StandIn.SetScreenSize(1600, 1200);
            // On a 4:3 screen a 16:9 image is 1600·9/16 = 900 px tall, so 900/1200 = 0.75 of the
            // height, with 0.125 bars above and below.
            Expect(0f, 0.125f, 1f, 0.75f);
            StandIn.SetScreenSize(2560, 1080);
            // At 2560×1080 the image is 1080·16/9 = 1920 px wide, or 0.75 of the width, with 0.125
            // bars on each side.
            Expect(0.125f, 0f, 0.75f, 1f);
        }

        [Fact]
        public void D7_QuantizeCamera_SnapsXYToThePixelGridOfTheOrthographicSize()
        {
            var quantize = Add<QuantizeCamera>();
            var cam = quantize.GetComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = 5.4f;
            quantize.transform.position = new Vector3(0.1234f, -0.5678f, -10.123f);
            StandIn.Step();
            // 10.8 units over 1080 px: a 0.01 grid.
            Assert.Equal(0.12f, quantize.transform.position.x, 5);
            // Each axis snaps to the nearest grid step, so -0.5678 becomes -0.57, while z is left
            // exactly as it was.
            Assert.Equal(-0.57f, quantize.transform.position.y, 5);
            Assert.Equal(-10.123f, quantize.transform.position.z, 5);
        }

        [Fact]
        public void D8_CursorSettings_AppliesAtStartAndOnEachClick()
        {
            Add<CursorSettings>();
            StandIn.Step();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);

            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // Without a click, one more frame must not lock the cursor again.
            StandIn.Step();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            StandIn.MouseButton(0, true);
            // Pressing the left button reapplies both lock and hidden cursor.
            StandIn.Step();
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void D9_ScreenPositionConstraint_FollowsTheSourcesScreenPoint()
        {
            var cam = NewCamera("Main", new Vector3(0f, 0f, -10f), Vector3.zero);
            cam.tag = "MainCamera";
            var source = new GameObject("Source").transform;
            source.position = new Vector3(1f, 0.5f, 0f);
            var constraint = Add<ScreenPositionConstraint>();
            constraint.source = source;
            constraint.offset = new Vector2(3.3f, -2.2f);
            constraint.roundToInteger = true;
            constraint.isActive = true;
            var rt = (RectTransform)constraint.transform;
            // The camera is resolved from the MainCamera tag before any frame runs.
            Assert.Same(cam, constraint.camera);

            StandIn.Step();
            float halfH = 10f * Mathf.Tan(30f * Mathf.Deg2Rad), halfW = halfH * 16f / 9f;
            // x is 0.5 + 0.5/10.264 of 1920 plus 3.3, about 1056.8, which rounds to 1057; y is 0.5
            // + 0.25/5.774 of 1080 minus 2.2, about 584.6, which rounds to 585; the offset is
            // applied before rounding.
            var expected = new Vector2(Mathf.Round((0.5f + 0.5f / halfW) * 1920f + 3.3f), Mathf.Round((0.5f + 0.25f / halfH) * 1080f - 2.2f));
            Assert.Equal(expected, rt.anchoredPosition);

        }
    }
}
