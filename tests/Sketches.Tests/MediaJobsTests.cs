/*
 * Drives the video, tween and audio components through simulated frames and checks their state
 * afterwards. StandIn.Step(dt) advances one frame of dt seconds and StandIn.Run(n, dt) advances n
 * such frames, which the Time.time check in the SetVideoFrame fact confirms (0.25 + 0.5 + 1 + 0.75
 * + 9 = 11.5 s). The video facts follow a VideoManager from preparing while detached to playing
 * under its parent again. They then show how Sequencer waits for every preparable of a fragment
 * before showing it. The second class covers time-freezing frame changes, rotating audio sources,
 * recoil kicks and sprite timing.
 */
using System.IO;
using System.Linq;
using DG.Tweening;
using Pixelplacement;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Sketches.Tests
{
    /// <summary>
    /// Facts for VideoManager, Sequencer, SetVideoFrame and the components that read a
    /// VideoPlayer's state.
    /// </summary>
    public class GroupFVideoTests : EngineTest
    {
        /// <summary>
        /// Builds an object holding a VideoPlayer with a clip of the given length at 30 frames per
        /// second, plus a VideoManager. Its videoName is the object name with ".mp4" appended,
        /// which the URL assertions depend on. A null parent leaves the object at the scene root.
        /// </summary>
        static VideoManager Video(string name, Transform parent, double length = 4.0)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent);
            go.AddComponent<VideoPlayer>().clip = new VideoClip(length, 30.0);
            var manager = go.AddComponent<VideoManager>();
            manager.videoName = name + ".mp4";
            return manager;
        }

        [Fact]
        public void VideoManager_DetachesAndHidesWhilePreparing_ThenRestoresAndPlaysOnce()
        {
            var parent = new GameObject("Screen").transform;
            var manager = Video("intro", parent);
            var rend = manager.gameObject.AddComponent<MeshRenderer>();
            var vp = manager.GetComponent<VideoPlayer>();

            // After one 0.1 s frame the player is still unprepared, yet the manager has already
            // left its parent, hidden the renderer and built the URL from streamingAssetsPath.
            StandIn.Step(0.1f);
            Assert.Null(manager.transform.parent);
            Assert.False(rend.enabled);
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "intro.mp4"), vp.url);
            Assert.False(vp.isPrepared);

            // By 0.3 s preparation is done, and the manager has gone back under the same parent,
            // shown the renderer again and started playback.
            StandIn.Run(2, 0.1f);
            Assert.Same(parent, manager.transform.parent);
            Assert.True(rend.enabled);
            Assert.True(vp.isPlaying);
            // Five 0.1 s frames after playback began give 0.5 s of video time.
            StandIn.Run(5, 0.1f);
            Assert.Equal(0.5, vp.time, 3);

            // Once paused by hand, the player stays paused, so the manager starts playback only
            // once.
            vp.Pause();
            StandIn.Run(3, 0.1f);
            Assert.False(vp.isPlaying);
        }

        [Fact]
        public void VideoManager_AnUnexpectedUnprepareIsPreparedAgainAndReported()
        {
            var manager = Video("loop", null);
            var vp = manager.GetComponent<VideoPlayer>();
            int prepared = 0;
            // The first Prepare adds 1 when the player is ready. The second adds 100 and starts no
            // second preparation, so three frames give 101.
            manager.Prepare(() => prepared++);
            manager.Prepare(() => prepared += 100);   // a later call prepares nothing, but is answered
            StandIn.Run(3);
            Assert.Equal(101, prepared);
            Assert.True(vp.isPlaying);

            // Stopping unprepares the player. The manager warns with the video name and prepares
            // again, and the first callback runs once more, so the count goes from 101 to 102
            // rather than to 202.
            vp.Stop();
            StandIn.Run(3);
            Assert.Contains(StandIn.Logs, l => l.type == LogType.Warning && l.message == "loop had to do an unexpected Prepare()");
            Assert.True(vp.isPrepared);
            Assert.Equal(102, prepared);   // the later call's answer came once only
        }

        [Fact]
        public void Sequencer_PreparesEveryVideo_SolosAfterLoadDelay_WrapsAndRestarts()
        {
            var sequencer = Add<Sequencer>();
            var root = new GameObject("Frames").transform;
            var empty = new GameObject("Empty").AddComponent<Fragment>();
            empty.transform.SetParent(root);
            var videos = new GameObject("Videos");
            videos.transform.SetParent(root);
            videos.SetActive(false);
            var film = videos.AddComponent<Fragment>();
            var a = Video("a", videos.transform);
            var b = Video("b", videos.transform);
            film.preparables = new Preparable[] { a, b };
            sequencer.fragments = new Fragment[] { empty, film };
            // Starting on index 1 makes the film fragment, with its two inactive preparables, the
            // first one to load.
            sequencer.currentIndex = 1;
            sequencer.loadDelay = 0.5f;
            int loads = 0;
            sequencer.onLoadFragment.AddListener(() => loads++);

            StandIn.Step(0.1f);
            Assert.Null(a.transform.parent);   // detached to root, so it prepares though its frame is hidden
            Assert.Null(b.transform.parent);
            // Both videos are ready by 0.6 s, but with loadDelay 0.5 the load event has still not
            // fired and the fragment is still hidden.
            StandIn.Run(5, 0.1f);
            Assert.True(a.GetComponent<VideoPlayer>().isPrepared && b.GetComponent<VideoPlayer>().isPrepared);
            Assert.Equal(0, loads);
            Assert.False(videos.activeSelf);

            // By 0.8 s the load event has fired once.
            StandIn.Run(2, 0.1f);
            Assert.Equal(1, loads);
            Assert.True(videos.activeSelf);
            // Showing the film fragment hides its sibling.
            Assert.False(empty.gameObject.activeSelf);
            // One frame after loading, each video is back under its frame and playing.
            StandIn.Step(0.1f);
            Assert.Same(videos.transform, a.transform.parent);
            Assert.True(a.GetComponent<VideoPlayer>().isPlaying);

            // Next from the last index wraps to 0.
            sequencer.Next();
            Assert.Equal(0, sequencer.currentIndex);
            StandIn.Run(6, 0.1f);
            Assert.Equal(2, loads);
            Assert.True(empty.gameObject.activeSelf);
            Assert.False(videos.activeSelf);

            // Back to the prepared videos: they answer at once, and the fragment is soloed again.
            sequencer.Next();
            StandIn.Run(6, 0.1f);
            Assert.Equal((1, 3), (sequencer.currentIndex, loads));
            Assert.True(videos.activeSelf);
            Assert.False(empty.gameObject.activeSelf);

            StandIn.RegisterScene("_Main", () => new GameObject("MainMarker"));
            // "_Main" was registered to create a marker object, so finding that marker proves the
            // scene loaded. The sequencer is then destroyed, and Unity's overloaded == reports a
            // destroyed object as null, which Assert.Null would not see.
            sequencer.RestartGame();
            StandIn.Step();
            Assert.NotNull(GameObject.Find("MainMarker"));
            Assert.True(sequencer == null);
        }

        [Fact]
        public void SetVideoFrame_SeeksOncePrepared_Pauses_AndAutoSeeksByTimeLooping()
        {
            var vp = Add<VideoPlayer>();
            // With playOnAwake off, only the setter makes the player prepare and play.
            vp.playOnAwake = false;
            vp.clip = new VideoClip(10.0, 30.0);
            var setter = vp.gameObject.AddComponent<SetVideoFrame>();
            setter.video = vp;
            setter.frame = 90;

            // At 0.25 s the player is not prepared, so the seek to frame 90 has not happened yet.
            StandIn.Step(0.25f);
            Assert.False(vp.isPrepared);
            Assert.Equal(0, vp.frame);
            StandIn.Run(2, 0.25f);
            Assert.Equal(90, vp.frame);
            // Frame 90 at 30 fps is 3 s, and four 0.25 s frames carry it to 4 s.
            StandIn.Run(4, 0.25f);
            Assert.Equal(4.0, vp.time, 3);   // played on from the seek

            // With pause set, the setter stops the player and seeks it to the new frame.
            setter.pause = true;
            setter.frame = 30;
            StandIn.Run(3, 0.25f);
            Assert.False(vp.isPlaying);
            Assert.Equal(30, vp.frame);

            setter.auto = true;
            // Thirty-six 0.25 s frames bring Time.time from 2.5 s to 11.5 s, and auto mode seeks
            // by that time.
            StandIn.Run(36, 0.25f);
            Assert.Equal(11.5f, Time.time, 3);
            Assert.Equal(45, vp.frame);   // 11.5 s wraps to 1.5 s of the 10 s clip
        }

        [Fact]
        public void StreamingVideo_LinkToVideo_DisplayFrame_ShowUrlObjectAndClock()
        {
            var go = new GameObject("Stream");
            // The object stays inactive while every component is set up, so their enable logic
            // runs only at activation.
            go.SetActive(false);
            var stream = go.AddComponent<StreamingVideo>();
            stream.filename = "city.mp4";
            var vp = go.GetComponent<VideoPlayer>();
            vp.clip = new VideoClip(10.0, 24.0);
            var anim = go.AddComponent<Animation>();
            anim.AddClip(new AnimationClip { length = 1f }, "Blink");
            var display = go.AddComponent<DisplayFrame>();
            display.video = vp;
            display.animation = anim;
            display.stateName = "Blink";
            display.text = new GameObject("Label").AddComponent<Text>();
            var link = go.AddComponent<LinkToVideo>();
            link.video = vp;
            link.obj = new GameObject("Screen");
            link.obj.SetActive(false);
            go.SetActive(true);
            // Activation alone turns the filename into a streaming-assets URL.
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "city.mp4"), vp.url);

            // After 1.2 s of frames the linked object has been shown.
            StandIn.Run(12, 0.1f);
            Assert.True(link.obj.activeSelf);
            vp.Pause();
            StandIn.Step(0.1f);
            // The label is a number with one decimal place, then a line break, then an integer. N1
            // formatting follows the current culture.
            Assert.Equal(string.Format("{0:N1}\n{1}", 1.0, 24), display.text.text);

            // In APIOnly render mode the link hides its object again on the next frame.
            vp.renderMode = VideoRenderMode.APIOnly;
            StandIn.Step();
            Assert.False(link.obj.activeSelf);
        }
    }

    /// <summary>
    /// Facts for ChangeFrame, TriggerSound, Recoil and SpriteAnimation.
    /// </summary>
    public class GroupFTweenAudioTests : EngineTest
    {
        [Fact]
        public void ChangeFrame_FreezesTime_ThenRestoresItAndSolosTheTargetAfterRealDelay()
        {
            var root = new GameObject("Frames").transform;
            var first = new GameObject("First").AddComponent<DisplayObject>();
            var second = new GameObject("Second").AddComponent<DisplayObject>();
            first.transform.SetParent(root);
            second.transform.SetParent(root);
            second.gameObject.SetActive(false);
            var changer = Add<ChangeFrame>();
            StandIn.Step(0.1f);

            // TransitionTo sets timeScale to 0, so the delay can only be measured in unscaled
            // time. Two 0.1 s frames in, time is frozen and the first frame is still shown.
            changer.TransitionTo(second);
            StandIn.Run(2, 0.1f);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(0f, Time.deltaTime);
            Assert.True(first.gameObject.activeSelf);

            // On the third 0.1 s frame timeScale is back to 1, the target is active and its
            // sibling is hidden.
            StandIn.Step(0.1f);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(second.gameObject.activeSelf);
            Assert.False(first.gameObject.activeSelf);
        }

        [Fact]
        public void TriggerSound_RotatesSources_FadesTheLastOut_AndWarnsWhenReusingAPlayingOne()
        {
            var sound = Add<TriggerSound>();
            sound.gameObject.AddComponent<AudioSource>();
            // Each clip is 88200 samples at 44100 Hz, which is 2 s of mono audio.
            sound.clips = new UnityEngine.Audio.AudioResource[]
            {
                AudioClip.Create("a", 88200, 1, 44100, false), AudioClip.Create("b", 88200, 1, 44100, false),
            };
            sound.volume = 0.8f;
            sound.pitch = 1.5f;
            // The component ends up with two sources here, and the first Trigger plays on index 1.
            var sources = sound.GetComponents<AudioSource>();
            StandIn.Step();

            sound.Trigger();
            Assert.True(sources[1].isPlaying);
            Assert.False(sources[0].isPlaying);
            Assert.Contains(sources[1].resource, sound.clips);
            Assert.Equal(0.8f, sources[1].volume);
            Assert.Equal(1.5f, sources[1].pitch);
            // The next Trigger moves to the other source and leaves the first one playing.
            sound.Trigger();
            Assert.True(sources[0].isPlaying && sources[1].isPlaying);

            // Stop fades only the source used last (index 0). It is partway down at 0.2 s and
            // silent by 0.5 s, yet still playing, while index 1 keeps 0.8.
            sound.Stop();
            StandIn.Run(10, 0.02f);
            Assert.InRange(sources[0].volume, 0.01f, 0.79f);
            StandIn.Run(15, 0.02f);
            Assert.Equal(0f, sources[0].volume);
            Assert.True(sources[0].isPlaying);
            Assert.Equal(0.8f, sources[1].volume);

            Assert.DoesNotContain(StandIn.Logs, l => l.message == "Audio source will clip");
            // The rotation returns to index 1. Its 2 s clip (about 1.33 s at pitch 1.5) started
            // only about 0.5 s ago, so it is still playing and the warning is logged.
            sound.Trigger();
            Assert.Contains(StandIn.Logs, l => l.type == LogType.Warning && l.message == "Audio source will clip");
        }

        [Fact]
        public void Recoil_KicksPositionAndRotation_ThenReturnsToRest()
        {
            var recoil = Add<Recoil>();
            recoil.transform.localPosition = new Vector3(0f, 1f, 0f);
            recoil.useRotationRecoil = true;
            StandIn.Step();

            // With the default amounts, five 0.02 s frames finish the 0.1 s kick: y drops from 1
            // to 0.9 and the rotation tilts 5 degrees.
            recoil.Trigger();
            StandIn.Run(5, 0.02f);   // end of the 0.1 s kick
            Assert.Equal(0.9f, recoil.transform.localPosition.y, 3);
            Assert.Equal(5f, Quaternion.Angle(Quaternion.identity, recoil.transform.localRotation), 1);

            StandIn.Run(8, 0.02f);   // part way back
            Assert.InRange(recoil.transform.localPosition.y, 0.91f, 0.99f);

            // After a further 0.2 s both position and rotation are back at rest.
            StandIn.Run(10, 0.02f);
            Assert.Equal(1f, recoil.transform.localPosition.y, 4);
            Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, recoil.transform.localRotation), 1);
        }

        [Fact]
        public void Recoil_ATriggerDuringAKickRestartsFromRest()
        {
            var recoil = Add<Recoil>();
            recoil.recoilAmount = new Vector3(0f, 0f, -1f);
            StandIn.Step();
            recoil.Trigger();
            StandIn.Run(3, 0.02f);
            float mid = recoil.transform.localPosition.z;
            Assert.InRange(mid, -0.99f, -0.3f);

            // A second Trigger snaps the transform back to rest at once. The kick then restarts
            // from 0 and ends at exactly -1, not further.
            recoil.Trigger();
            Assert.Equal(0f, recoil.transform.localPosition.z);
            StandIn.Run(5, 0.02f);
            Assert.Equal(-1f, recoil.transform.localPosition.z, 3);   // not pushed beyond one kick
        }

        [Fact]
        public void SpriteAnimation_AdvancesEveryInterval_SkippingFramesAfterALongOne()
        {
            var go = new GameObject("Anim");
            // Sprites are assigned while the object is inactive, so enabling shows sprite 0 on
            // both the Image and the SpriteRenderer.
            go.SetActive(false);
            var image = go.AddComponent<Image>();
            var rend = go.AddComponent<SpriteRenderer>();
            var anim = go.AddComponent<SpriteAnimation>();
            var tex = new Texture2D(4, 4);
            anim.sprites = Enumerable.Range(0, 4).Select(_ => Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero)).ToArray();
            go.SetActive(true);
            Assert.Same(anim.sprites[0], image.sprite);
            Assert.Same(anim.sprites[0], rend.sprite);

            // The interval is 0.1 s: 0.05 s changes nothing, and 0.1 s reaches sprite 1.
            StandIn.Step(0.05f);
            Assert.Same(anim.sprites[0], rend.sprite);
            StandIn.Step(0.05f);
            Assert.Same(anim.sprites[1], rend.sprite);
            // One 0.25 s frame advances two intervals, from sprite 1 to sprite 3.
            StandIn.Step(0.25f);
            Assert.Same(anim.sprites[3], image.sprite);
            // The next interval wraps from the last of the four sprites to sprite 0.
            StandIn.Step(0.1f);
            Assert.Same(anim.sprites[0], image.sprite);
            Assert.Same(anim.sprites[0], rend.sprite);
        }
    }
}
