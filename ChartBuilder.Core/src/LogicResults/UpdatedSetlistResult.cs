/*
 * Result without a payload, carrying a HasUpdates flag and an update change note.
 */
namespace ChartBuilder.Core.LogicResults
{
    public class UpdatedSetlistResult : LogicResultBase
    {
        public bool HasUpdates { get; set; }

        public string UpdateChangeNote { get; set; }
    }
}
