// Stand-in for Plundertools' CaptureTexture: a component the code switches on and off (nothing is captured here).
using UnityEngine;

namespace Plundertools
{
    /// <summary>Captures its object's texture while enabled.</summary>
    public class CaptureTexture : MonoBehaviour
    {
    }
}
