/*
 * Values start at one, so a default-initialised value matches no member.
 */
namespace ChartBuilder.Core.Domain
{
    public enum DralalioSearchSortDirection
    {
        Ascending = 1,
        Descending = 2
    }
}
