using System;
using UnityEngine;

/// <summary>
/// Connects the two boxers with a bundle of lines. It retries every LateUpdate until both hook
/// anchors exist, then creates bundleCount lines once and disables itself.
/// </summary>
public class SkinnedBoneTracker : MonoBehaviour
{
    [Header("Line Connections")]
    public ConnectionLine targetLine;

    [Header("Boxer 1 Setup")]
    public Transform ghostHandA; // Bone from Boxer 1 (Is1)
    public Transform visualHookA; // Hook from Boxer 1 (LeftHand_Attach)
    private SkinnedMeshRenderer _skinA;

    [Header("Boxer 2 Setup")]
    public Transform ghostHandB; // Bone from Boxer 2 (Is2)
    public Transform visualHookB; // Hook from Boxer 2 (LeftHand_Attach)
    private SkinnedMeshRenderer _skinB;

    private Transform _physicsHookA;
    private Transform _physicsHookB;

    [Header("Bundle Settings")]
    [Tooltip(
        "How many grouped lines to spawn from the master 'targetLine' prefab. 1 = original behavior.")]
    public int bundleCount = 3;

    [Tooltip(
        "The triangular spread radius around the invisible physics hook.")]
    public float bundleRadius = 0.05f;

    void LateUpdate()
    {
        if (_skinA == null && ghostHandA != null)
        {
            // Find the character root (Animator is usually on the root)
            var animator = ghostHandA.GetComponentInParent<Animator>();
            // Takes the first SkinnedMeshRenderer under the nearest Animator ancestor. This is
            // null when no Animator is found, which keeps the hook from spawning.
            _skinA = animator ? animator.GetComponentInChildren<SkinnedMeshRenderer>() : null;
        }

        if (_skinB == null && ghostHandB != null)
        {
            var animator = ghostHandB.GetComponentInParent<Animator>();
            _skinB = animator ? animator.GetComponentInChildren<SkinnedMeshRenderer>() : null;
        }

        if (_physicsHookA == null)
        {
            // Stays null, and is retried next frame, until the skin, the hook and a separate bone
            // with the ghost hand's name all exist.
            _physicsHookA = SpawnPhysicsHook(ghostHandA, visualHookA, _skinA);
        }

        if (_physicsHookB == null)
        {
            _physicsHookB = SpawnPhysicsHook(ghostHandB, visualHookB, _skinB);
        }

        // The moment BOTH dynamic ghost hooks are successfully found and matched to identical bones...
        if (_physicsHookA != null && _physicsHookB != null && targetLine != null)
        {
            // Bundling Logic: Spawn multiple binders locked to this exact physics hook
            for (int i = 0; i < bundleCount; i++)
            {
                // Create an invisible sub-anchor with a slight spread off the bone
                Vector2 spread = UnityEngine.Random.insideUnitCircle * bundleRadius;
                // Both ends get the same local offset, so each line keeps its spread at both
                // hands. Z is 0, so the spread lies in the hook's local XY plane.
                Vector3 localOffset = new Vector3(spread.x, spread.y, 0);

                GameObject anchorA = new GameObject($"SubAnchorA_{i}");
                anchorA.transform.SetParent(_physicsHookA, false);
                anchorA.transform.localPosition = localOffset;

                GameObject anchorB = new GameObject($"SubAnchorB_{i}");
                anchorB.transform.SetParent(_physicsHookB, false);
                anchorB.transform.localPosition = localOffset;

                ConnectionLine activeLine;
                if (i == 0)
                {
                    // Use the original master LineRenderer for the first one
                    // so you still have the authored scene prefab if you want to tweak other arcs/warps
                    activeLine = targetLine;
                }
                else
                {
                    // Spawn a clone of our connection prefab
                    GameObject newLine = Instantiate(targetLine.gameObject, targetLine.transform.parent);
                    // Clean up the duplicate tracker so it doesn't try to spawn more recursively
                    Destroy(newLine.GetComponent<SkinnedBoneTracker>());
                    // The clone copies every component on targetLine's object. Removing the
                    // tracker keeps the clone from spawning its own bundle.
                    activeLine = newLine.GetComponent<ConnectionLine>();
                }

                // Assign them to our custom unified sub-anchors so they inherit exactly from
                // the ghost bone but don't overlap each other
                activeLine.start = anchorA.transform;
                activeLine.end = anchorB.transform;
            }
            
            // Detach this manager so it stops running per-frame updates
            this.enabled = false;
        }
    }

    /// <summary>
    /// Returns null if any input is missing, if no bone shares the ghost hand's name, or if the
    /// first match is the ghost hand itself.
    /// </summary>
    Transform SpawnPhysicsHook(Transform ghostHand, Transform hook, SkinnedMeshRenderer skin)
    {
        if (ghostHand == null || hook == null || skin == null || skin.bones == null) return null;

        // The core issue with avatars is that a T-pose bone (like LeftFoot) can point
        // in a completely different direction than its animated counterpart (mixamorig:LeftFoot) during gameplay.
        Transform matchedBone = System.Array.Find(skin.bones, b => b.name == ghostHand.name);

        if (matchedBone == ghostHand || matchedBone == null)
        {
            return null;
                
        }

        // Create the dynamic physics anchor perfectly nested inside the Animated Ghost clone
        GameObject anchorObj = new GameObject("PhysHook_" + ghostHand.name);
        // The anchor is parented with local values kept. It gets the hook's position and rotation
        // relative to the ghost hand, so it keeps that same relation under the matched bone.
        anchorObj.transform.SetParent(matchedBone, false);

        // Offset it exactly as it was relative to the TPose bone when the manager first found it.
        // This handles arbitrary T-Pose bone orientations perfectly as long as both characters share the same T-pose layout.
        anchorObj.transform.localPosition = ghostHand.InverseTransformPoint(hook.position);
        anchorObj.transform.localRotation =
            Quaternion.Inverse(ghostHand.rotation) * hook.rotation;

        return anchorObj.transform;
    }
}
