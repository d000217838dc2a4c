namespace de.garneno.EB.Enums
{
    /// <summary>
    /// Edge profile of a tile (edgenormal.EdgeType), parsed case-sensitively by TileData.
    /// </summary>
    public enum BevelType
    {
        /// <summary>Square edges, no bevel.</summary>
        NONE,
        /// <summary>Bevel on the two long sides.</summary>
        V2,
        /// <summary>Bevel on all four sides.</summary>
        V4
    }
}
