/*
 * Prepares a StreamingAssets video, then plays it once. Prepare, called by Start unless a caller
 * got there first, detaches the object from its parent and hides its Renderer during preparation.
 * Once the video is prepared, Update restores parent and Renderer state when the parent is active
 * and plays if playOnAwake is set. It also re-prepares if the player later loses its prepared
 * state.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

[RequireComponent( typeof( VideoPlayer ) )]
public class VideoManager : Preparable {
  // Video stuff
  VideoPlayer vp;
  public string videoName;
  public bool playOnAwake = true;
  [Readonly][SerializeField] bool alreadyPlayed;
  [Readonly] [SerializeField] bool isPrepared;
  [Readonly] [SerializeField] bool isPlaying;



  bool _didResetParent;
  Transform _originalParent;

  bool _beganPrepare;
  bool _didFinishPrepare;
  bool _prevEnabled;



  void Start() {
    vp = GetComponent<VideoPlayer>();
    // Prepare is public and may run before Start, so the empty callback starts preparation only
    // when nothing else has.
    if ( !_beganPrepare )
      Prepare( () => { } );
  }

  void Update() {
    isPrepared = vp.isPrepared;
    isPlaying = vp.isPlaying;



    // Restore parent after preparing
    // NOTE: must wait for parent to be active
    if ( vp.isPrepared && !_didResetParent &&
         ( _originalParent == null || _originalParent.gameObject.activeInHierarchy ) ) {
      transform.parent = _originalParent;
      var rend = GetComponent<Renderer>();
      if ( rend )
        rend.enabled = _prevEnabled;
      _didResetParent = true;
    }

    // Play after preparing
    if ( playOnAwake && vp.isPrepared && !vp.isPlaying && !alreadyPlayed ) {
      vp.Play();
      alreadyPlayed = true;
    }

    // Catch unexpected Unprepare calls
    if ( _didFinishPrepare && !vp.isPrepared ) {
      Debug.LogWarning( name + " had to do an unexpected Prepare()" );
      vp.Prepare();
    }
  }

  public override void Prepare( Action onPrepareComplete ) {
    // Later calls prepare nothing again; their callback is answered once, at once when prepared.
    if ( _beganPrepare ) {
      if ( vp.isPrepared ) { onPrepareComplete(); return; }
      VideoPlayer.EventHandler once = null;
      once = ( VideoPlayer p ) => { vp.prepareCompleted -= once; onPrepareComplete(); };
      vp.prepareCompleted += once;
      return;
    }

    _beganPrepare = true;
    Debug.Log( name + ".Prepare()" );

    // Fetched here too because Prepare can run before Start assigns vp.
    vp = GetComponent<VideoPlayer>();

    _originalParent = transform.parent;

    vp.prepareCompleted += ( VideoPlayer vp ) => {
      AfterPrepare( onPrepareComplete );
    };

    // Take off parent to allow preparing
    transform.parent = null;

    // Disable Renderer, if any, while preparing
    var rend = GetComponent<Renderer>();
    if ( rend ) {
      _prevEnabled = rend.enabled;
      rend.enabled = false;
    }

    vp.playOnAwake = false;
    vp.url = System.IO.Path.Combine( Application.streamingAssetsPath, videoName );
    vp.Prepare();
  }

  void AfterPrepare( Action onPrepareComplete ) {
    onPrepareComplete();
    _didFinishPrepare = true;
  }

}
