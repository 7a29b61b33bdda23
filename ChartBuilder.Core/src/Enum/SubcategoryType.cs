/*
 * Browse subcategory kinds, from albums and artists through to the library.
 */
namespace ChartBuilder.Core.Enum
{
    public enum SubcategoryType
    {
        Albums,
        Artists,
        Genres,
        Songs,
        Themes,
        CloudCharts,
        PurchasedCharts,
        Library
    }
}
