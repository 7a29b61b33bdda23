/*
 * Rehearsal mix error states. None is the first member, so a default-initialized value means no
 * error.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public enum RehearsalMixErrorState
    {
        None,
        Offline,
        DownloadFailed,
        PlayFailed
    }
}
