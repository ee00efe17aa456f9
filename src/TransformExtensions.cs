/*
 * Extension methods on Transform for a box transform, world-space scaling and subtree search.
 * FindDeep and ApplyBFS walk level by level with a queue, while ApplyDFS recurses parent before
 * children. Both Apply methods stop at the first transform whose callback returns true.
 */
using UnityEngine;
using System;
using System.Collections.Generic;





/// <summary>
/// Transform extensions
/// Don't want to have to include all these functions in every project, so I've made them internal
/// </summary>
internal static class TransformExtensions {
  [Obsolete( "Don't use this - not accurate" )]
  public static Bounds TransformBounds( this Transform t, Bounds b ) {
    // Sums the absolute world components of each transformed half-extent axis; e.g. a box with
    // extents 1 rotated 45° about Y gets x and z extents of about 1.41.
    Vector3 center = t.TransformPoint( b.center );
    Vector3 e = b.extents;
    Vector3 edgeX = t.TransformVector( e.x, 0f, 0f );
    Vector3 edgeY = t.TransformVector( 0f, e.y, 0f );
    Vector3 edgeZ = t.TransformVector( 0f, 0f, e.z );
    e = new Vector3(
      Mathf.Abs( edgeX.x ) + Mathf.Abs( edgeY.x ) + Mathf.Abs( edgeZ.x ),
      Mathf.Abs( edgeX.y ) + Mathf.Abs( edgeY.y ) + Mathf.Abs( edgeZ.y ),
      Mathf.Abs( edgeX.z ) + Mathf.Abs( edgeY.z ) + Mathf.Abs( edgeZ.z )
    );
    return new Bounds( center, e * 2f );
  }



  /// <summary>
  /// Unparented, localScale is world scale; reassigning parent keeps the world pose, so Unity
  /// recomputes localScale under the parent.
  /// </summary>
  public static void SetLossyScale( this Transform t, Vector3 scale ) {
    Transform parent = t.parent;

    t.parent = null;
    t.localScale = scale;
    t.parent = parent;
  }


  /// <summary>
  /// aParent itself is tested first, the match nearest the root wins, and null means no match.
  /// </summary>
  public static Transform FindDeep( this Transform aParent, string aName ) {
    Queue<Transform> queue = new Queue<Transform>();
    queue.Enqueue( aParent );
    while ( queue.Count > 0 ) {
      var c = queue.Dequeue();
      if ( c.name == aName ) {
        return c;
      }
      foreach ( Transform t in c ) {
        queue.Enqueue( t );
      }
    }
    return null;
  }
  /*
  Depth-first
  */
  public static bool ApplyDFS( this Transform t, Func<Transform, bool> action ) {
    if ( action( t ) )
      return true;
    foreach ( Transform child in t ) {
      if ( ApplyDFS( child, action ) )
        return true;
    }
    return false;
  }

  /*
  Breadth-first
  */
  public static bool ApplyBFS( this Transform t, Func<Transform, bool> action ) {
    Queue<Transform> queue = new Queue<Transform>();
    queue.Enqueue( t );
    while ( queue.Count > 0 ) {
      var c = queue.Dequeue();
      if ( action( c ) )
        return true;
      foreach ( Transform tf in c ) {
        queue.Enqueue( tf );
      }
    }
    return false;
  }
}
