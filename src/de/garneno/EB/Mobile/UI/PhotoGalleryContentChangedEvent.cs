namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Raised by the PhotoTabManager whenever a photo is added, removed or changes its status.
    /// </summary>
    public delegate void PhotoGalleryContentChangedEvent(object sender, PhotoGalleryContentChangedEventArgs e);
}
