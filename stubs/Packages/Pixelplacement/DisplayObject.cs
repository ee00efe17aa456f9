// Stand-in for Pixelplacement's DisplayObject (Surge): a GameObject shown alone among its siblings.
using UnityEngine;

namespace Pixelplacement
{
    public class DisplayObject : MonoBehaviour
    {
        /// <summary>Turns this object on and its sibling display objects (same parent) off.</summary>
        public void Solo()
        {
            foreach (var other in FindObjectsByType<DisplayObject>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            {
                if (other != this && other.transform.parent == transform.parent)
                {
                    other.gameObject.SetActive(false);
                }
            }
            gameObject.SetActive(true);
        }
    }
}
