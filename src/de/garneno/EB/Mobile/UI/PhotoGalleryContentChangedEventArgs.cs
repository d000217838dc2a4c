using System;

namespace de.garneno.EB.Mobile.UI
{
    /// <summary>
    /// Photo counts of the gallery: AvailablePhotos are done (ready or stopped by an error),
    /// WorkingPhotos are still being processed.
    /// </summary>
    public class PhotoGalleryContentChangedEventArgs : EventArgs
    {
        private int availablePhotos;
        private int workingPhotos;

        public PhotoGalleryContentChangedEventArgs(int availablePhotos, int workingPhotos)
        {
            this.availablePhotos = availablePhotos;
            this.workingPhotos = workingPhotos;
        }

        public int AvailablePhotos { get => availablePhotos; private set => availablePhotos = value; }
        public int WorkingPhotos { get => workingPhotos; private set => workingPhotos = value; }
    }
}
