/*
 * Subcategory whose constructor sets the type to Themes.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Domain
{
    public class Theme : Subcategory
    {
        public Theme()
        {
            SubcategoryType = SubcategoryType.Themes;
        }
    }
}
