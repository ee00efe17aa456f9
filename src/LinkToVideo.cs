/*
 * Keeps obj active only while the video renders somewhere, that is, while its render mode is not
 * APIOnly.
 */
using UnityEngine;
using UnityEngine.Video;

public class LinkToVideo : MonoBehaviour {
  public VideoPlayer video;
  public GameObject obj;

  private void Start() {
  }

  private void Update() {
    var active = video.renderMode != VideoRenderMode.APIOnly;
    if ( obj.activeSelf != active )
      obj.SetActive( active );
  }
}
