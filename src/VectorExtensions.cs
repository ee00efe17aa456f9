/*
 * Extension methods that pick two components of a Vector3, either as a Vector2 or as a Vector3
 * with the third zeroed, plus component-wise division.
 */
using UnityEngine;

static class VectorExtensions
{
    public static Vector2 XY(this Vector3 v)
    {
        return new(v.x, v.y);
    }
    
    public static Vector2 XZ(this Vector3 v)
    {
        return new(v.x, v.z);
    }

    public static Vector2 YZ(this Vector3 v)
    {
        return new(v.y, v.z);
    }

    /// <summary>
    /// Flattens onto the XY plane but keeps a Vector3, for use in 3D math.
    /// </summary>
    public static Vector3 XY3(this Vector3 v)
    {
        return new(v.x, v.y, 0);
    }

    public static Vector3 XZ3(this Vector3 v)
    { 
        return new(v.x, 0, v.z);
    }

    public static Vector3 YZ3(this Vector3 v)
    {
        return new(0, v.y, v.z);
    }

    /* For some reason, C# doesn't allow Vector3/Vector3, so we add it manually. */
    public static Vector3 Divide(this Vector3 v, Vector3 other)
    {
        // Divides each component separately: (6, 8, 9) by (2, 4, 3) gives (3, 2, 3); a zero
        // divisor gives infinity or NaN under float rules.
        return new(v.x/other.x, v.y/other.y, v.z/other.z);
    }
}
