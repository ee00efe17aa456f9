/*
 * Builds a two-part cup under this object: a thin open collision shell for Obi fluid, and a
 * thicker rendered cup around it. Rebuild clamps the inspector dimensions and then regenerates
 * both meshes. It attaches them to named children that later calls find again, so repeated
 * rebuilds from OnValidate or Awake reuse the same children and components instead of stacking new
 * ones. The collision mesh follows only innerRadius. The visual mesh adds wallThickness outward
 * and bottomThickness as a solid base, so the collision wall matches the radius of the visual's
 * inner wall.
 */
using UnityEngine;

/// <summary>
/// Procedural cylindrical Obi cup: a tiny collision shell plus a wider visual cylinder.
/// Builds CupCollider (MeshCollider flat floor + inner walls) and CupVisual (outer wall + thick floor).
/// </summary>
[ExecuteAlways]
public class CoffeeCupGeometry : MonoBehaviour
{
    /// <summary>
    /// Children are looked up by these exact names, so renaming one in the hierarchy makes the next
    /// rebuild create a new child beside it.
    /// </summary>
    const string ColliderChildName = "CupCollider";
    const string VisualChildName = "CupVisual";

    /// <summary>
    /// innerRadius is the radius of the inner surface and is used by both meshes; the outer wall
    /// sits at innerRadius + wallThickness.
    /// </summary>
    [Header("Cup dimensions (metres)")]
    public float innerRadius = 0.065f;

    public float height = 0.10f;
    public float wallThickness = 0.004f;
    public float bottomThickness = 0.005f;

    /// <summary>
    /// The range only limits the inspector slider; Rebuild separately enforces a minimum of 12 and
    /// sets no upper cap.
    /// </summary>
    [Range(12, 64)]
    public int segments = 32;

    [Header("Visual")]
    public Material cupMaterial;

    /// <summary>
    /// Because of ExecuteAlways this also runs in edit mode, so inspector edits rebuild the meshes
    /// at once.
    /// </summary>
    void OnValidate()
    {
        Rebuild();
    }

    void Awake()
    {
        Rebuild();
    }

    public void Rebuild()
    {
        // The floors keep every dimension positive so no ring collapses to a point.
        // bottomThickness is capped at half the height: at height 0.10 a value of 0.005 stays
        // 0.005, while 0.08 becomes 0.05.
        innerRadius = Mathf.Max(0.01f, innerRadius);
        height = Mathf.Max(0.01f, height);
        wallThickness = Mathf.Max(0.001f, wallThickness);
        bottomThickness = Mathf.Clamp(bottomThickness, 0.001f, height * 0.5f);
        segments = Mathf.Max(12, segments);

        // Clamping has to finish before either mesh is built, because both builders read these
        // fields directly.
        SetupColliderChild();
        SetupVisualChild();
    }

    void SetupColliderChild()
    {
        var col = GetOrCreateChild(ColliderChildName);
        // Only the inner radius feeds the collision shell, so it models the surface the fluid
        // touches from inside.
        var mesh = BuildInnerCollisionMesh(innerRadius, height, segments);
        mesh.name = "CoffeeCupInnerCollision";

        var mf = GetOrAdd<MeshFilter>(col.gameObject);
        mf.sharedMesh = mesh;

        var mc = GetOrAdd<MeshCollider>(col.gameObject);
        mc.sharedMesh = mesh;
        // It stays non-convex because a convex collider would use the hull of the open cup, which
        // closes the mouth and fills the interior.
        mc.convex = false;

        // Points Obi at the MeshCollider configured just above, which carries the same mesh as the
        // filter.
        var obiCol = GetOrAdd<Obi.ObiCollider>(col.gameObject);
        obiCol.sourceCollider = mc;
    }

    void SetupVisualChild()
    {
        var vis = GetOrCreateChild(VisualChildName);
        var outerR = innerRadius + wallThickness;
        var mesh = BuildOuterVisualMesh(innerRadius, outerR, height, bottomThickness, segments);
        mesh.name = "CoffeeCupOuterVisual";

        var mf = GetOrAdd<MeshFilter>(vis.gameObject);
        mf.sharedMesh = mesh;

        var mr = GetOrAdd<MeshRenderer>(vis.gameObject);
        // A null material leaves whatever material the renderer already has.
        if (cupMaterial != null)
        {
            mr.sharedMaterial = cupMaterial;
        }
    }

