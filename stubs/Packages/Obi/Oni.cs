// Stand-in for Obi's native-side types (namespace Oni): solver parameters and material combine modes.
namespace Oni
{
    /// <summary>Solver-wide settings, copied by value (read, change, write back).</summary>
    [System.Serializable]
    public struct SolverParameters
    {
        public enum Mode
        {
            Mode3D,
            Mode2D,
        }

        public Mode mode;
    }

    /// <summary>How two colliding materials combine a value.</summary>
    public enum MaterialCombineMode
    {
        Average,
        Maximum,
    }
}
