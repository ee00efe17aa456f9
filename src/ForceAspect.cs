/*
 * Letterboxes or pillarboxes this object's camera to the targetWidth:targetHeight aspect with a
 * centred viewport rect, and recomputes whenever the screen size changes.
 */
using UnityEngine;

public class ForceAspect : MonoBehaviour
{
    public float targetWidth = 16;
    public float targetHeight = 9;
    private int prevWidth;
    private int prevHeight;

    void Start()
    {
        prevWidth = Screen.width;
        prevHeight = Screen.height;
        
        var screenAspect = (float)prevWidth / prevHeight;
        var targetAspect = targetWidth / targetHeight;
        var rel = screenAspect / targetAspect;

        var camera = GetComponent<Camera>();

        // A rel below 1 means the screen is narrower than the target: 4:3 against 16:9 gives rel
        // 0.75, so height 0.75 with 0.125 bars above and below.
        if (rel < 1) {
            var rect = camera.rect;
            rect.width = 1;
            rect.height = rel;
            rect.x = 0;
            rect.y = (1 - rel) / 2;
            camera.rect = rect;
        } else {
            // Otherwise the width shrinks: 21:9 against 16:9 gives rel 1.3125, width about 0.762
            // and x about 0.119.
            var inverseRel = 1 / rel;
            var rect = camera.rect;
            rect.width = inverseRel;
            rect.height = 1;
            rect.x = (1 - inverseRel) / 2;
            rect.y = 0;
            camera.rect = rect;
        }
    }

    void Update()
    {
        if (Screen.width != prevWidth || Screen.height != prevHeight) {
            // Calling Start again stores the new size and recomputes the rect.
            Start();
        }
    }
}
