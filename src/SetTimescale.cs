/*
 * While enabled, applies its time scale, frame-rate cap and fixed timestep every frame, and
 * restores the values seen at enable time when disabled.
 */
using UnityEngine;

public class SetTimescale : MonoBehaviour
{
    [Range(0f, 10f)]
    public float timeScale = 1f;
    /// <summary>
    /// Physics step in unscaled seconds; multiplying by timeScale keeps physics steps per real
    /// second constant, so 0.02 at scale 0.5 gives 0.01.
    /// </summary>
    public float fixedTimestepRelative = 0.02f;
    /// <summary>
    /// -1 asks Unity for the platform's default frame rate.
    /// </summary>
    public int targetFrameRate = -1;
    [SerializeField][Readonly]
    float _initTimeScale;
    [SerializeField][Readonly]
    float _initFixedTimestepRelative;
    [SerializeField][Readonly]
    int _initTargetFrameRate;

    void OnEnable()
    {
        _initTimeScale = Time.timeScale;
        // Divides out the current scale to store an unscaled step; a time scale of 0 at this point
        // gives infinity.
        _initFixedTimestepRelative = Time.fixedDeltaTime / Time.timeScale;
        _initTargetFrameRate = Application.targetFrameRate;
    }

    void OnDisable()
    {
        Time.timeScale = _initTimeScale;
        Time.fixedDeltaTime = _initFixedTimestepRelative * _initTimeScale;
        Application.targetFrameRate = _initTargetFrameRate;
    }
    
    void Update()
    {
        Time.timeScale = timeScale;
        Time.fixedDeltaTime = fixedTimestepRelative * timeScale;
        Application.targetFrameRate = targetFrameRate;
    }
}
