/*
 * Plays a short scale "bump" on this transform each time an integer atom's value changes. The
 * object grows quickly to bumpScale times its resting scale, then eases back slowly. The resting
 * scale is read on enable, and each new change kills the running bump and restarts from rest.
 */
using DG.Tweening;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class BumpOnChange : MonoBehaviour
{
    public IntVariable atom;

    [Header("Scale Bump Settings")]
    [Tooltip("How much to scale up (1.0 = no change, 1.2 = 20% larger)")]
    public float bumpScale = 1.2f;
    [Tooltip("Duration to scale up (fast)")]
    public float upDuration = 0.1f;
    [Tooltip("Duration to scale back down (slow)")]
    public float downDuration = 0.5f;

    private Vector3 originalScale;
    private Sequence currentSequence;

    private void OnEnable()
    {
        originalScale = transform.localScale;
        atom.Changed.Register(OnAtomChanged);
    }

    private void OnDisable()
    {
        atom.Changed.Unregister(OnAtomChanged);
        if (currentSequence != null && currentSequence.IsActive())
        {
            currentSequence.Kill();
            // Back at rest, so the next OnEnable does not capture the enlarged scale.
            transform.localScale = originalScale;
        }
    }

    private void OnAtomChanged(int value)
    {
        if (currentSequence != null && currentSequence.IsActive())
        {
            currentSequence.Kill();
        }

        // Resetting before building the new sequence makes the up phase always cover the full
        // distance from rest to originalScale * bumpScale, instead of starting midway; e.g. a
        // resting scale of 1 with bumpScale 1.2 always grows from 1 to 1.2.
        transform.localScale = originalScale;

        currentSequence = DOTween.Sequence();
        currentSequence.Append(transform.DOScale(originalScale * bumpScale, upDuration).SetEase(Ease.OutQuad));
        currentSequence.Append(transform.DOScale(originalScale, downDuration).SetEase(Ease.InOutQuad));
    }
}
