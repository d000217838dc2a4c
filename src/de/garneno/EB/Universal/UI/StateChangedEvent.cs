namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Raised by selection buttons, filter managers and the laying-direction input when their state
    /// changes.
    /// </summary>
    public delegate void StateChangedEvent(object sender, StateChangedEventArgs e);
}
