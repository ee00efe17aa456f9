using UnityEngine;

/// <summary>
/// Exposes quitting as a public method so UI events can call it.
/// </summary>
public class ApplicationQuitter : MonoBehaviour
{
    public bool cancelPlayModeInEditor = true;
    
    public void Quit()
    {
        // This has no effect while in the editor's play mode.
        Application.Quit();
    }
}
