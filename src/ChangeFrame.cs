/*
 * Switches the visible display object to the target. In play mode it sets time scale to 0, waits
 * transitionDelay seconds, then restores time scale 1 and solos the target. Outside play mode it
 * solos the target at once.
 */
using torrirex.common;
using Pixelplacement;
using UnityEngine;

public class ChangeFrame : MonoBehaviour
{
    public DisplayObject target;
    public float transitionDelay = 0.25f;

    private void Transition()
    {
        TransitionTo(target);
    }

    public void TransitionTo(DisplayObject target)
    {
        this.target = target;

        if (Application.isPlaying)
        {
            // freeze the current frame first
            Time.timeScale = 0;

            this.DoAfterSecondsRealtime(transitionDelay, () =>
            {
                Time.timeScale = 1;
                target.Solo();
            });
        }
        else
            target.Solo();
    }
}
