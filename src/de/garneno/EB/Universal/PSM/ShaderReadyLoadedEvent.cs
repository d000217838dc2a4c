namespace de.garneno.EB.Universal.PSM
{
    /// <summary>
    /// Raised by a PatternShaderManager once a selection has been applied to its floor.
    /// </summary>
    public delegate void ShaderReadyLoadedEvent(object sender);
}
