using de.garneno.EB.Enums;

namespace de.garneno.EB.Universal.UI
{
    public class ColorFilter : SelectionButton
    {
        public TileBrightness brightness;

        /// <summary>
        /// The enum name is used as the filter key; CatalogManager parses it back to a TileBrightness.
        /// </summary>
        public override string GetFilterName()
        {
            return brightness.ToString();
        }
    }
}
