/*
 * Event data carrying the newly selected tile id; the managers raise it with -1 after a deselect.
 */
using System;

namespace de.garneno.EB.Universal.UI
{
    public class SelectionChangedEventArgs : EventArgs
    {
        private int selectedId = -1;
        public SelectionChangedEventArgs(int selectedId)
        {
            this.selectedId = selectedId;
        }

        public int SelectedId { get => selectedId; private set => selectedId = value; }
    }
}
