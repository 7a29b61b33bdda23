/*
 * Help request topics: a general issue or a suggested chart change.
 */
namespace ChartBuilder.Core.Enum
{
    public enum HelpAndSupportIssue
    {
        General,
        SuggestChartChange,
    }
}
