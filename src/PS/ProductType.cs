namespace PS
{
    /// <summary>
    /// Product types of the catalog. The member names are the producttype.TypeName values: TypeButton
    /// and TypeFilter pass the name as it is to the type filter queries, which compare it exactly.
    /// </summary>
    public enum ProductType
    {
        Parquet,
        Laminate,
        Vinyl,
        Tile
    }
}
