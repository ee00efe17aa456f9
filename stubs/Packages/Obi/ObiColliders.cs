// Stand-in for Obi's collider and rigidbody bridges (ObiCollider, ObiRigidbody): they only hold their settings.
using UnityEngine;

namespace Obi
{
    /// <summary>Makes a Unity collider collide with particles.</summary>
    public class ObiCollider : MonoBehaviour
    {
        public Collider sourceCollider;

        [SerializeField]
        ObiCollisionMaterial material;

        public ObiCollisionMaterial CollisionMaterial
        {
            get => material;
            set => material = value;
        }
    }

    /// <summary>Lets a Rigidbody exchange forces with particles.</summary>
    public class ObiRigidbody : MonoBehaviour
    {
    }
}
