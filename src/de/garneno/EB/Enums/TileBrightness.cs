namespace de.garneno.EB.Enums
{
    /// <summary>
    /// Brightness class of a product (productinfo.Brightness). ProductInfo upper-cases the database
    /// text before parsing, while the brightness filter queries the database with the member name
    /// itself, so the database keeps these names in upper case. A ColorFilter button carries one of
    /// them as its filter name.
    /// </summary>
    public enum TileBrightness
    {
        LIGHT,
        MEDIUM,
        DARK
    }
}
