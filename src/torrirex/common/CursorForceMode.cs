namespace torrirex.common
{
    /// <summary>How <see cref="CursorParticleForce"/> and <see cref="CursorForceBrush"/> push particles.</summary>
    public enum CursorForceMode
    {
        /// <summary>Pushes along the cursor ray, with a strength set by the force settings.</summary>
        Radial,

        /// <summary>Pushes with the cursor's sideways motion only; a still cursor pushes nothing.</summary>
        Motion,
    }
}
