using UnityEngine;
using UnityEngine.UI;

public class Stats : MonoBehaviour
{
    public float deltaTime;
    public float fps;
    public float updatePeriod;

    public Text text;

    float lastUpdate;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Time.time is scaled, so the refresh period follows time scale.
        if (Time.time - lastUpdate > updatePeriod)
        {
            lastUpdate = Time.time;
            deltaTime = Time.deltaTime;
            // Samples a single frame, so 0.02 s gives 50 rather than an average.
            fps = 1f / deltaTime;
            if (text)
            {
                text.text = "FPS: " + fps.ToString();
            }
        }
    }
}
