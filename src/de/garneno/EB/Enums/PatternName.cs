namespace de.garneno.EB.Enums
{
    /// <summary>
    /// Laying patterns the floor shader can build. pattern.ShaderName in the catalog database holds
    /// these names exactly (PatternData parses them case-sensitively); PatternShaderManager.SetShader
    /// picks the pattern builder by them.
    /// </summary>
    public enum PatternName
    {
        VERBAND_PARALLEL,
        VERBAND_1ZU2,
        VERBAND_1ZU3,
        VERBAND_1ZU4,
        VERBAND_WILD,
        VERBAND_FISCHGRAT,
        VERBAND_LEITER,
        VERBAND_QUERSTAB_1ER,
        VERBAND_QUERSTAB_2ER,
        VERBAND_QUERSTAB_3ER,
        VERBAND_KISTE,
        VERBAND_KISTE_2ARTIKEL,
        VERBAND_ROLLEN,
        VERBAND_HEXAGON,
        VERBAND_HEXAGON_2ARTIKEL,
        VERBAND_HEXAGON_2ARTIKEL_02
    }
}