    static Transform GetOrCreateChild(Transform parent, string name)
    {
        // Find with a plain name searches only direct children.
        var existing = parent.Find(name);
        if (existing != null)
        {
            return existing;
        }

        var child = new GameObject(name);
        // Passing false keeps the child at the parent's origin with identity local rotation and
        // unit scale, and the meshes' local coordinates rely on that.
        child.transform.SetParent(parent, false);
        return child.transform;
    }

    Transform GetOrCreateChild(string name)
    {
        return GetOrCreateChild(transform, name);
    }

    /// <summary>
    /// Returns the existing component of type T or adds one, so setup code can run any number of
    /// times without duplicating components.
    /// </summary>
    static T GetOrAdd<T>(GameObject go) where T : Component
    {
        if (!go.TryGetComponent<T>(out var comp))
        {
            comp = go.AddComponent<T>();
        }

        return comp;
    }

    /// <summary>
    /// Tiny cup volume: flat floor + cylindrical inner wall.
    /// </summary>
    public static Mesh BuildInnerCollisionMesh(float radius, float cupHeight, int seg)
    {
        // 0: center floor; 1..seg: rim floor; +seg: wall bottom; +2seg: wall top
        var verts = new Vector3[1 + seg * 3];
        var tris = new int[seg * 12];
        var ti = 0;

        // Centre of the floor fan at the local origin; the cup stands on y = 0 and opens upward to
        // cupHeight.
        verts[0] = Vector3.zero;

        for (var i = 0; i < seg; i++)
        {
            // Angle for ring slot i, starting on +X and sweeping toward +Z; with 32 segments each
            // step is 11.25 degrees.
            var a = (i / (float)seg) * Mathf.PI * 2f;
            var x = Mathf.Cos(a) * radius;
            var z = Mathf.Sin(a) * radius;
            var xz = new Vector3(x, 0f, z);

            var floorRim = 1 + i;
            var wallBot = 1 + seg + i;
            var wallTop = 1 + seg * 2 + i;

            verts[floorRim] = xz;
            // The floor rim and wall bottom share a position but are separate vertices, so
            // RecalculateNormals keeps a sharp crease at the corner instead of averaging the floor
            // and wall normals.
            verts[wallBot] = xz;
            verts[wallTop] = new Vector3(x, cupHeight, z);
        }

        for (var i = 0; i < seg; i++)
        {
            // Wraps the last segment back to slot 0 to close the ring; for seg = 32, i = 31 gives
            // ip = 0.
            var ip = (i + 1) % seg;
            var floorI = 1 + i;
            var floorI1 = 1 + ip;
            var botI = 1 + seg + i;
            var botI1 = 1 + seg + ip;
            var topI = 1 + seg * 2 + i;
            var topI1 = 1 + seg * 2 + ip;

            // Floor (CCW seen from above)
            tris[ti++] = 0;
            tris[ti++] = floorI;
            tris[ti++] = floorI1;

            // Wall (inward + open top)
            tris[ti++] = botI;
            tris[ti++] = botI1;
            tris[ti++] = topI;
            tris[ti++] = botI1;
            tris[ti++] = topI1;
            tris[ti++] = topI;
        }

        var mesh = new Mesh { name = "CoffeeCupInnerCollision" };
        // 32-bit indices are needed only past 65535 vertices, which for 1 + 3·seg vertices means
        // seg of at least 21845.
        if (verts.Length > 65535)
        {
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }

        mesh.vertices = verts;
        mesh.triangles = tris;
        // Normals are derived from triangle winding, so the index order chosen above sets their
        // direction.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }

    /// <summary>
    /// Thick profile: outer wall + thick floor (visible from outside the cup).
    /// </summary>
    public static Mesh BuildOuterVisualMesh(float innerR, float outerR, float cupHeight, float floorThickness, int seg)
    {
        // 0: center floor bottom; 1..seg: outer rim floor; +seg: outer top; +2seg: inner top;
        // +3seg: inner bottom (wall/floor junction); +4seg: floor rim top (wall/floor junction); +5seg: inner top (second copy)
        // Six rings plus the bottom centre; the extra slot at totalVerts is the floor-top centre.
        // For 32 segments that is 194 vertices.
        var totalVerts = 1 + seg * 6;
        var verts = new Vector3[totalVerts + 1];
        // Each segment adds exactly 24 indices (floor bottom 3, floor top 3, outer wall 6, inner
        // wall 6, rim 6), so 32 segments fill 768.
        var tris = new System.Collections.Generic.List<int>(seg * 24);

        verts[0] = Vector3.zero;
        // The floor-top centre is raised by floorThickness, so the visible floor is a solid slab
        // from y = 0 to y = floorThickness.
        verts[totalVerts] = new Vector3(0f, floorThickness, 0f);

        for (var i = 0; i < seg; i++)
        {
            var a = (i / (float)seg) * Mathf.PI * 2f;
            var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));

            var outerFloorRim = 1 + i;
            var outerTop = 1 + seg + i;
            var innerTop = 1 + seg * 2 + i;
            var innerBot = 1 + seg * 3 + i;
            var floorRimTop = 1 + seg * 4 + i;
            var innerTopCopy = 1 + seg * 5 + i;

            // Point on the inner radius at floor-top height, where the inner wall meets the floor
            // top.
            var floorRimOuter = dir * innerR + Vector3.up * floorThickness;
            var innerWallTop = dir * innerR + Vector3.up * cupHeight;

            verts[outerFloorRim] = dir * outerR;
            verts[outerTop] = dir * outerR + Vector3.up * cupHeight;
            verts[innerTop] = innerWallTop;
            verts[innerBot] = floorRimOuter;
            // The junction ring and the inner-top ring are each written twice so the floor, inner
            // wall and rim own separate vertices and keep hard edges; the outer floor and outer
            // top rings are shared and shade smoothly across their edges.
            verts[floorRimTop] = floorRimOuter;
            verts[innerTopCopy] = innerWallTop;
        }

