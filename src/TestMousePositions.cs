/*
 * Each frame, replaces mousePositions with a one-entry list holding the mouse world position
 * reported by the subscene that contains this object, or with an empty list when there is no such
 * subscene or no position.
 */
using System.Collections.Generic;
using UnityEngine;
using torrirex.common;

public class TestMousePositions : MonoBehaviour {
    public List<Vector2> mousePositions;

    void Update() {
        var current = Subscene.FindContaining(gameObject);
        if (current != null && current.TryGetMousePosition(true, out var worldPos, out _)) {
            mousePositions = new List<Vector2> { worldPos };
        } else {
            mousePositions = new List<Vector2>();
        }
    }
}
