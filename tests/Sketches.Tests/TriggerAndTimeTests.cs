/*
 * Drives the trigger, input, physics, audio, camera, accumulator and helper components through
 * simulated frames and counts how often each one's action fires. Each test wires listeners onto a
 * component's action, advances time with StandIn.Step or StandIn.Run, and asserts the counts or
 * state. The assertions read Run(n, dt) as n frames of dt seconds each. Presses are given to
 * StandIn before the frames that should see them. Tests where canRepeatInvoke is left unset expect
 * at most one firing.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Sketches.Tests
{
    public class GroupC1Tests : EngineTest
    {
        [Fact]
        public void InvokeOnEnable_FiresOnEnable_AndAgainOnlyWithRepeat()
        {
            // The object starts inactive so AddComponent does not run OnEnable before the
            // listeners are attached; the first SetActive(true) then fires both components.
            var go = new GameObject("Once");
            go.SetActive(false);
            var once = go.AddComponent<InvokeOnEnable>();
            var repeat = go.AddComponent<InvokeOnEnable>();
            repeat.canRepeatInvoke = true;
            int onceCount = 0, repeatCount = 0;
            once.action.AddListener(() => onceCount++);
            repeat.action.AddListener(() => repeatCount++);
            go.SetActive(true);
            StandIn.Step();
            Assert.Equal((1, 1), (onceCount, repeatCount));
            // Disabling and re-enabling the components re-runs OnEnable: only the repeat component
            // fires again, giving (1, 2).
            once.enabled = false; repeat.enabled = false;
            StandIn.Step();
            once.enabled = true; repeat.enabled = true;
            StandIn.Step();
            Assert.Equal((1, 2), (onceCount, repeatCount));
        }

        [Fact]
        public void InvokeOnKeypress_FiresOnTheFrameTheKeyGoesDown_NotWhileHeld()
        {
            var invoker = Add<InvokeOnKeypress>();
            invoker.key = Key.K;
            invoker.canRepeatInvoke = true;
            int count = 0;
            invoker.action.AddListener(() => count++);
            // A first idle frame comes before any press, so the K press is seen as a change from
            // up to down.
            StandIn.Step();
            StandIn.KeyDown(Key.J);
            // Pressing J must not count, because only Key.K is configured.
            StandIn.Run(2);
            Assert.Equal(0, count);
            StandIn.KeyDown(Key.K);
            // K stays held for five frames yet counts once: firing is tied to the down transition.
            StandIn.Run(5);
            Assert.Equal(1, count);
            // Releasing and pressing again is a new transition, so with repeat on it fires a
            // second time.
            StandIn.KeyUp(Key.K);
            StandIn.Step();
            StandIn.KeyDown(Key.K);
            StandIn.Step();
            Assert.Equal(2, count);
        }

        [Fact]
        public void InvokeOnTrigger_EnterAndExit_FireAsAMovingColliderCrossesTheTrigger()
        {
            var zone = new GameObject("Zone");
            var box = zone.AddComponent<BoxCollider>();
            box.isTrigger = true;
            var enter = zone.AddComponent<InvokeOnTriggerEnter>();
            var exit = zone.AddComponent<InvokeOnTriggerExit>();
            int entered = 0, exited = 0;
            enter.action.AddListener(() => entered++);
            exit.action.AddListener(() => exited++);

            var ball = new GameObject("Ball");
            ball.AddComponent<SphereCollider>().radius = 0.25f;
            ball.transform.position = new Vector3(-3f, 0f, 0f);
            var body = ball.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.linearVelocity = new Vector3(5f, 0f, 0f);

            // At 5 units/s, 20 frames of 0.02 s move the ball 2 units, from x = -3 to -1; its 0.25
            // radius reaches only -0.75, short of the box edge at -0.5.
            StandIn.Run(20, 0.02f);   // x = -1: still outside
            Assert.Equal((0, 0), (entered, exited));
            StandIn.Run(10, 0.02f);   // x = 0: inside the unit box
            Assert.Equal((1, 0), (entered, exited));
            // The ball is teleported out rather than moved by velocity, and the exit must still be
            // reported within three frames.
            ball.transform.position = new Vector3(0f, 5f, 0f); // moved by its transform
            body.linearVelocity = Vector3.zero;
            StandIn.Run(3, 0.02f);
            Assert.Equal((1, 1), (entered, exited));
        }

        [Fact]
        public void InvokeOnTriggerEnter2D_FiresWhenA2DColliderMovesIn()
        {
            var zone = new GameObject("Zone2D");
            zone.AddComponent<BoxCollider2D>().isTrigger = true;
            var enter = zone.AddComponent<InvokeOnTriggerEnter2D>();
            int entered = 0;
            enter.action.AddListener(() => entered++);
            var puck = new GameObject("Puck");
            puck.AddComponent<CircleCollider2D>();
            // The puck starts 3 units away; 30 moves of 0.1 bring it to the origin, and the count
            // must be exactly one despite many overlapping frames.
            puck.transform.position = new Vector3(3f, 0f, 0f);
            StandIn.Run(5, 0.02f);
            Assert.Equal(0, entered);
            for (int i = 0; i < 30; i++)
            {
                puck.transform.position += new Vector3(-0.1f, 0f, 0f);
                StandIn.Step(0.02f);
            }
            Assert.Equal(1, entered);
        }

        [Fact]
        public void InvokeOnAudioComplete_FiresAfterTheClipPlayedThrough()
        {
            var go = new GameObject("Speaker");
            var source = go.AddComponent<AudioSource>();
            source.playOnAwake = false;
            // 22050 samples at 44100 Hz give 0.5 s of audio.
            source.clip = AudioClip.Create("beep", 22050, 1, 44100, false); // 0.5 s
            var invoker = go.AddComponent<InvokeOnAudioComplete>();
            int count = 0;
            invoker.action.AddListener(() => count++);
            StandIn.Run(5, 0.05f);
            Assert.Equal(0, count);   // never played: nothing completes
            source.Play();
            // Eight frames of 0.05 s cover 0.4 s, still inside the clip, so nothing fires yet;
            // five more reach 0.65 s, past the end.
            StandIn.Run(8, 0.05f);
            Assert.True(source.isPlaying);
            Assert.Equal(0, count);
            StandIn.Run(5, 0.05f);
            Assert.False(source.isPlaying);
            Assert.Equal(1, count);
        }

        [Fact]
        public void InvokeOffscreen_FiresWhileTheTargetIsOutsideTheViewOrBehind()
        {
            // The target sits 10 units straight ahead of the camera at the origin, so it is in
            // view.
            var cam = Add<Camera>("Cam");
            var target = new GameObject("Target").transform;
            target.position = new Vector3(0f, 0f, 10f);
            var invoker = Add<InvokeOffscreen>();
            invoker.camera = cam;
            invoker.target = target;
            invoker.canRepeatInvoke = true;
            int count = 0;
            invoker.action.AddListener(() => count++);
            StandIn.Run(3);
            Assert.Equal(0, count);
            // At x = 30, z = 10 the target is far to the side of the view; with repeat on it fires
            // on each of the 3 frames.
            target.position = new Vector3(30f, 0f, 10f);
            StandIn.Run(3);
            Assert.Equal(3, count);
            // At z = -10 the target is behind the camera, which also counts as offscreen: 2 more
            // frames bring the count to 5.
            target.position = new Vector3(0f, 0f, -10f);
            StandIn.Run(2);
            Assert.Equal(5, count);
        }

        [Fact]
        public void SpaceBarAccumulator_HeldSecondsReachTheLimit_AndTheEventFires()
        {
            var go = new GameObject("Meter");
            var acc = go.AddComponent<Accumulator>();
            go.AddComponent<SpaceBarAccumulator>();
            var invoker = go.AddComponent<InvokeOnAccumulator>();
            invoker.limit = 0.5f;
            int count = 0;
            invoker.action.AddListener(() => count++);
            StandIn.Run(3, 0.1f);
            Assert.Equal(0f, acc.level);
            StandIn.KeyDown(Key.Space);
            // Holding space for four 0.1 s frames adds 0.4, below the 0.5 limit.
            StandIn.Run(4, 0.1f);
            Assert.Equal(0.4f, acc.level, 4);
            Assert.Equal(0, count);
            StandIn.KeyUp(Key.Space);
            // While space is up the level holds at 0.4 and does not decay.
            StandIn.Run(3, 0.1f);
            Assert.Equal(0.4f, acc.level, 4);
            StandIn.KeyDown(Key.Space);
            // Two more held frames take it to 0.6, crossing 0.5 once, so the event fires once.
            StandIn.Run(2, 0.1f);
            Assert.Equal(0.6f, acc.level, 4);
            Assert.Equal(1, count);
        }

        [Fact]
        public void ButtonAction_DisableComponent_ApplicationQuitter_DoTheirOneThing()
        {
            var go = new GameObject("Panel");
            var action = go.AddComponent<ButtonAction>();
            var freeze = go.AddComponent<FreezeScale>();
            var disabler = go.AddComponent<DisableComponent>();
            disabler.component = freeze;
            var quitter = go.AddComponent<ApplicationQuitter>();
            // Listeners run in the order added: the disable comes before the quit request.
            action.action.AddListener(disabler.Disable);
            action.action.AddListener(quitter.Quit);
            StandIn.Step();
            Assert.True(freeze.enabled);
            Assert.False(StandIn.QuitRequested);
            action.Do();
            Assert.False(freeze.enabled);
            // DisableComponent disables only the referenced component; the GameObject stays
            // active.
            Assert.True(go.activeSelf);
            Assert.True(StandIn.QuitRequested);
        }

        [Fact]
        public void FreezeScale_UndoesAScaleChangeMadeInUpdate()
        {
            var freeze = Add<FreezeScale>();
            freeze.transform.localScale = new Vector3(2f, 2f, 2f);
            var grower = freeze.gameObject.AddComponent<Grower>();
            // Grower multiplies the scale by 1.5 on each of 5 updates, which would give about
            // 15.19; FreezeScale must restore the original 2.
            StandIn.Run(5);
            Assert.Equal(5, grower.updates);
            Assert.Equal(new Vector3(2f, 2f, 2f), freeze.transform.localScale);
        }

        [Fact]
        public void TriggerRules_SolidPairsStaySilent_OnceOnlyWithoutRepeat_RepeatFiresEachEntry()
        {
            var solid = new GameObject("Solid");
            // This box is not a trigger, so a sphere overlapping it must not fire its
            // InvokeOnTriggerEnter.
            solid.AddComponent<BoxCollider>();
            int solidCount = 0;
            solid.AddComponent<InvokeOnTriggerEnter>().action.AddListener(() => solidCount++);
            var zone = new GameObject("Zone");
            zone.transform.position = new Vector3(10f, 0f, 0f);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            int once = 0, each = 0;
            zone.AddComponent<InvokeOnTriggerEnter>().action.AddListener(() => once++);
            var repeat = zone.AddComponent<InvokeOnTriggerEnter>();
            repeat.canRepeatInvoke = true;
            repeat.action.AddListener(() => each++);
            var ball = new GameObject("Ball");
            ball.AddComponent<SphereCollider>();
            // Each pass starts the ball at the origin, outside the zone at x = 10, then moves it
            // in, so each pass is a fresh entry: the once listener counts 1 and the repeat
            // listener 2.
            for (int pass = 0; pass < 2; pass++)
            {
                ball.transform.position = Vector3.zero;   // overlaps the solid box only
                StandIn.Run(2, 0.02f);
                ball.transform.position = new Vector3(10f, 0f, 0f);
                StandIn.Run(2, 0.02f);
            }
            Assert.Equal(0, solidCount);
            Assert.Equal((1, 2), (once, each));
        }

        [Fact]
        public void InvokeOnAudioComplete_LoopingNeverCompletes_AndAfterTheEndItKeepsFiringWithRepeat()
        {
            // 4410 samples at 44100 Hz give a 0.1 s clip.
            var clip = AudioClip.Create("tone", 4410, 1, 44100, false); // 0.1 s
            var loopGo = new GameObject("Loop");
            var looping = loopGo.AddComponent<AudioSource>();
            looping.loop = true;
            looping.clip = clip;
            looping.Play();
            int loopCount = 0;
            // This source loops and is never explicitly assigned to its invoker; a looping clip
            // never completes, so its count stays 0.
            loopGo.AddComponent<InvokeOnAudioComplete>().action.AddListener(() => loopCount++);

            var go = new GameObject("Once");
            var source = go.AddComponent<AudioSource>();
            var invoker = go.AddComponent<InvokeOnAudioComplete>();
            invoker.audioSource = source;
            invoker.canRepeatInvoke = true;
            int count = 0;
            invoker.action.AddListener(() => count++);
            source.clip = clip;
            source.Play();
            // 20 frames of 0.05 s cover 1.0 s while the clip ends after 0.1 s; with repeat on it
            // fires every later frame, and the range allows for which frame first sees the end.
            StandIn.Run(20, 0.05f);
            Assert.True(looping.isPlaying);
            Assert.Equal(0, loopCount);
            Assert.InRange(count, 16, 18);   // every frame from the one after the end
        }

        [Fact]
        public void SpaceBarAccumulator_CountsScaledSeconds_WhateverTheFrameRate()
        {
            var fast = Add<SpaceBarAccumulator>();
            var acc = fast.gameObject.AddComponent<Accumulator>();
            StandIn.Step();
            StandIn.KeyDown(Key.Space);
            // 60 frames at 1/120 s and 10 at 0.05 s each add 0.5 s of held time, totalling 1.0
            // regardless of frame length.
            StandIn.Run(60, 1f / 120f);
            StandIn.Run(10, 0.05f);
            Assert.Equal(1f, acc.level, 3);
            // With timeScale 0 the held key adds nothing, so the level counts scaled time.
            Time.timeScale = 0f;
            StandIn.Run(10, 0.05f);
            Assert.Equal(1f, acc.level, 3);
            // Adding -3 leaves -2, so Add does not clamp at zero.
            acc.Add(-3f);
            Assert.Equal(-2f, acc.level, 3);
        }

        /// <summary>
        /// Changes scale in every Update and counts its calls, so FreezeScale can be checked
        /// against a component that runs every frame.
        /// </summary>
        class Grower : MonoBehaviour
        {
            public int updates;
            void Update() { transform.localScale *= 1.5f; updates++; }
        }
    }
}
