/*
 * Library filter choices of all, purchased or cloud, with values starting at one.
 */
namespace ChartBuilder.Core.Domain
{
    public enum LibraryFilterType
    {
        All = 1,
        Purchased = 2,
        Cloud = 3
    }
}
