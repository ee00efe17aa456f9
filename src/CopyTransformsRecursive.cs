using UnityEngine;

[ExecuteInEditMode]
public class CopyTransformsRecursive : MonoBehaviour
{
    public Transform copyFrom;
    public Transform copyTo;
    /// <summary>
    /// Works like an editor button: set it to true and the copy runs once, then the flag resets.
    /// </summary>
    public bool copy;
    
    void Start()
    {
        
    }
    
    void Update()
    {
        if (copy)
        {
            Copy(copyFrom, copyTo);
            copy = false;
        }
    }

    /// <summary>
    /// Children are matched by name. When names repeat, Find picks the first match, and children
    /// that are missing only log a warning.
    /// </summary>
    private void Copy(Transform from, Transform to)
    {
        // Copy the transform of the source object to the target
        TransformData.CopyTransform(from, to);
            
        // Recursively copy the transforms of each child
        foreach (Transform child in from)
        {
            var toChild = to.Find(child.name);
            if (toChild)
            {
                Copy(child, toChild);
            }
            else
            {
                Debug.LogWarning("Expected child of " + to.name + " named " + child.name);
            }
        }
    }
}
