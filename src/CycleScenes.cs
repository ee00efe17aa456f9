using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class CycleScenes : MonoBehaviour
{
    UnityEngine.InputSystem.Controls.KeyControl _keyControl;

    // Start is called before the first frame update
    void Start()
    {
        // Kept across loads so Tab keeps working in every loaded scene.
        DontDestroyOnLoad(gameObject);
        _keyControl = Keyboard.current.tabKey;
    }

    // Update is called once per frame
    void Update()
    {
        if (_keyControl.wasPressedThisFrame)
        {
            Debug.Log(SceneManager.GetActiveScene().buildIndex);
            Debug.Log(SceneManager.sceneCount);
            // Wraps to index 0 after the last build scene: index 4 of 5 loads 0.
            SceneManager.LoadScene((SceneManager.GetActiveScene().buildIndex + 1) % SceneManager.sceneCountInBuildSettings);
        }
    }
}
