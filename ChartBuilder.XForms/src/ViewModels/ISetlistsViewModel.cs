/*
 * Adds a single settable team-member limit to the shared view model contract.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public interface ISetlistsViewModel : IViewModel
    {
        int MaxTeamMembers { get; set; }
    }
}
