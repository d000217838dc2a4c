namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Raised by a drop-down filter when its chosen value changes; a null value means no filter.
    /// </summary>
    public delegate void ValueChangedEvent(object sender, ValueChangedEventArgs e);
}
