/*
 * Steps through a list of fragments: going to one prepares it, records it as current, then after
 * loadDelay seconds solos it and raises onLoadFragment. Start goes to the stored currentIndex.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class Sequencer : MonoBehaviour
{
    public int currentIndex;
    public Fragment[] fragments;
    public UnityEvent onLoadFragment;
    public float loadDelay = 3f;

    void Start()
    {
        Goto(currentIndex);
    }

    void Update()
    {
        
    }

    public void Next()
    {
        // Wraps past the last fragment to the first: with 4 fragments, index 3 goes to 0.
        Goto((currentIndex + 1) % fragments.Length);
    }

    public void Goto(int i)
    {
        // Outside play mode no preparation runs and the fragment becomes current straight away.
        if (!Application.isPlaying)
        {
            OnPrepared(i);
            return;
        }
        fragments[i].Prepare(() => OnPrepared(i));
    }

    public void RestartGame()
    {
        SceneManager.LoadScene("_Main");
    }

    private void OnPrepared(int i)
    {
        Debug.Log("OnPrepared " + i);
        currentIndex = i;
        // SoloCurrent reads currentIndex when it runs, not the i passed here.
        Utility.SetTimeout(this, SoloCurrent, loadDelay);
    }

    private void SoloCurrent()
    {
        Debug.Log("SoloCurrent");
        fragments[currentIndex].Solo();
        onLoadFragment.Invoke();
    }
}
