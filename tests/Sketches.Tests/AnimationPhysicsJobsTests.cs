/*
 * Each test builds objects and components, runs frames through StandIn.Step or StandIn.Run, then
 * checks what the components left behind: animator IK goals, rig constraints, joints, body damping
 * and velocity, connection lines and the boxer's target transforms. GroupGTest supplies the shared
 * helpers. Node places a transform at a world position, Set writes private fields by reflection,
 * and Near compares vectors within a tolerance. Its Dispose checks the log after every test. The
 * boxer tests build two mirrored boxers inactive, wire their private fields, activate them and
 * take one frame before any assertion.
 */
using System.Linq;
using System.Reflection;
using torrirex.common;
using UnityEngine;
using UnityEngine.Animations.Rigging;
using Xunit;

namespace Sketches.Tests
{
    /// <summary>
    /// xUnit disposes each test class instance after its test method returns, so the log check runs
    /// once per test and fails it if any exception or error was logged at any point during that
    /// test.
    /// </summary>
    public abstract class GroupGTest : EngineTest, System.IDisposable
    {
        // No job may log an exception or error while it runs.
        public void Dispose() => Assert.DoesNotContain(StandIn.Logs, l => l.type == LogType.Exception || l.type == LogType.Error);

        /// <summary>
        /// Builds a named transform under parent (or at the root when parent is null) and puts it
        /// at a world position.
        /// </summary>
        protected static Transform Node(string name, Transform parent, Vector3 position)
        {
            var t = new GameObject(name).transform;
            // The parent is set before the position, so the position argument is always world
            // space. Passing false means the new object does not first carry its identity pose
            // into the parent's frame.
            t.SetParent(parent, false);
            t.position = position;
            return t;
        }

