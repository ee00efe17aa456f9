/*
 * Shows a video player's playback time, to one decimal, over its current frame number in a UI text
 * each frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class DisplayFrame : MonoBehaviour {
  public VideoPlayer video;
  public Animation animation;
  public string stateName;
  public Text text;

  AnimationState _state;

  private void Start() {
    _state = animation[ stateName ];
  }

  private void Update() {
    text.text = string.Format( "{0:N1}\n{1}", video.time, video.frame );
  }
}