        for (var i = 0; i < seg; i++)
        {
            var ip = (i + 1) % seg;
            var outerFloorI = 1 + i;
            var outerFloorI1 = 1 + ip;
            var outerTopI = 1 + seg + i;
            var outerTopI1 = 1 + seg + ip;
            var innerTopI = 1 + seg * 2 + i;
            var innerTopI1 = 1 + seg * 2 + ip;
            var innerBotI = 1 + seg * 3 + i;
            var innerBotI1 = 1 + seg * 3 + ip;
            var floorTopI = 1 + seg * 4 + i;
            var floorTopI1 = 1 + seg * 4 + ip;
            var innerTopCopyI = 1 + seg * 5 + i;
            var innerTopCopyI1 = 1 + seg * 5 + ip;

            // Thick floor bottom
            tris.Add(0);
            tris.Add(outerFloorI);
            tris.Add(outerFloorI1);

            // Thick floor top
            tris.Add(totalVerts);
            // The floor top lists i+1 before i, the reverse of the floor-bottom order, so the two
            // floor faces point in opposite directions.
            tris.Add(innerBotI1);
            tris.Add(innerBotI);

            // Outer wall
            tris.Add(outerFloorI);
            tris.Add(outerTopI);
            tris.Add(outerFloorI1);
            tris.Add(outerFloorI1);
            tris.Add(outerTopI);
            tris.Add(outerTopI1);

            // Inner wall
            tris.Add(floorTopI);
            // Builds from the copied rings, not the floor-top or rim rings, so the wall's normals
            // are not blended with theirs.
            tris.Add(floorTopI1);
            tris.Add(innerTopCopyI);
            tris.Add(floorTopI1);
            tris.Add(innerTopCopyI1);
            tris.Add(innerTopCopyI);

            // Rim
            tris.Add(outerTopI);
            // A flat ring at cupHeight that bridges the outer radius to the inner radius and
            // closes the top of the wall thickness.
            tris.Add(innerTopI);
            tris.Add(outerTopI1);
            tris.Add(outerTopI1);
            tris.Add(innerTopI);
            tris.Add(innerTopI1);
        }

        var mesh = new Mesh { name = "CoffeeCupOuterVisual" };
        // The vertex count here is 2 + 6·seg, so 32-bit indices are needed only when seg is 10923
        // or more.
        if (verts.Length > 65535)
        {
            mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }

        mesh.vertices = verts;
        mesh.triangles = tris.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
