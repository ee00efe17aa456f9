/*
 * Holds free text on an object, shown as a multi-line box in the Inspector.
 */
using UnityEngine;

public class Notes : MonoBehaviour
{
    [TextArea(3, 20)]
    public string notes;
}
