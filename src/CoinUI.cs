/*
 * Slides a coin counter on screen when a touch event fires and slides it back off once hideDelay
 * seconds pass without another touch. The local position read on enable is the shown position, and
 * the hidden position is that position offset by hideDelta. isShown keeps repeated Show or Hide
 * calls from starting new tweens, and each tween kills the previous one so only one move runs at a
 * time.
 */
using DG.Tweening;
using UnityAtoms.BaseAtoms;
using UnityEngine;

public class CoinUI : MonoBehaviour
{
    public IntVariable coinCount;
    public VoidBaseEventReference onTouchEvent;
    
    public Vector2 hideDelta;
    public float slideDuration = 0.5f;
    public float hideDelay = 5f;
    
    Vector3 originalPos;
    /// <summary>
    /// E.g. a resting position of (0, 100, 0) with hideDelta (0, 200) gives a hidden position of
    /// (0, 300, 0).
    /// </summary>
    Vector3 HiddenLocalPosition => originalPos + new Vector3(hideDelta.x, hideDelta.y, 0);
    float hideTimer;
    Tween currentTween;
    bool isShown;

    void OnEnable()
    {
        originalPos = transform.localPosition;
        // The counter starts off screen with no tween running, so the first touch slides it in.
        transform.localPosition = HiddenLocalPosition;
        isShown = false;
        
        if (onTouchEvent?.Event != null)
        {
            onTouchEvent.Event.Register(OnTouch);
        }
    }

    void OnDisable()
    {
        if (onTouchEvent?.Event != null)
        {
            onTouchEvent.Event.Unregister(OnTouch);
        }

        // Back at the resting position, so the next OnEnable reads it again.
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }
        transform.localPosition = originalPos;
    }

    void Update()
    {
        if (isShown)
        {
            // The timer counts only while the counter is shown. OnTouch resets it, so each touch
            // extends the visible time by a full hideDelay.
            hideTimer += Time.deltaTime;
            if (hideTimer >= hideDelay)
            {
                Hide();
            }
        }
    }

    public void Show()
    {
        if (isShown)
            return;
            
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }
        
        isShown = true;
        hideTimer = 0f;
        currentTween = transform.DOLocalMove(originalPos, slideDuration).SetEase(Ease.OutQuad);
    }

    void Hide()
    {
        if (!isShown)
            return;
            
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
        }
        
        isShown = false;
        hideTimer = 0f;
        currentTween = transform.DOLocalMove(HiddenLocalPosition, slideDuration).SetEase(Ease.OutQuad);
    }

    void OnTouch()
    {
        hideTimer = 0f;
        Show();
    }
}
