/*
 * Result orderings for catalog queries, numbered from one, so zero names none.
 */
namespace ChartBuilder.Core.Domain
{
    public enum SearchOrder
    {
        Popularity = 1,
        PopularityGlobal = 2,
        Alphabetical = 3,
        DateAdded = 4,
        Relevance = 5,
        FullAgreement = 6
    }
}
