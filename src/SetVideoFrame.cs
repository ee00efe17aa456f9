/*
 * Drives a video player from inspector fields, also in edit mode. It plays or pauses to match
 * pause and seeks whenever frame changes. Otherwise, with auto set, it seeks to the game time
 * wrapped to the video length.
 */
using UnityEngine;
using UnityEngine.Video;

[ExecuteInEditMode]
public class SetVideoFrame : MonoBehaviour {
  public VideoPlayer video;
  public bool pause;
  public uint frame;
  public bool auto;

  uint _prevFrame;
  bool _seeking;

  private void Start() {
    video.seekCompleted += OnSeekCompleted;
    _seeking = false;
  }

  private void Update() {
    // "Seeks" require VideoPlayer to be Prepared

    if ( video.isPlaying && pause ) {
      Debug.Log( "Pause" );
      video.Pause();
    }
    if ( !video.isPlaying && !pause ) {
      Debug.Log( "Play" );
      video.Play();
    }

    if ( video.isPrepared ) {
      // _prevFrame starts at 0, so frame 0 seeks nothing at first; the return keeps auto from
      // overriding this seek.
      if ( frame != _prevFrame ) {
        SetFrame( frame );
        _prevFrame = frame;
        return;
      }
      if ( auto ) {
        SetTime( Mathf.Repeat( Time.time, (float)video.length ) );
      }
    }

  }


  void SetFrame( uint frame ) {
    Debug.Log( "SetFrame " + frame );
    video.frame = frame;
    _seeking = true;
  }

  void SetTime( float time ) {
    // Converts seconds to a frame: 2.5 s of a 10 s, 300-frame clip gives frame 75.
    SetFrame( (uint)(time / (float)video.length * video.frameCount) );
  }

  void OnSeekCompleted( VideoPlayer vp ) {
    _seeking = false;
  }

  // Public properties
  public ulong frameCount {
    get { return video.frameCount; }
  }
}
