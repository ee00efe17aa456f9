/*
 * Sets the sprite's sorting order from its height every frame, so lower objects draw on top; y =
 * 1.3 gives -13.
 */
using UnityEngine;

public class AxisSort : MonoBehaviour
{
    SpriteRenderer spriteRenderer;
    void OnEnable()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
    }
    void Update()
    {
        spriteRenderer.sortingOrder = Mathf.RoundToInt(transform.position.y * -10);
    }
}
