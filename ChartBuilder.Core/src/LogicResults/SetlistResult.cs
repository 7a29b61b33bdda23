/*
 * Setlist result with FetchedFromServer and SetlistNotFound flags, both starting false.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.LogicResults
{
    public class SetlistResult : LogicResult<Setlist>
    {
        public bool FetchedFromServer { get; set; }
        public bool SetlistNotFound { get; set; }
    }
}
