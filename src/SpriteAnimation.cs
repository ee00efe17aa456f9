/*
 * Cycles through sprites at a fixed interval, writing the current frame to an Image, a
 * SpriteRenderer, or both, each found on this object when not assigned. Enabling resets the timer
 * and shows the current frame, but the index itself is kept.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimation : MonoBehaviour
{
    public Image image;
    public SpriteRenderer spriteRenderer;
    public Sprite[] sprites;

    public float interval = 0.1f;

    private int _currentIndex;
    private float _timer;

    void OnEnable()
    {
        if (image == null)
        {
            image = GetComponent<Image>();
        }

        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        _timer = 0f;
        UpdateSprite();
    }

    void Update()
    {
        if (sprites == null || sprites.Length <= 1)
        {
            return;
        }

        // The 0.001 floor keeps a zero or negative interval from dividing by zero.
        var frameInterval = Mathf.Max(0.001f, interval);
        _timer += Time.deltaTime;

        if (_timer >= frameInterval)
        {
            // Advances as many frames as fit in the elapsed time and keeps the remainder: with
            // interval 0.1, a timer of 0.25 advances two frames and leaves 0.05.
            var frameCount = (int)(_timer / frameInterval);
            _timer %= frameInterval;
            _currentIndex = (_currentIndex + frameCount) % sprites.Length;
            UpdateSprite();
        }
    }

    void UpdateSprite()
    {
        if (sprites == null || sprites.Length == 0)
        {
            return;
        }

        // An index out of range for the current array restarts at frame 0.
        if (_currentIndex < 0 || _currentIndex >= sprites.Length)
        {
            _currentIndex = 0;
        }

        var sprite = sprites[_currentIndex];

        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
        }

        if (image != null)
        {
            image.sprite = sprite;
        }
    }
}
