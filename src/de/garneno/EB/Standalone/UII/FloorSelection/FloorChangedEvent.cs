namespace de.garneno.EB.Standalone.UII.FloorSelection
{
    /// <summary>
    /// Raised by the FloorSelector when the floor it points at changes.
    /// </summary>
    public delegate void FloorChangedEvent(object sender, FloorChangedEventArgs e);
}
