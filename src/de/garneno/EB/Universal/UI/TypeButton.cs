/*
 * A selection button whose filter name is the name of its assigned product type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace de.garneno.EB.Universal.UI
{
    public class TypeButton : SelectionButton
    {
        public PS.ProductType productType;

        public override string GetFilterName()
        {
            return productType.ToString();
        }
    }
}
