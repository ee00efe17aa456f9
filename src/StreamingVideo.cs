/*
 * Points the sibling VideoPlayer at a StreamingAssets file named by filename each time the
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.Video;

[RequireComponent( typeof( VideoPlayer ) )]
public class StreamingVideo : MonoBehaviour {
  public string filename;

  private void OnEnable() {
    GetComponent<VideoPlayer>().url = System.IO.Path.Combine( Application.streamingAssetsPath, filename );
  }

  private void Update() {
  }
}
