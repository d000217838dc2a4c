namespace de.garneno.EB.Universal.UI
{
    /// <summary>
    /// Raised by a tab when its selected tile changes; SelectedId -1 means nothing is selected.
    /// </summary>
    public delegate void SelectionChangedEvent(object sender, SelectionChangedEventArgs e);
}
