using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    /// <summary>
    /// Paged result whose Payload is a list of Theme, starting empty.
    /// </summary>
    public class ThemeListResult : PagedListResult<Theme>
    {
    }
}
