/*
 * Watches a list of selection buttons, forwards each state change from any of them as its own
 * StateChanged event, and treats selecting every button as selecting none by then deselecting them
 * all. GetActiveFilters reports the selected buttons' names. The constructor subscribes to the
 * buttons and keeps the caller's list, so buttons added to it later are checked but never
 * subscribed.
 */
using System.Collections.Generic;
using UnityEngine;
namespace de.garneno.EB.Universal.UI
{
    public class MultiSelectionFilterManager<T> where T: SelectionButton
    {
        private List<T> filters;
        private bool stateChangedChecking;
        public event StateChangedEvent StateChanged;

        public MultiSelectionFilterManager(List<T> filters)
        {
            this.filters = filters;
            foreach (T filter in this.filters)
            {
                filter.StateChanged += Filter_StateChanged;
            }
        }

        private void Filter_StateChanged(object sender, StateChangedEventArgs e)
        {
            // Raised before the all-selected check, always with false.
            OnStateChanged(new StateChangedEventArgs(false));
            // A state change raised while deselecting only forwards the event and does not run the
            // check again.
            if (!stateChangedChecking)
            {
                stateChangedChecking = true;
                if (AllSelected()){
                    DeselectAll();
                }
                stateChangedChecking = false;
            }
        }

        private bool AllSelected()
        {
            // An empty list counts as all selected; DeselectAll then has nothing to do.
            bool allSelected = true;
            foreach(T filter in filters)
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
            // All buttons but the last get Select(false, true), the last gets Select(false,
            // false), and the loop below then calls Select(false, false) on every button.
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

        /// <summary>
        /// Gets a list of strings, each string is a title for an active filter
        /// </summary>
        /// <returns></returns>
        public List<string> GetActiveFilters()
        {
            List<string> activeFilters = new List<string>();

            foreach (T filter in filters)
            {
                if (filter.Selected)
                {
                    activeFilters.Add(filter.GetFilterName());
                }
            }

            // Returns null instead of an empty list when nothing is selected; with A and C of
            // three selected it returns [A, C].
            if (activeFilters.Count > 0)
                return activeFilters;
            else
                return null;
        }

        protected virtual void OnStateChanged(StateChangedEventArgs e)
        {
            if (StateChanged != null)
                StateChanged(this, e);
        }
        /// <summary>
        /// Raises one event after deselecting, even when nothing was selected.
        /// </summary>
        public void ResetSelection()
        {
            DeselectAll();
            OnStateChanged(new StateChangedEventArgs(false));
        }
    }
}
