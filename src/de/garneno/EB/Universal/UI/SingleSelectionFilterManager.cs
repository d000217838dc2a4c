/*
 * Makes one of a list of selection buttons the only selected one, like radio buttons, and forwards
 * each change as its own StateChanged event. Whenever a button reports a change, that button is
 * forced to selected and every other selected button is turned off. GetActiveFilter returns the
 * first selected button's name.
 */
using System.Collections.Generic;
using UnityEngine;
namespace de.garneno.EB.Universal.UI
{
    public class SingleSelectionFilterManager<T> where T:SelectionButton
    {
        private List<T> filters;
        private bool stateChangedChecking;
        public event StateChangedEvent StateChanged;

        public SingleSelectionFilterManager(List<T> filters)
        {
            this.filters = filters;
            foreach (T filter in this.filters)
            {
                filter.StateChanged += Filter_StateChanged;
            }
        }

        private void Filter_StateChanged(object sender, StateChangedEventArgs e)
        {
            // The cast throws if the sender is not a T; GetComponent returns the first T on the
            // sender's object.
            T senderFilter = (T)sender;
            T filter = senderFilter.gameObject.GetComponent<T>();
            if (!filter.Selected)
            {
                // Reselects a button that reported being deselected, so the current choice cannot
                // be cleared this way.
                filter.Select(true, true);
            }

            foreach (T subFilter in filters)
            {
                // Only buttons that are selected are deselected, which keeps extra Select calls
                // down.
                if (subFilter != filter && subFilter.Selected)
                    subFilter.Select(false, true);
            }
            OnStateChanged(new StateChangedEventArgs(false));
        }

        private bool AllSelected()
        {
            bool allSelected = true;
            foreach (T filter in filters)
            {
                if (!filter.Selected)
                {
                    allSelected = false;
                    break;
                }
            }
            return allSelected;
        }

        private void DeselectAll()
        {
            for (int i = 0; i < filters.Count; i++)
            {
                if (i < filters.Count - 1)
                {
                    filters[i].Select(false, true);
                }
                else
                {
                    filters[i].Select(false, false);
                }
            }
            foreach (T filter in filters)
            {
                filter.Select(false, false);
            }
        }

        public string GetActiveFilter()
        {
            foreach (T filter in filters)
            {
                if (filter.Selected)
                    return filter.GetFilterName();
            }
            // With nothing selected this fixed text is returned instead of null, so it matches no
            // real filter name.
            return ("nothing yet selected");
        }

        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
    }
}
