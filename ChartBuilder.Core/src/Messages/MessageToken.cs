/*
 * String constants named setlist and chart, for use as message tokens.
 */
namespace ChartBuilder.Core.Messages
{
    public static class MessageToken
    {
        public static string Setlist = "setlist";
        public static string Chart = "chart";
    }
}
