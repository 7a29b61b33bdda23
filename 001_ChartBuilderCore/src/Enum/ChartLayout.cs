namespace ChartBuilder.Core.Enum
{
    public enum ChartLayout
    {
        Scrolling,
        Paging
    }
}
