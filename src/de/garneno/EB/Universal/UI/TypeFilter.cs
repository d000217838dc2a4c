/*
 * A selection button that reports the name of its product type as its filter name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.EB.Universal.UI
{
    public class TypeFilter : SelectionButton
    {
        public PS.ProductType filterType;

        public override string GetFilterName()
        {
            return filterType.ToString();
        }
    }
}
