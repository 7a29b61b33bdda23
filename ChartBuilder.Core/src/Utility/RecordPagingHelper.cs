/*
 * Calls for another fetch when fewer than five records remain: index 96 of 100 returns true, while
 * index 95 returns false.
 */
namespace ChartBuilder.Core.Utility
{
    public static class RecordPagingHelper
    {
        public static bool MustFetchMoreRecords(int currentIndex, int totalRecords)
        {
            return (totalRecords - currentIndex) < 5;
        }
    }
}
