namespace torrirex.common
{
    /// <summary>What happens to a ray hit on a display quad's plane that lies outside the quad.</summary>
    public enum QuadEdgeMode
    {
        /// <summary>Hits outside the quad are ignored.</summary>
        RequireInside,

        /// <summary>Hits outside the quad are moved onto its nearest edge.</summary>
        ClampToEdges,

        /// <summary>Hits outside the quad are kept as they are (UV below 0 or above 1).</summary>
        AllowOutside,
    }
}
