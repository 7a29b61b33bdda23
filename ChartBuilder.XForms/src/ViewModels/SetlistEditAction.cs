/*
 * Actions that can be taken on a setlist. None is the first member, so an unset value means no
 * action.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public enum SetlistEditAction
    {
        None,
        EditDetails,
        NotifyTeam,
        Duplicate,
        Delete,
        Open,
        ViewNote,
        SaveToCloud,
        Restore,
        CheckForChartUpdates,
    }
}
