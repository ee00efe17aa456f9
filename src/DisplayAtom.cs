/*
 * Shows an integer atom's value in a TextMeshPro label, refreshed every frame in edit mode and
 * play mode, using "N0" formatting with group separators and no decimals.
 */
using TMPro;
using UnityAtoms.BaseAtoms;
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(TextMeshProUGUI))]
public class DisplayAtom : MonoBehaviour
{
    public IntVariable atom;
    TextMeshProUGUI text;

    void OnEnable()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        text.text = atom.Value.ToString("N0");
    }
}
