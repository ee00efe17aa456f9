/*
 * Static helpers for delayed calls, random points in or on boxes and rectangles, bounding boxes,
 * per-component vector math and layered Perlin noise. The random methods draw from Unity's global
 * Random state. Only SetTimeout touches a MonoBehaviour, running its delay as a coroutine there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;



public static class Utility {
  public static void SetTimeout( MonoBehaviour mb, Action action, float seconds ) {
    // The delay dies with mb's coroutines if mb is destroyed or its GameObject deactivated first,
    // and it counts scaled time.
    mb.StartCoroutine( _SetTimeout( action, seconds ) );
  }

  private static IEnumerator _SetTimeout( Action action, float seconds ) {
    yield return new WaitForSeconds( seconds );
    action();
  }

  public static Vector3 RandomPointInBounds( Bounds bounds ) {
    return new Vector3(
        Random.Range( bounds.min.x, bounds.max.x ),
        Random.Range( bounds.min.y, bounds.max.y ),
        Random.Range( bounds.min.z, bounds.max.z )
    );
  }

  public static Vector3 RandomPointOnBounds( Bounds bounds ) {
    // Picks a face with chance proportional to its area, then snaps one coordinate of an interior
    // point to it; size (1,2,3) gives areas 6, 3 and 2, so the x faces win 12 of 22.
    float x = Random.Range( bounds.min.x, bounds.max.x );
    float y = Random.Range( bounds.min.y, bounds.max.y );
    float z = Random.Range( bounds.min.z, bounds.max.z );

    float areaX = bounds.size.y * bounds.size.z;
    float areaY = bounds.size.x * bounds.size.z;
    float areaZ = bounds.size.x * bounds.size.y;
    float totalArea = 2 * (areaX + areaY + areaZ);

    float randomArea = Random.value * totalArea;

    if ( randomArea < 2 * areaX ) {
      x = Random.value < 0.5f ? bounds.min.x : bounds.max.x;
    }
    else if ( randomArea < 2 * areaX + 2 * areaY ) {
      y = Random.value < 0.5f ? bounds.min.y : bounds.max.y;
    }
    else {
      z = Random.value < 0.5f ? bounds.min.z : bounds.max.z;
    }

    return new Vector3( x, y, z );
  }

  public static Vector2 RandomPointOnRectPerimeter( Rect rect ) {
    float perimeter = 2 * (rect.width + rect.height);
    // Walks counterclockwise from rect.min: bottom edge rightward, right edge up, top edge
    // leftward from rect.max, left edge down; width 4, height 2 and value 7 give (max.x - 1,
    // max.y).
    float randomValue = Random.Range( 0f, perimeter );
    Vector2 point;

    if ( randomValue < rect.width ) {
      point = rect.min + randomValue * Vector2.right;
    }
    else if ( randomValue < rect.width + rect.height ) {
      randomValue -= rect.width;
      point = rect.min + rect.width * Vector2.right + randomValue * Vector2.up;
    }
    else if ( randomValue < 2 * rect.width + rect.height ) {
      randomValue -= (rect.width + rect.height);
      point = rect.max - randomValue * Vector2.right;
    }
    else {
      randomValue -= (2 * rect.width + rect.height);
      point = rect.min + (rect.height - randomValue) * Vector2.up;
    }

    return point;
  }





  public static Bounds UnionOfBounds( IEnumerable<Bounds> allBounds ) {
    Bounds bounds = new Bounds();
    // Takes the per-axis max of all maxima and min of all minima, seeded with infinities;
    // allBounds is enumerated twice.
    bounds.max = allBounds.Aggregate( Vector3.negativeInfinity, ( v, b ) => Vector3.Max( v, b.max ) );
    bounds.min = allBounds.Aggregate( Vector3.positiveInfinity, ( v, b ) => Vector3.Min( v, b.min ) );
    bounds.size = Vector3Abs( bounds.size );
    return bounds;
  }

  public static Rect BoundingRect( IEnumerable<Vector2> points ) {
    // Four passes; an empty sequence makes Min throw InvalidOperationException.
    float minX = points.Min( p => p.x );
    float maxX = points.Max( p => p.x );
    float minY = points.Min( p => p.y );
    float maxY = points.Max( p => p.y );

    return new Rect( minX, minY, maxX - minX, maxY - minY );
  }

  public static Vector3 Vector3Abs( Vector3 v ) {
    return new Vector3( Mathf.Abs( v.x ), Mathf.Abs( v.y ), Mathf.Abs( v.z ) );
  }

  public static Vector3 Vector3Map( Vector3 v, Func<float, float> f ) {
    return new Vector3( f( v.x ), f( v.y ), f( v.z ) );
  }

  public static Vector3 Vector3Inverse( Vector3 v ) {
    return new Vector3( 1 / v.x, 1 / v.y, 1 / v.z );
  }

  public static Vector3 Vector3InverseScale( Vector3 v, Vector3 scale ) {
    return new Vector3( v.x / scale.x, v.y / scale.y, v.z / scale.z );
  }



  /*
   * Noise
   */

  // Return a position on a 3D perlin noise that lies between 0 and 1
  public static float PerlinNoise3D_2( float x, float y, float z ) {
    // The offsets make equal inputs like (5,5,5) sample six distinct points, e.g. (5,6) and (6,5).
    y += 1;
    z += 2;
    float XY = _perlin3DFixed( x, y );
    float XZ = _perlin3DFixed( x, z );
    float YZ = _perlin3DFixed( y, z );
    float YX = _perlin3DFixed( y, x );
    float ZX = _perlin3DFixed( z, x );
    float ZY = _perlin3DFixed( z, y );
    // For noise in 0..1, each factor sin(π·n) is 0 at n = 0 or 1 and 1 at n = 0.5. The product
    // stays in 0..1 and nears 1 only where all six samples sit near 0.5.
    return XY * XZ * YZ * YX * ZX * ZY;
  }

  static float _perlin3DFixed( float a, float b ) {
    return Mathf.Sin( Mathf.PI * Mathf.PerlinNoise( a, b ) );
  }

  public static float PerlinNoise3D( float x, float y, float z ) {
    float XY = Mathf.PerlinNoise( x, y );
    float XZ = Mathf.PerlinNoise( x, z );
    float YZ = Mathf.PerlinNoise( y, z );
    float YX = Mathf.PerlinNoise( y, x );
    float ZX = Mathf.PerlinNoise( z, x );
    float ZY = Mathf.PerlinNoise( z, y );
    // Averages the samples for all six ordered axis pairs.
    return (XY + XZ + YZ + YX + ZX + ZY) / 6;
  }
}
