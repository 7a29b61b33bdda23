/*
 * An async navigation contract covering route-based pushes, going back, popping to root, jumping
 * to a tab root and clearing modals, plus Suspend and Resume.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.XForms.Navigation
{
    public interface INavigationService
    {
        /// <summary>
        /// args defaults to null and modal to false, so a call with just a route pushes a non-modal
        /// page with no arguments.
        /// </summary>
        Task NavigateToAsync(string navigationRoute, 
            Dictionary<string, string> args = null,
            bool modal = false);
        Task GoBackAsync(bool closeModalNavigation = false);
        Task PopToRootAsync();
        Task NavigateToTabRootAsync(string navigationRoute);

        /// <summary>
        /// Removes all modal pages from the Xamarin Forms navigation stack
        /// while preserving all standard pages.
        /// </summary>
        Task PopAllModalsAsync();

        void Suspend();
        void Resume();
    }
}
