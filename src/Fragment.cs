/*
 * A display object that prepares all its Preparable components at once and runs one callback only
 * after every one has reported back, counting completions in nPrepared.
 */
using System;
using Pixelplacement;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Fragment : DisplayObject
{
    public Preparable[] preparables;

    private int nPrepared;

    public void Prepare(Action onPrepared)
    {
        // With no preparables nothing would ever call back, so the callback runs at once.
        if (preparables.Length == 0)
        {
            onPrepared();
            return;
        }
        // Reset before starting so a repeated Prepare counts from zero.
        nPrepared = 0;
        foreach (Preparable preparable in preparables)
        {
            preparable.Prepare(() => { Debug.Log("Prepared: " + preparable.name); OnSinglePrepared(onPrepared); });
        }
    }

    public void Prepare()
    {
        // Overload with an empty callback, for callers that need no notice.
        Prepare(() => {});
    }

    private void OnSinglePrepared(Action onAllPrepared)
    {
        nPrepared++;
        if (nPrepared == preparables.Length)
        {
            onAllPrepared();
        }
    }
}
