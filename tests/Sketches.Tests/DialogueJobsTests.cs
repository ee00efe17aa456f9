/*
 * Drives dialogue-related components through simulated frames and checks what they visibly do. The
 * components are a presenter selector that routes Yarn lines by node tag, and a scene controller
 * that walks two characters on click and runs Yarn commands as timed sequences. Also covered are a
 * collectible that is counted once it reaches a collection point, which slides a coin panel, and a
 * text display that shows an integer atom and bumps its scale when the value changes. Each test
 * builds its objects, advances time with Go, Run or Step, then asserts on positions, colours,
 * audio, text and logs. Go fixes every frame at 0.05 s, so the durations in the comments can be
 * counted in frames.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;
using Yarn.Unity;
using static UnityEngine.StandIn;

namespace Sketches.Tests;

/// <summary>
/// Records every line's text and, for options, a count marker, then always picks the last option,
/// so a test can steer dialogue down the final branch and compare the recorded sequence.
/// </summary>
public class GroupLPresenter : DialoguePresenterBase
{
    /// <summary>
    /// Line texts and "options:N" markers in the order the runner delivered them; tests read this
    /// to see which presenter the selector chose.
    /// </summary>
    public readonly List<string> seen = new();
    /// <summary>
    /// Counts OnDialogueStartedAsync calls, so a test can check that each presenter hears of the
    /// start once per dialogue, whether or not it received lines.
    /// </summary>
    public int started;

    public override YarnTask OnDialogueStartedAsync() { started++; return default; }

    public override YarnTask RunLineAsync(LocalizedLine line, LineCancellationToken token) { seen.Add(line.Text.Text); return default; }

    public override YarnTask<DialogueOption> RunOptionsAsync(DialogueOption[] options, CancellationToken token)
    {
        seen.Add("options:" + options.Length);
        // options[^1] throws on an empty array, so any node that reaches this presenter must offer
        // at least one option.
        return YarnTask.FromResult(options[^1]);
    }
}

public class GroupLDialogueTests : EngineTest
{
    /// <summary>
    /// Every frame advances 0.05 s, so Go(9) is 0.45 s and Go(20) one second.
    /// </summary>
    static void Go(int frames = 1) => Run(frames, 0.05f);

    [Fact]
    public void L1_Selector_SendsLinesAndOptionsToThePresenterOfTheNodesTag()
    {
        var runner = Add<DialogueRunner>();
        var selector = runner.gameObject.AddComponent<DialoguePresenterSelector>();
        GroupLPresenter plain = Add<GroupLPresenter>(), angel = Add<GroupLPresenter>(), night = Add<GroupLPresenter>();
        (selector.dialogueRunner, selector.defaultPresenter) = (runner, plain);
        // Both alternates match a node tagged "night angel"; angel comes first in this list.
        selector.alternatePresenters = new() { new() { requiredTag = "angel", presenter = angel }, new() { requiredTag = "night", presenter = night } };
        runner.dialoguePresenters.Add(selector);
        // Start has no tags, so its line and options go to the default; the presenter picks the
        // last option, whose jump leads to Field.
        runner.nodes.Add(new YarnNode("Start", "", "Joseph: Hello", "-> Stay", "-> Go <<jump Field>>"));
        runner.nodes.Add(new YarnNode("Field", "night angel", "Angel: Fear not"));
        runner.StartDialogue("Start");
        Run(5);
        Assert.False(runner.IsDialogueRunning);
        Assert.Equal(new[] { "Joseph: Hello", "options:2" }, plain.seen);
        Assert.Equal(new[] { "Angel: Fear not" }, angel.seen); // list order wins over tag order
        Assert.Empty(night.seen);
        Assert.Equal((1, 1, 1), (plain.started, angel.started, night.started));

        // A matching tag whose option has no presenter drops the line with a warning (no default).
        selector.alternatePresenters[0] = new() { requiredTag = "angel" };
        // Field's tags still match the first alternate, which now has no presenter, so its line
        // reaches nobody and the three earlier entries remain the total.
        runner.StartDialogue("Field");
        Run(3);
        Assert.Equal(3, plain.seen.Count + night.seen.Count + angel.seen.Count);
        Assert.Contains(Logs, l => l.type == LogType.Warning && l.message.Contains("No valid presenter"));
    }

    /// <summary>
    /// Creates a bare named transform at (x, y) on the z = 0 plane, where clicks and the camera
    /// projection in these tests meet.
    /// </summary>
    static Transform At(string name, float x, float y)
    {
        var t = new GameObject(name).transform;
        t.position = new Vector3(x, y, 0f);
        return t;
    }

    /// <summary>
    /// With the camera 10 units back and the default size, one world unit is 108 screen pixels, so
    /// world (2, 0) projects to screen (1176, 540).
    /// </summary>
    static Camera Cam()
    {
        var cam = Add<Camera>();
        cam.orthographic = true; // 5 units up and 8.9 across from the centre of a 1920x1080 screen
        cam.transform.position = new Vector3(0f, 0f, -10f);
        return cam;
    }

    /// <summary>
    /// Fills every reference the walk and intro code touch and hands back the camera, so tests can
    /// click in world coordinates; the clip of 4410000 samples at 44100 Hz lasts 100 s, so the
    /// music stays playing throughout a test.
    /// </summary>
    static _20260101Controller Nativity(out Camera cam)
    {
        var c = Add<_20260101Controller>();
        c.camera = cam = Cam();
        (c.dialogueRunner, c.curtainRaiseDuration) = (Add<DialogueRunner>(), 0.5f);
        c.clickableArea = new GameObject("Area", typeof(RectTransform)).GetComponent<RectTransform>();
        c.clickableArea.sizeDelta = new Vector2(10f, 4f); // x -5..5, y -2..2 on the z = 0 plane
        c.joseph = At("Joseph", -4f, 0f);
        c.mary = At("Mary", -4.5f, 0f);
        c.mary.gameObject.AddComponent<SpriteRenderer>();
        c.curtain = new GameObject("Curtain", typeof(RectTransform)).GetComponent<RectTransform>();
        c.music = Add<AudioSource>();
        c.angelMusic = Add<AudioSource>();
        c.music.clip = c.angelMusic.clip = AudioClip.Create("song", 4410000, 1, 44100, false);
        return c;
    }

    /// <summary>
    /// Points at the screen projection of a world point and holds the left button for exactly one
    /// 0.05 s frame, so each call is one press and release.
    /// </summary>
    static void Click(Camera cam, float x, float y)
    {
        MousePosition = cam.WorldToScreenPoint(new Vector3(x, y, 0f));
        MouseButton(0, true);
        Go();
        MouseButton(0, false);
    }

    /// <summary>
    /// Angle in degrees between the local rotation and upright; zero means no wobble, and the walk
    /// wobble shows as 5.
    /// </summary>
    static float Tilt(Transform t) => Quaternion.Angle(Quaternion.identity, t.localRotation);

    [Fact]
    public void L2_ClickWalksJosephThenMaryWithAWobble_DialogueStopsThem()
    {
        var c = Nativity(out var cam);
        Transform joseph = c.joseph, mary = c.mary;
        Go();
        Click(cam, 6f, 0f); // outside the clickable area
        Click(cam, -4.5f, 1f); // left of Joseph
        // Four frames after the ignored clicks, Joseph must not have moved at all.
        Go(4);
        Assert.Equal(new Vector3(-4f, 0f, 0f), joseph.position);
        Click(cam, 2f, 1f); // 6.08 units at 5 per second: 1.22 s
        Go(9);
        // After ten frames, 0.5 s at 5 units per second, Joseph has covered 2.5 of the 6.08 units
        // along (6, 1), reaching about x = -1.53.
        Assert.InRange(joseph.position.x, -2f, -0.5f);
        Assert.InRange(Tilt(joseph), 4.99f, 5.01f);
        // Mary has already set off after him.
        Assert.True(mary.position.x > -4.4f);
        Go(30);
        Assert.True(Vector3.Distance(new Vector3(2f, 1f, 0f), joseph.position) < 1e-3f);
        // Mary stops at x = 1.5, short of Joseph's spot.
        Assert.Equal(1.5f, mary.position.x, 3);
        Assert.InRange(mary.position.y, 0.5f, 1.5f);
        Assert.True(Tilt(joseph) + Tilt(mary) < 0.01f);

        // Mid-walk the intro starts: both stop upright, clicks are ignored; its command raises
        // the curtain, then the music starts a second later.
        c.dialogueRunner.nodes.Add(new YarnNode("Intro", "intro", "<<AfterIntroSequence>>"));
        Click(cam, 4f, 0f);
        Go(3);
        c.dialogueRunner.StartDialogue("Intro");
        Go();
        // Taken one frame into the dialogue; the click and frames that follow must leave it
        // unchanged.
        Vector3 stopped = joseph.position;
        Click(cam, 4.5f, 1f);
        Go(5);
        Assert.Equal(stopped, joseph.position);
        // He stopped partway towards x = 4, not at either end.
        Assert.InRange(stopped.x, 2.1f, 3.9f);
        Assert.False(joseph.GetComponent<StepWobble>().isAnimating || mary.GetComponent<StepWobble>().isAnimating);
        Go(6);
        // Six more frames pass the 0.5 s raise, leaving the curtain at y = 200 with the dialogue
        // over and the music still silent.
        Assert.Equal(200f, c.curtain.localPosition.y, 3);
        Assert.False(c.dialogueRunner.IsDialogueRunning || c.music.isPlaying);
        // Another second, and the music starts.
        Go(20);
        Assert.True(c.music.isPlaying);
    }

    [Fact]
    public void L2_YarnCommandsShakeTree_BringAngel_FadeOut()
    {
        var c = Nativity(out var cam);
        (c.shakeInterval, c.shakeDuration, c.cherryFallDuration, c.josephRemorseDuration) = (0.05f, 0.4f, 0.2f, 0.2f);
        (c.angelCrossfadeDuration, c.angelDuration, c.fadeDuration) = (0.2f, 0.3f, 1f);
        c.loneDonkeySprite = Sprite.Create(null, new Rect(0f, 0f, 1f, 1f), Vector2.zero);
        c.cherryTree = At("Tree", 1f, 0f);
        c.cherries = At("Cherries", 1f, 0f);
        c.cherriesDestinationPos = At("Basket", 1f, -2f);
        c.angel = At("Angel", 5f, 3f);
        c.angelStartPos = At("Sky", 5f, 8f);
        c.maryPickingObj = new GameObject("Picking");
        c.fadeout = Add<Image>();
        c.fadeout.color = Color.clear;
        foreach (var go in new[] { c.cherries.gameObject, c.angel.gameObject, c.maryPickingObj }) go.SetActive(false);
        var runner = c.dialogueRunner;
        runner.nodes.Add(new YarnNode("Tree", "", "<<CherryTreeSequence>>"));
        // One node runs both commands in order, so the end fade follows the angel.
        runner.nodes.Add(new YarnNode("Joseph", "", "<<AngelSequence>>", "<<EndSequence>>"));
        Go();
        runner.StartDialogue("Tree");
        Go(6);
        float x0 = c.cherryTree.localPosition.x;
        Go(); // the tree shakes 0.03 to either side
        // The shake interval equals the frame length, so each frame swings the tree from one side
        // to the other.
        Assert.Equal(0.06f, Mathf.Abs(x0 - c.cherryTree.localPosition.x), 4);
        Go(11); // t = 0.95: the shake is over, the cherries have fallen
        Assert.Equal(new Vector3(1f, 0f, 0f), c.cherryTree.localPosition);
        Assert.Equal(new Vector3(1f, -2f, 0f), c.cherries.position);
        Go(6); // t = 1.25: Mary picks cherries, Joseph not yet sorry
        Assert.Same(c.loneDonkeySprite, c.mary.GetComponent<SpriteRenderer>().sprite);
        Assert.True(c.maryPickingObj.activeSelf && !runner.IsDialogueRunning);
        Go(4); // t = 1.45: the music fades, the angel waits
        Assert.InRange(c.music.volume, 0.01f, 0.99f);
        Assert.False(c.angel.gameObject.activeSelf || c.angelMusic.isPlaying);
        Go(5); // t = 1.7: the angel descends
        Assert.True(c.music.volume == 0f && c.angelMusic.isPlaying);
        Assert.InRange(c.angel.position.y, 3.1f, 7.9f);
        Go(6); // t = 2.0: landed; the end fade has begun
        Assert.Equal(new Vector3(5f, 3f, 0f), c.angel.position);
        Assert.False(runner.IsDialogueRunning);
        // The end fade starts from fully clear.
        Assert.InRange(c.fadeout.color.a, 0f, 0.01f);
        // While Mary picks, a click walks Joseph only.
        Vector3 maryAt = c.mary.position;
        // The click walks only Joseph while Mary keeps picking; by the end the one-second fade has
        // made the image fully opaque.
        Click(cam, 3f, 0f);
        Go(30);
        Assert.Equal(maryAt, c.mary.position);
        Assert.Equal(3f, c.joseph.position.x, 3);
        Assert.Equal(1f, c.fadeout.color.a, 3);
    }

    [Fact]
    public void L3_TouchRaisesEvent_MovesThenCounts_CoinUISlidesInAndOut()
    {
        var cam = Cam();
        cam.tag = "MainCamera"; // Collectible projects through Camera.main
        // The atom the coin adds to, and the event that the coin raises and the panel listens to.
        var coins = ScriptableObject.CreateInstance<IntVariable>();
        var touched = ScriptableObject.CreateInstance<VoidEvent>();
        var panel = new GameObject("CoinUI");
        // Set up while inactive so the panel's enable sees its fields and takes y = 100 as its
        // resting position.
        panel.SetActive(false);
        var ui = panel.AddComponent<CoinUI>();
        ui.transform.localPosition = new Vector3(0f, 100f, 0f);
        (ui.hideDelta, ui.hideDelay, ui.onTouchEvent) = (new Vector2(0f, 200f), 1f, new VoidBaseEventReference(touched));
        panel.SetActive(true);
        var coin = At("Coin", 2f, 0f).gameObject.AddComponent<Collectible>(); // on screen at (1176, 540)
        coin.gameObject.AddComponent<SpriteRenderer>();
        (coin.collectionRadius, coin.collectionPoint, coin.count) = (30f, At("Pocket", -6f, 4f), new IntReference(coins));
        (coin.onTouchEvent, coin.onTouch, coin.onCollect) = (new VoidBaseEventReference(touched), new UnityEvent(), new UnityEvent());
        int raised = 0, touchedAt = -1;
        touched.Register(() => raised++);
        Go();
        for (int i = 0; i < 16; i++) // the pointer sweeps right over the coin and on
        {
            // Each frame moves the pointer 24 px right; i = 6 is 32 px from the coin, outside the
            // 30 px radius, while i = 7 is 8 px off and inside it.
            MousePosition = new Vector2(1000f + 24f * i, 540f);
            Go();
            if (raised > 0 && touchedAt < 0) touchedAt = i;
        }
        Assert.Equal(7, touchedAt); // x = 1168, 8 pixels off
        Assert.Equal(0, coins.Value);
        // Touched but not yet counted: the coin has left x = 2 on its way towards the pocket at x
        // = -6.
        Assert.InRange(coin.transform.position.x, -5.99f, 1.9f);
        MousePosition = cam.WorldToScreenPoint(coin.collectionPoint.position);
        Go(4);
        // The atom changes only when the coin reaches the collection point, one per coin.
        Assert.Equal(1, coins.Value);
        Assert.Equal(new Vector3(-6f, 4f, 0f), coin.transform.position);
        Assert.False(coin.GetComponent<Renderer>().enabled);
        // The touch brought the panel to rest; it has not hidden yet.
        Assert.Equal(100f, ui.transform.localPosition.y, 3);
        Go(20);
        Assert.Equal((1, 1), (raised, coins.Value)); // touched once only
        // Twenty frames, past the one-second hideDelay, put the panel at 100 + 200.
        Assert.Equal(300f, ui.transform.localPosition.y, 3);
        panel.SetActive(false);
        panel.SetActive(true); // hidden again from its resting place, not from the hidden spot
        Assert.Equal(300f, ui.transform.localPosition.y, 3);
    }

    [Fact]
    public void L4_DisplayAtomShowsTheValue_BumpOnChangeScalesUpAndBackFromRest()
    {
        var culture = CultureInfo.CurrentCulture;
        // The invariant culture fixes the group separator as a comma, so the expected text does
        // not depend on the machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var atom = ScriptableObject.CreateInstance<IntVariable>();
        atom.Value = 12345;
        var go = new GameObject("Score");
        // Both components get their atom before their first enable.
        go.SetActive(false);
        go.AddComponent<DisplayAtom>().atom = atom;
        go.AddComponent<BumpOnChange>().atom = atom;
        go.SetActive(true);
        Step(0.02f);
        Assert.Equal("12,345", go.GetComponent<TextMeshProUGUI>().text);
        atom.Value = 12346;
        Run(3, 0.02f);
        // Three 0.02 s steps into the bump, the scale is on its way up towards about 1.2.
        Assert.InRange(go.transform.localScale.x, 1.1f, 1.19f);
        atom.Value = 12347; // mid-bump: starts again from rest
        Assert.Equal(Vector3.one, go.transform.localScale);
        float peak = 0f;
        for (int i = 0; i < 40; i++)
        {
            Step(0.02f);
            peak = Mathf.Max(peak, go.transform.localScale.y);
        }
        // The full bump, run over 40 steps or 0.8 s, peaks at 1.2 and then settles exactly back at
        // one.
        Assert.InRange(peak, 1.19f, 1.2001f);
        Assert.Equal(Vector3.one, go.transform.localScale);
        Assert.Equal("12,347", go.GetComponent<TextMeshProUGUI>().text);
        atom.Value = 12348;
        Run(3, 0.02f);
        go.SetActive(false); // mid-bump: back at rest, so the next enable keeps the true rest scale
        go.SetActive(true);
        Assert.Equal(Vector3.one, go.transform.localScale);
        // Puts back the culture saved at the start.
        CultureInfo.CurrentCulture = culture;
    }
}
