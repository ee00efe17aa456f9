using UnityEngine;

/// <summary>
/// Exposes quitting as a public method so UI events can call it.
/// </summary>
public class ApplicationQuitter : MonoBehaviour
{
    public bool cancelPlayModeInEditor = true;
    
    public void Quit()
    {
        // Application.Quit has no effect in the editor's play mode, so play mode is stopped there.
#if UNITY_EDITOR
        if (cancelPlayModeInEditor) UnityEditor.EditorApplication.isPlaying = false;
#endif
        Application.Quit();
    }
}