        /// <summary>
        /// Looks up only non-public instance fields declared on the target's runtime type. A
        /// misspelled name, or a private field of a base class, makes GetField return null, and
        /// SetValue then throws NullReferenceException.
        /// </summary>
        protected static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        /// <summary>
        /// Tolerance is a distance of 1e-3 between the vectors, and the message prints both so a
        /// failed frame can be read off directly.
        /// </summary>
        protected static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) <= 1e-3f, $"expected {expected}, got {actual}");
    }

    public class GroupGAnimationTests : GroupGTest
    {
        [Fact]
        public void PinFeet_LookAt_RandomOffset_FillTheAnimatorInItsIKPass()
        {
            // PinFeet, SetLookAtTarget and RandomOffset share one object and therefore one
            // Animator. A single frame must leave the IK goals, look-at and float parameter set
            // from their fields.
            var pin = Add<PinFeet>();
            var animator = pin.GetComponent<Animator>();
            pin.ikActive = true;
            // Foot nodes sit at the scene root, so their world positions are exactly the values
            // given here.
            pin.rightFootObj = Node("R", null, new Vector3(0.2f, 0f, 0.5f));
            pin.leftFootObj = Node("L", null, new Vector3(-0.2f, 0.1f, 0f));
            pin.rightFootObj.rotation = Quaternion.Euler(0f, 30f, 0f);
            var look = pin.gameObject.AddComponent<SetLookAtTarget>();
            look.target = Node("Face", null, new Vector3(0f, 1.6f, 2f));
            look.weight = 0.7f;
            var offset = pin.gameObject.AddComponent<RandomOffset>();
            offset.random = true;

            StandIn.Step();
            Near(pin.rightFootObj.position, animator.GetIKPosition(AvatarIKGoal.RightFoot));
            Near(pin.leftFootObj.position, animator.GetIKPosition(AvatarIKGoal.LeftFoot));
            Assert.Equal(1f, animator.GetIKRotationWeight(AvatarIKGoal.LeftFoot));
            // Rotations are compared through their forward vectors, so q and -q, which describe
            // the same 30-degree yaw, both pass.
            Near(pin.rightFootObj.rotation * Vector3.forward, animator.GetIKRotation(AvatarIKGoal.RightFoot) * Vector3.forward);
            Near(look.target.position, animator.GetLookAtPosition());
            // The last argument of Assert.Equal is decimal places, so 0.7 passes within rounding
            // at four digits.
            Assert.Equal(0.7f, animator.GetLookAtWeight(), 4);
            // The random value must be strictly positive and at most 1, and the animator's
            // "Offset" float must carry exactly that value.
            Assert.InRange(offset.val, 1e-6f, 1f);
            Assert.Equal(offset.val, animator.GetFloat("Offset"));

            // IK off gives the feet back to the animation; an inactive look-at keeps its last goal.
            pin.ikActive = false;
            look.isActive = false;
            look.target.position = Vector3.zero;
            StandIn.Step();
            Assert.Equal(0f, animator.GetIKPositionWeight(AvatarIKGoal.RightFoot));
            Assert.Equal(0f, animator.GetIKRotationWeight(AvatarIKGoal.LeftFoot));
            Near(new Vector3(0f, 1.6f, 2f), animator.GetLookAtPosition());
        }

        [Fact]
        public void SetRigIKTarget_BuildsTheRigOnce_FillsTheChain_WeightFollowsIsActive()
        {
            // The body stays inactive while bones and fields are set, so SetRigIKTarget is not
            // enabled until SetActive(true) with everything in place.
            var body = new GameObject("Humanoid");
            body.SetActive(false);
            var upper = Node("LeftUpperArm", Node("Hips", body.transform, Vector3.up), new Vector3(-0.2f, 1.4f, 0f));
            var lower = Node("LeftLowerArm", upper, new Vector3(-0.45f, 1.4f, 0f));
            var hand = Node("LeftHand", lower, new Vector3(-0.7f, 1.4f, 0f));
            var ik = body.AddComponent<SetRigIKTarget>();
            ik.goal = AvatarIKGoal.LeftHand;
            ik.positionTarget = Node("Grab", null, new Vector3(-0.5f, 1.2f, 0.3f));
            ik.positionHint = Node("Elbow", null, new Vector3(-0.4f, 1.2f, -0.5f));
            ik.hintWeight = 0.5f;
            ik.weight = 0.8f;
            body.SetActive(true);
            // EnsureSetup runs after activation. The checks below require one RigBuilder layer and
            // one constraint child, so a repeated setup must not add a second rig.
            ik.EnsureSetup();

            var rig = body.transform.Find("Rig IK Layer");
            Assert.Same(ik.rig, Assert.Single(body.GetComponent<RigBuilder>().layers).rig);
            Assert.Equal(1, rig.childCount);
            var data = rig.Find("Two Bone IK").GetComponent<TwoBoneIKConstraint>().data;
            Assert.Equal(new[] { upper, lower, hand, ik.positionTarget, ik.positionHint }, new[] { data.root, data.mid, data.tip, data.target, data.hint });
            // Without a rotation target the constraint takes only the position (weights 1 and 0),
            // and the hint weight is copied from hintWeight 0.5.
            Assert.Equal(new[] { 1f, 0f, 0.5f }, new[] { data.targetPositionWeight, data.targetRotationWeight, data.hintWeight });

            StandIn.Step();
            // While isActive is set, the rig weight follows ik.weight, 0.8. Clearing isActive
            // brings it to 0 by the next frame.
            Assert.Equal(0.8f, ik.rig.weight, 4);
            ik.isActive = false;
            StandIn.Step();
            Assert.Equal(0f, ik.rig.weight);

            // A separate rotation target: the constraint's target takes the grab's position and its rotation.
            ik.rotationTarget = Node("Palm", null, Vector3.zero);
            ik.rotationTarget.rotation = Quaternion.Euler(0f, 0f, 90f);
            // EnsureSetup is called again after adding the rotation target, and the constraint is
            // looked up afresh because its data is read after the frame.
            ik.EnsureSetup();
            StandIn.Step();
            data = rig.Find("Two Bone IK").GetComponent<TwoBoneIKConstraint>().data;
            Assert.Equal((ik.positionTarget.position, ik.rotationTarget.rotation, 1f), (data.target.position, data.target.rotation, data.targetRotationWeight));
        }

        [Fact]
        public void Sheep_IdlesThenWalksWobblingToAPointInRange_ThenStopsUpright()
        {
            // The component type name is used as declared.
            var sheep = Add<_20260101Sheep>();
            var home = new Vector3(2f, 1f, 0f);
            sheep.transform.position = home;
            sheep.idleInterval = 1f;
            sheep.moveSpeed = 2f;
            sheep.wobbleAngle = 8f;
            // Frames of 0.02 s run until the sheep leaves home, capped at 2 s of game time. While
            // idle, its rotation must stay identity.
            while (sheep.transform.position == home && Time.time < 2f)
            {
                Assert.Equal(Quaternion.identity, sheep.transform.localRotation);
                StandIn.Step(0.02f);
            }
            // Movement must begin between 1 s and 1.05 s, within about two frames after
            // idleInterval (1 s) runs out.
            Assert.InRange(Time.time, 1f, 1.05f);
            var wobble = sheep.GetComponent<StepWobble>();
            bool tilted = false;
            for (int i = 0; i < 150 && wobble.isAnimating; i++)
            {
                // DeltaAngle maps euler angles to -180..180, so a tilt to either side counts. For
                // example z = 352 gives DeltaAngle(0, 352) = -8, abs 8, matching wobbleAngle 8.
                tilted |= Mathf.Abs(Mathf.Abs(Mathf.DeltaAngle(0f, sheep.transform.localEulerAngles.z)) - 8f) < 0.01f;
                StandIn.Step(0.02f);
            }
            Assert.True(tilted && !wobble.isAnimating);
            Assert.True(Quaternion.Angle(Quaternion.identity, sheep.transform.localRotation) < 0.01f);
            Vector3 stop = sheep.transform.position;
            Assert.InRange(Vector3.Distance(stop, home), 0f, 3f);
            // Facing is mirrored through scale x: -1 after moving to larger x, +1 otherwise.
            Assert.Equal(stop.x > home.x ? -1f : 1f, sheep.transform.localScale.x);
            // 40 frames of 0.02 s are 0.8 s, shorter than the 1 s idleInterval, so the sheep must
            // stay exactly where it stopped.
            StandIn.Run(40, 0.02f);
            Assert.Equal(stop, sheep.transform.position);
        }
    }

    public class GroupGPhysicsTests : GroupGTest
    {
        [Fact]
        public void SoftBones_SpringsEveryOrderedPairWhenTheSceneStarts()
        {
            var bones = Add<SoftBones>();
            var start = new[] { Vector3.zero, Vector3.right, new Vector3(0f, 0f, 2f) };
            // Three bodies as children of SoftBones at (0,0,0), (1,0,0) and (0,0,2). Gravity is
            // off, so only the joints can move them.
            var bodies = start.Select(p => Node("Bone", bones.transform, p).gameObject.AddComponent<Rigidbody>()).ToArray();
            foreach (var b in bodies) b.useGravity = false;

            StandIn.Step(0.02f);
            for (int i = 0; i < 3; i++)
            {
                var springs = bodies[i].GetComponents<SpringJoint>();
                // With three bodies, each one gets a spring to each of the other two, six joints
                // in all.
                Assert.Equal(2, springs.Length);
                Assert.Equal(100f, bodies[i].linearDamping);
                foreach (var s in springs)
                {
                    int j = System.Array.IndexOf(bodies, s.connectedBody);
                    Assert.NotEqual(i, j);
                    // maxDistance is the starting distance minus 0.1. Bodies 0 and 1 give 1 - 0.1
                    // = 0.9, 0 and 2 give 1.9, and 1 and 2 give sqrt(5) - 0.1, about 2.136.
                    Assert.Equal(Vector3.Distance(start[i], start[j]) - 0.1f, s.maxDistance, 4);
                }
            }
            StandIn.Run(20, 0.02f);
            // Bodies 0 and 1 start exactly 1 apart, so 20 frames later the springs must have drawn
            // them closer.
            Assert.True(Vector3.Distance(bodies[0].position, bodies[1].position) < 1f);
        }

        [Fact]
        public void SkinnedBoneTracker_OnceBothHooksResolve_SpawnsTheBundleAndDisablesItself()
        {
            (Transform hand, Transform hook, Transform bone, SkinnedMeshRenderer skin) Ghost(float x)
            {
                // Each ghost is an Animator root holding a hand named "Is1", yawed 90 degrees,
                // with a "Hook" child. A separate "Animated" hierarchy holds a bone with the same
                // name, listed in the ghost skin's bones.
                var ghost = new GameObject("Ghost").AddComponent<Animator>().transform;
                var hand = Node("Is1", ghost, new Vector3(x, 1f, 0f));
                hand.rotation = Quaternion.Euler(0f, 90f, 0f);
                var bone = Node("Is1", Node("Animated", null, new Vector3(x, 0f, 3f)), new Vector3(x, 1.5f, 3f));
                var skin = Node("Body", ghost, Vector3.zero).gameObject.AddComponent<SkinnedMeshRenderer>();
                skin.bones = new[] { Node("Hips", null, Vector3.zero), bone };
                return (hand, Node("Hook", hand, new Vector3(x, 1.1f, 0.2f)), bone, skin);
            }
            var a = Ghost(0f);
            var b = Ghost(4f);
            // Ghost B's skin lists only its own hand. For two frames the tracker must stay enabled
            // and spawn no further ConnectionLine.
            b.skin.bones = new[] { b.hand }; // only the ghost hand itself: nothing to hook yet
            var line = Add<ConnectionLine>();
            line.start = line.end = line.transform;
            line.width = 0.2f;
            var tracker = line.gameObject.AddComponent<SkinnedBoneTracker>();
            tracker.targetLine = line;
            (tracker.ghostHandA, tracker.visualHookA, tracker.ghostHandB, tracker.visualHookB) = (a.hand, a.hook, b.hand, b.hook);

            StandIn.Run(2);
            Assert.True(tracker.enabled);
            Assert.Single(Object.FindObjectsByType<ConnectionLine>(FindObjectsSortMode.None));

            // Once B's skin lists the matching bone, three frames are enough for the tracker to
            // finish and disable itself. The Include search shows it is still a single tracker.
            b.skin.bones = new[] { b.bone };
            StandIn.Run(3);
            Assert.False(tracker.enabled);
            Assert.Single(Object.FindObjectsByType<SkinnedBoneTracker>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            Transform hookA = a.bone.Find("PhysHook_Is1"), hookB = b.bone.Find("PhysHook_Is1");
            // The hook offset from the hand is un-rotated by the hand's rotation and added at the
            // bone. Hand at (0,1,0) and hook at (0,1.1,0.2) give offset (0,0.1,0.2). The inverse
            // 90-degree yaw turns this into (-0.2,0.1,0), so the hook lands at (-0.2,1.6,3).
            Near(a.bone.position + Quaternion.Inverse(a.hand.rotation) * (a.hook.position - a.hand.position), hookA.position);
            var lines = Object.FindObjectsByType<ConnectionLine>(FindObjectsSortMode.None);
            // At least three lines with distinct start transforms. The loop below requires every
            // line, the original included, to run from under hookA to under hookB.
            Assert.Equal(3, lines.Select(l => l.start).Distinct().Count());
            foreach (var l in lines)
            {
                Assert.Same(hookA, l.start.parent);
                Assert.Same(hookB, l.end.parent);
                Assert.InRange(l.start.localPosition.magnitude, 0f, 0.05f);
                var lr = l.GetComponent<LineRenderer>();
                // The renderer's second point must sit at the line's end transform, and its end
                // width is the original line's width, 0.2.
                Near(l.end.position, lr.GetPosition(1));
                Assert.Equal(0.2f, lr.endWidth);
            }
        }

        [Fact]
        public void Buoyant_ForceAndDragGrowWithThePenetrationIntoTheSea()
        {
            // A 10-unit-tall box centred at y -5 puts the sea surface at y 0.
            var sea = Add<BoxCollider>("Sea");
            sea.size = new Vector3(100f, 10f, 100f);
            sea.transform.position = new Vector3(0f, -5f, 0f);
            var rb = Add<Rigidbody>("Buoy");
            rb.useGravity = false;
            rb.gameObject.AddComponent<CapsuleCollider>();
            rb.position = new Vector3(0f, 3f, 0f);
            var buoyant = rb.gameObject.AddComponent<Buoyant>();
            buoyant.sea = sea;
            buoyant.density = 2f;

            // At y 3 the capsule spans 2 to 4, clear of the sea, so damping stays at 0.5 and no
            // force is applied.
            StandIn.Run(3, 0.02f);
            Assert.Equal(0.5f, rb.linearDamping, 4);
            Assert.Equal(Vector3.zero, rb.linearVelocity);

            // Half of the 2-unit capsule under the surface: drag half way to fluidDrag, pushed up.
            rb.position = Vector3.zero;
            StandIn.Step(0.02f);
            Assert.Equal(2.75f, rb.linearDamping, 3);
            StandIn.Step(0.02f);
            float halfway = rb.linearVelocity.y;
            Assert.True(halfway > 0f);

            // Fully under the surface (spanning -4 to -2) from rest. The same two frames as the
            // half-submerged case must give a larger upward speed.
            rb.position = new Vector3(0f, -3f, 0f);
            rb.linearVelocity = Vector3.zero;
            StandIn.Run(2, 0.02f);
            Assert.Equal(5f, rb.linearDamping, 3);
            Assert.True(rb.linearVelocity.y > halfway);
        }
    }

    public class GroupGBoxerTests : GroupGTest
    {
        sealed class Boxer
        {
            public GameObject root;
            public BoxerController controller;
            public BoxerBrain brain;
            /// <summary>
            /// Finds a descendant by slash-separated path, as in "LeftUpperArm/Hand".
            /// </summary>
            public Transform this[string child] => root.transform.Find(child);
            public Rigidbody Body(string path) => this[path].GetComponent<Rigidbody>();
        }

        static Transform Floor(Vector3 top, string tag = "Floor")
        {
            var box = Add<BoxCollider>(tag);
            box.size = new Vector3(20f, 1f, 20f);
            // The 1-unit-thick box is centred half a unit below top, so its upper face is at top.
            box.transform.position = top - new Vector3(0f, 0.5f, 0f);
            box.gameObject.tag = tag;
            return box.transform;
        }

        // A boxer at z facing +z (f 1) or -z (f -1), built inactive and wired as a scene would be.
        static Boxer MakeBoxer(float z, float f)
        {
            var b = new Boxer { root = new GameObject("Boxer") };
            b.root.SetActive(false);
            b.controller = b.root.AddComponent<BoxerController>();
            (string field, float x, float y, float ahead)[] poses =
            {
                ("hipTarget", 0f, 1f, 0f), ("hipRest", 0f, 1f, 0f), ("hipLeftPunch", 0f, 1f, 0.1f), ("hipRightPunch", 0f, 1f, 0.1f),
                ("head", 0f, 1.6f, 0f), ("lookAtTarget", 0f, 1.6f, 1f), ("actualHipsRoot", 0f, 0.9f, 0f),
                ("leftHandTarget", -0.2f, 1.3f, 0.2f), ("leftHandRest", -0.2f, 1.3f, 0.2f), ("leftHandPunch", -0.1f, 1.4f, 0.6f),
                ("rightHandTarget", 0.2f, 1.3f, 0.2f), ("rightHandRest", 0.2f, 1.3f, 0.2f), ("rightHandPunch", 0.1f, 1.4f, 0.6f),
                ("leftFootTarget", -0.15f, 0f, 0f), ("rightFootTarget", 0.15f, 0f, 0f),
            };
            // Each pose becomes a node under the root at (x*f, y, z + ahead*f) and is written into
            // the controller's same-named private field. For f = -1 the table is mirrored: b's
            // leftHandPunch at z 0.8 lands at (0.1, 1.4, 0.2).
            foreach (var p in poses) Set(b.controller, p.field, Node(p.field, b.root.transform, new Vector3(p.x * f, p.y, z + p.ahead * f)));
            // The left arm is two bodies, the upper arm plus a hand at the hand target's position.
            // The right arm is a single body.
            var upper = Node("LeftUpperArm", b.root.transform, new Vector3(-0.2f * f, 1.4f, z)).gameObject.AddComponent<Rigidbody>();
            var hand = Node("Hand", upper.transform, b["leftHandTarget"].position).gameObject.AddComponent<Rigidbody>();
            var right = Node("RightArm", b.root.transform, b["rightHandTarget"].position).gameObject.AddComponent<Rigidbody>();
            var ragdoll = b.root.AddComponent<BoxerRagdoll>();
            Set(ragdoll, "leftArm", new[] { upper, hand });
            Set(ragdoll, "rightArm", new[] { right });
            Set(ragdoll, "leftHandTarget", b["leftHandTarget"]);
            Set(ragdoll, "rightHandTarget", b["rightHandTarget"]);
            b.brain = b.root.AddComponent<BoxerBrain>();
            return b;
        }

        static (Boxer a, Boxer b) TwoBoxers(bool ai)
        {
            Floor(Vector3.zero);
            // The boxers stand 0.8 apart face to face: a at z 0 looking to +z, b at z 0.8 looking
            // to -z.
            Boxer a = MakeBoxer(0f, 1f), b = MakeBoxer(0.8f, -1f);
            (a.brain.opponent, b.brain.opponent) = (b.controller, a.controller);
            a.brain.enableAI = b.brain.enableAI = ai;
            // b's debug controls are off. The roots are activated only after every field is wired,
            // and one frame is taken before the test body runs.
            b.brain.enableDebugControls = false;
            a.root.SetActive(true);
            b.root.SetActive(true);
            StandIn.Step(0.02f);
            return (a, b);
        }

        [Fact]
        public void KeyA_PunchesHandAndHipsOutAndBack_TheArmFollowsThenFallsBackToTheRagdoll()
        {
            var (a, b) = TwoBoxers(ai: false);
            Transform hand = a["leftHandTarget"], hips = a["hipTarget"];
            Rigidbody upper = a.Body("LeftUpperArm"), handBody = a.Body("LeftUpperArm/Hand");
            Vector3 rest = hand.position;
            StandIn.KeyDown(KeyCode.A);
            float closest = float.MaxValue, hipsOut = 0f;
            int followed = 0;
            for (int i = 0; i < 25; i++)
            {
                // Both left-arm bodies must switch kinematic together for the punch and back
                // together afterwards.
                bool punching = handBody.isKinematic;
                Assert.Equal(punching, upper.isKinematic);
                Vector3 before = hand.position;
                StandIn.Step(0.02f);
                closest = Mathf.Min(closest, Vector3.Distance(hand.position, b["head"].position));
                hipsOut = Mathf.Max(hipsOut, hips.position.z);
                // During a punch the hand body must be where the hand target was before the frame,
                // trailing the animated target by one step.
                if (punching) { Near(before, handBody.position); followed++; }
            }
            Assert.True(closest < 1e-3f && followed >= 10, $"closest {closest}, followed {followed}");
            // The hips' farthest z is 0.1, the hipLeftPunch offset, and the hand target must reach
            // b's head at (0,1.6,0.8).
            Assert.Equal(0.1f, hipsOut, 3);
            Near(rest, hand.position);
            Near(Vector3.up, hips.position);
            Assert.False(handBody.isKinematic);
            float y = upper.position.y;
            // With the punch over, the arm is no longer kinematic and must drop under gravity
            // within five frames.
            StandIn.Run(5, 0.02f);
            Assert.True(upper.position.y < y);
        }

        [Fact]
        public void OverlappingPunches_KeepEachArmKinematicUntilItsOwnPunchEnds()
        {
            var (a, _) = TwoBoxers(ai: false);
            Rigidbody left = a.Body("LeftUpperArm"), right = a.Body("RightArm");
            // Counted in frames from the first punch: left again at 3, right at 6. At frame 6 the
            // left arm is still held. At frame 20 the left arm is free while the right arm,
            // started later, is not. By frame 23 the right arm is free too.
            a.controller.PunchLeft();
            StandIn.Run(3, 0.02f);
            a.controller.PunchLeft();
            StandIn.Run(3, 0.02f);
            a.controller.PunchRight();
            Assert.True(left.isKinematic);
            StandIn.Run(14, 0.02f);
            Assert.True(!left.isKinematic && right.isKinematic);
            StandIn.Run(3, 0.02f);
            Assert.False(right.isKinematic);
        }

        [Fact]
        public void DebugClick_ArcsTheFootOntoTheFloor_AndTheHipsFollowTheFeet()
        {
            var (a, _) = TwoBoxers(ai: false);
            var cam = Add<Camera>();
            cam.gameObject.tag = "MainCamera";
            cam.transform.position = new Vector3(-0.1f, 5f, 0.3f);
            // Pitch 90 makes the camera look straight down. The checks expect the left foot to
            // land at (-0.1, 0, 0.3), directly under the camera's position.
            cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            StandIn.MousePosition = new Vector2(960f, 540f);
            StandIn.MouseButton(0, true);
            Transform left = a["leftFootTarget"], right = a["rightFootTarget"];
            float peak = 0f;
            for (int i = 0; i < 20; i++)
            {
                StandIn.Step(0.02f);
                peak = Mathf.Max(peak, left.position.y);
            }
            // The foot arcs up to between 0.28 and about 0.3 above the floor before landing.
            Assert.InRange(peak, 0.28f, 0.3001f);
            Near(new Vector3(-0.1f, 0f, 0.3f), left.position);
            Vector3 center = (left.position + right.position) * 0.5f;
            Near(center + new Vector3(0f, 0.9f, 0f), a["actualHipsRoot"].position);
            Near(center + Vector3.up, a["hipRest"].position);
            // The hips' rest pose faces perpendicular to the line between the feet.
            Assert.Equal(0f, Vector3.Dot(a["hipRest"].forward, right.position - left.position), 3);
        }

        [Fact]
        public void StepFoot_LandsOnTheFirstFloorTaggedHitThatIsNotItsOwn()
        {
            var (a, _) = TwoBoxers(ai: false);
            // A Floor-tagged platform with top 0.4, scaled to 1 by 1 around (0, 10.5), beyond the
            // main floor, which ends at z 10. A "Prop" box above it has top 0.8. The boxer's own
            // Floor-tagged box has top 1.2 and keeps its world pose when reparented.
            Floor(new Vector3(0f, 0.4f, 10.5f)).localScale = new Vector3(0.05f, 1f, 0.05f); // a raised platform
            Floor(new Vector3(0f, 0.8f, 10.5f), "Prop").localScale = new Vector3(0.05f, 1f, 0.05f);
            Floor(new Vector3(0f, 1.2f, 0f)).SetParent(a.root.transform, true); // the boxer's own collider
            a.controller.StepFoot(true, new Vector3(0.3f, 0f, 10.5f));
            a.controller.StepFoot(false, new Vector3(0.3f, 0f, 0.5f));
            StandIn.Run(20, 0.02f);
            // The left foot passes the higher Prop and lands on the 0.4 platform. The right foot
            // ignores the boxer's own box at 1.2 and lands on the main floor at 0.
            Near(new Vector3(0.3f, 0.4f, 10.5f), a["leftFootTarget"].position);
            Near(new Vector3(0.3f, 0f, 0.5f), a["rightFootTarget"].position);
            // x 30 is outside every floor (the main one spans -10 to 10), so the foot goes to the
            // given point, y -1 included.
            a.controller.StepFoot(true, new Vector3(30f, -1f, 0f)); // nothing below: the target as given
            StandIn.Run(20, 0.02f);
            Near(new Vector3(30f, -1f, 0f), a["leftFootTarget"].position);
        }

        [Fact]
        public void Brains_FaceEachOther_StepOntoTheFloorAndPunchOnTheirOwn()
        {
            var (a, b) = TwoBoxers(ai: true);
            // a's hips are turned 90 degrees away. After one frame they must face +z toward b, and
            // a's look target must sit on b's head.
            a["hipTarget"].rotation = Quaternion.Euler(0f, 90f, 0f);
            StandIn.Step();
            Near(Vector3.forward, a["hipTarget"].forward);
            Near(b["head"].position, a["lookAtTarget"].position);
            var feet = new[] { a, b }.SelectMany(x => new[] { x["leftFootTarget"], x["rightFootTarget"] }).ToArray();
            var start = feet.Select(f => f.position).ToArray();
            int punches = 0;
            bool wasOut = false;
            for (int i = 0; i < 360; i++)
            {
                StandIn.Step();
                // Feet that are not in a DOTween tween must rest on the floor at y 0 to four
                // decimals.
                foreach (var foot in feet.Where(f => !DG.Tweening.DOTween.IsTweening(f))) Assert.Equal(0f, foot.position.y, 4);
                bool isOut = new[] { a, b }.Any(x => Vector3.Distance(x["leftHandTarget"].position, x["leftHandRest"].position) > 0.2f);
                // A punch is counted on the frame a left hand target first moves more than 0.2
                // from its rest, not on every frame it stays out.
                if (isOut && !wasOut) punches++;
                wasOut = isOut;
            }
            Assert.True(feet.Where((f, i) => f.position != start[i]).Count() >= 3);
            Assert.True(punches >= 1);
        }

        [Fact]
        public void Brain_DisabledAndEnabledAgain_KeepsOneActionPerInterval()
        {
            var (a, b) = TwoBoxers(ai: true);
            b.brain.enableAI = false;
            (a.brain.punchRange, a.brain.minActionInterval, a.brain.maxActionInterval) = (0f, 1f, 1f); // a step each second
            // The brain is disabled for 10 frames and re-enabled. Steps are counted as rising
            // edges of any foot tween over 200 frames (4 s), so one per second allows 3 or 4
            // depending on phase.
            a.brain.enabled = false;
            StandIn.Run(10, 0.02f);
            a.brain.enabled = true;
            Transform[] feet = { a["leftFootTarget"], a["rightFootTarget"] };
            int steps = 0;
            bool wasStepping = false;
            for (int i = 0; i < 200; i++)
            {
                StandIn.Step(0.02f);
                bool stepping = feet.Any(f => DG.Tweening.DOTween.IsTweening(f));
                if (stepping && !wasStepping) steps++;
                wasStepping = stepping;
            }
            Assert.InRange(steps, 3, 4);
        }
    }
}
