/*
 * Captures a transform's local position, rotation and scale in a serializable object that can
 * later be written back to any transform.
 */
using UnityEngine;

[System.Serializable]
public class TransformData {
  public Vector3 localPosition;
  public Quaternion localRotation;
  public Vector3 localScale;

  public TransformData( Transform t ) {
    localPosition = t.localPosition;
    localRotation = t.localRotation;
    localScale = t.localScale;
  }

  public void CopyToTransform( Transform to ) {
    to.localPosition = this.localPosition;
    to.localRotation = this.localRotation;
    to.localScale = this.localScale;
  }

  /// <summary>
  /// Copies local values, so the world pose matches only when both transforms share a parent.
  /// </summary>
  public static void CopyTransform( Transform from, Transform to ) {
    to.localPosition = from.localPosition;
    to.localRotation = from.localRotation;
    to.localScale = from.localScale;
  }
}
