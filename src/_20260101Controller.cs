/*
 * Runs a click-to-walk scene along with scripted sequences that Yarn dialogue calls by command
 * name. A click inside the clickable area and to the right of Joseph tweens him to that point.
 * Until picking begins, Mary follows after a short delay. Each character's current move is kept in
 * a TweenCollection, so a new click or a running dialogue kills it. The static Yarn commands find
 * the scene's controller and return its coroutines for the cherry tree, the angel, the curtain and
 * the ending. The cherry tree sequence sets isPicking, which stops Mary from following.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using torrirex.common;
using UnityEngine;
using UnityEngine.UI;
using Yarn.Unity;

public class _20260101Controller : MonoBehaviour
{
    public AudioSource music;
    public AudioSource angelMusic;
    public DialogueRunner dialogueRunner;
    public Camera camera;
    public Transform joseph;
    public Transform mary;
    public Sprite loneDonkeySprite;
    public Transform cherryTree;
    public Transform cherries;
    public Transform cherriesDestinationPos;
    public Transform angel;
    public Transform angelStartPos;
    public GameObject maryPickingObj;
    public RectTransform clickableArea;
    public RectTransform curtain;
    public float angelDuration = 5f;
    public float angle = 5f;
    public float interval = 0.5f;
    public float moveSpeed = 5f;
    public bool stopMotionMovement = true;
    public float maryOffset = 0.5f;
    public float maryDelay = 0.1f;
    public float maryRandomY = 0.5f;
    public float shakeInterval = 0.1f;
    public float cherryFallDuration = 1f;
    public float shakeOffset = 0.03f;
    public float shakeDuration = 3f;
    public float josephRemorseDuration = 3f;
    public float angelCrossfadeDuration = 2f;
    public float curtainRaiseDuration = 2f;
    public float fadeDuration = 60f;

    /// <summary>
    /// Set by CherryTreeSequence and never cleared here, so once set, only Joseph answers clicks.
    /// </summary>
    private bool isPicking;
    private TweenCollection josephAnimation;
    private TweenCollection maryAnimation;

    public Image fadeout;

    private void Start()
    {
        josephAnimation = new TweenCollection();
        maryAnimation = new TweenCollection();
    }

    private void Update()
    {
        // Killing every frame while dialogue runs freezes both characters and makes clicks count
        // for nothing until the dialogue ends.
        if (dialogueRunner.IsDialogueRunning)
        {
            josephAnimation.KillAll();
            maryAnimation.KillAll();
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(clickableArea, Input.mousePosition, camera))
            {
                return;
            }

            var targetPos = camera.ScreenToWorldPoint(Input.mousePosition);
            // Puts the target back in the z = 0 plane, so the move keeps its depth instead of
            // taking the camera's.
            targetPos.z = 0;

            // Ignore the click if it is to the left of Joseph
            if (targetPos.x <= joseph.position.x)
            {
                return;
            }

            // Move Joseph to where he has been clicked
            MoveCharacter(joseph, targetPos, ref josephAnimation);


            // Also move Mary after a little delay
            // Only do this, if the 'Picking' sequence is not running
            if (!isPicking)
            {
                this.DoAfterSeconds(maryDelay,
                    () =>
                    {
                        // With a target of (4, 1, 0), maryOffset 0.5 and maryRandomY 0.5, Mary
                        // heads to x = 3.5 with y between 0.5 and 1.5; targetPos is captured when
                        // the click happens.
                        var maryPos = targetPos
                                      + maryOffset * Vector3.left
                                      + Random.Range(-maryRandomY, maryRandomY) * Vector3.up;
                        MoveCharacter(mary, maryPos, ref maryAnimation);
                    });
            }
        }
    }

    private void MoveCharacter(Transform t, Vector3 target, ref TweenCollection tw)
    {
        // Kill must come before StartAnimating, because the killed tween's OnKill stops the wobble
        // and would otherwise stop the new walk at once.
        tw.KillAll();
        // Clear drops the killed tweens, so the collection holds only the move that is running.
        tw.Clear();

        var wobble = t.GetComponent<StepWobble>();
        if (wobble == null)
        {
            wobble = t.gameObject.AddComponent<StepWobble>();
        }

        wobble.angle = angle;
        wobble.interval = interval;
        wobble.StartAnimating();

        // SetSpeedBased makes moveSpeed a rate in units per second, so a distance of 10 at speed 5
        // takes 2 seconds.
        var tween = t.DOMove(target, moveSpeed).SetSpeedBased().SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // Stop wobble animation when target position is reached.
                wobble.StopAnimating();
            }).OnKill(() =>
            {
                // Stop wobble animation when the movement is killed.
                wobble.StopAnimating();
            });
        tw.Add(tween);
    }

    /// <summary>
    /// Each static wrapper lets Yarn call the command without an instance by finding the scene's
    /// controller and returning its coroutine.
    /// </summary>
    [YarnCommand("CherryTreeSequence")]
    public static IEnumerator CherryTreeSequence_Static()
    {
        return FindObjectOfType<_20260101Controller>().CherryTreeSequence();
    }

    public IEnumerator CherryTreeSequence()
    {
        var initialPos = cherryTree.localPosition;
        // One loop lasts two shakeIntervals, right then left; with 0.1 and a shakeDuration of 3
        // that makes about 15 cycles.
        var shake = DOTween.Sequence();
        shake.AppendInterval(shakeInterval);
        shake.AppendCallback(() =>
        {
            cherryTree.localPosition = initialPos + Vector3.right * shakeOffset;
        });
        shake.AppendInterval(shakeInterval);
        shake.AppendCallback(() =>
        {
            cherryTree.localPosition = initialPos + Vector3.left * shakeOffset;
        });
        // Loops -1 repeats until killed, and SetLink ties the tween to the tree's object.
        shake.SetLoops(-1).SetLink(cherryTree.gameObject);
        // Killing the shake puts the tree back where it started.
        shake.OnKill(() => { cherryTree.localPosition = initialPos; });

        yield return new WaitForSeconds(shakeDuration);

        shake.Kill();

        cherries.gameObject.SetActive(true);
        yield return cherries.DOMove(cherriesDestinationPos.position, cherryFallDuration)
            .SetEase(Ease.Linear).WaitForCompletion();
        yield return new WaitForSeconds(.5f);

        // Now change Mary into a lone donkey
        mary.GetComponent<SpriteRenderer>().sprite = loneDonkeySprite;
        maryPickingObj.SetActive(true);
        isPicking = true;

        // The coroutine ends here, and the "Joseph" dialogue starts josephRemorseDuration seconds
        // later.
        this.DoAfterSeconds(josephRemorseDuration, () =>
        {
            dialogueRunner.StartDialogue("Joseph");
        });
    }

    [YarnCommand("AngelSequence")]
    public static IEnumerator AngelSequence_Static()
    {
        return FindObjectOfType<_20260101Controller>().AngelSequence();
    }

    public IEnumerator AngelSequence()
    {
        yield return music.DOFade(0f, angelCrossfadeDuration).SetEase(Ease.Linear).WaitForCompletion();
        angelMusic.Play();

        // The angel is placed at its scene position in the editor, and it flies from angelStartPos
        // back to that spot.
        var oldPos = angel.position;
        angel.position = angelStartPos.position;
        angel.gameObject.SetActive(true);

        yield return angel.DOMove(oldPos, angelDuration).SetEase(Ease.Linear).WaitForCompletion();
    }

    [YarnCommand("AfterIntroSequence")]
    public static IEnumerator AfterIntroSequence_Static()
    {
        return FindObjectOfType<_20260101Controller>().AfterIntroSequence();
    }

    public IEnumerator AfterIntroSequence()
    {
        // Waits for the curtain to reach local y 200; music starts one second later, after the
        // coroutine has already returned.
        yield return curtain.DOLocalMoveY(200f, curtainRaiseDuration).SetEase(Ease.Linear).WaitForCompletion();

        this.DoAfterSeconds(1f, () =>
        {
            music.Play();
        });
    }

    [YarnCommand("EndSequence")]
    public static IEnumerator EndSequence_Static()
    {
        return FindObjectOfType<_20260101Controller>().EndSequence();
    }

    public IEnumerator EndSequence()
    {
        // The fade is not awaited; the single yield hands control back after a frame while the
        // slow-starting InQuart fade runs for fadeDuration.
        fadeout.DOFade(1f, fadeDuration).SetEase(Ease.InQuart);
        yield return null;
    }
}

/// <summary>
/// Groups tweens so they can be killed together; KillAll keeps its entries, so callers follow it
/// with Clear, as MoveCharacter does.
/// </summary>
public class TweenCollection
{
    private HashSet<Tween> tweens = new HashSet<Tween>();

    public void Add(Tween tween)
    {
        tweens.Add(tween);
    }

    public void Clear()
    {
        tweens.Clear();
    }

    public void KillAll()
    {
        foreach (var tween in tweens)
        {
            tween.Kill();
        }
    }
}
