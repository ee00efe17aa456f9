/*
 * On start, joins every child rigidbody to every other one with a spring joint, making the bodies
 * act as one soft mass. Any existing spring joints are destroyed first so the setup can be
 * rebuilt, and every body gets the configured linear damping.
 */
using UnityEngine;

public class SoftBones : MonoBehaviour
{
    [SerializeField] float springStiffness = 1000f;
    [SerializeField] float springDamping = 100f;
    [SerializeField] float linearDamping = 100f;

    private void Start() => Setup();

    private void Setup()
    {
        var rigidbodies = GetComponentsInChildren<Rigidbody>();
        // find any previous spring joints in event we need to reset
        foreach(var bone in  rigidbodies)
        {
            var oldSprings = bone.GetComponents<SpringJoint>();
            foreach(var spring in oldSprings)
            {
                DestroyImmediate(spring);
            }
            bone.linearDamping = linearDamping;
        }
  
        foreach(var connectedBodyA in rigidbodies)
        {
            foreach(var connectedBodyB in rigidbodies)
            {
                if(connectedBodyA != connectedBodyB)
                {
                    // n bodies get n × (n − 1) joints, one from each side of every pair; e.g. 5
                    // bones make 20 springs.
                    var springJoint = connectedBodyA.gameObject.AddComponent<SpringJoint>();
                    springJoint.connectedBody = connectedBodyB;
                    springJoint.spring = springStiffness;
                    springJoint.damper = springDamping;
                    var distance =Vector3.Distance(connectedBodyA.position, connectedBodyB.transform.position);
                    // The allowed maximum is 0.1 below the starting distance, so at rest each pair
                    // is pulled slightly closer together.
                    springJoint.maxDistance =distance - 0.1f;
                    springJoint.minDistance = 0;


                }
            }
        }
    }
}
