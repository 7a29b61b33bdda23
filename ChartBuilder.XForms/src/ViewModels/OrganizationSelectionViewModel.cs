/*
 * Lists the current account's organizations and switches the active one through the authentication
 * service. InitializeAsync fills Organizations, and the select command then updates the IsSelected
 * and IsBusySelecting flags on the SelectableOrganization items the view binds to. On success it
 * sends LoggedInMessage and navigates to the main route. AllowPageToClose is lowered while a
 * switch request is in flight.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    public class OrganizationSelectionViewModel : FormsViewModel, IOrganizationSelectionViewModel
    {
        private readonly IAuthenticationService _authenticationService;

        public OrganizationSelectionViewModel(IAuthenticationService authenticationService)
        {
            _authenticationService = authenticationService;
            SelectOrganizationCommand = new RelayCommand<Organization>(async (Organization org) => await SelectOrganizationAsync(org));
            CloseCommand = new RelayCommand(async () => await CloseAsync());
        }

        public ICommand SelectOrganizationCommand { get; }

        public ICommand CloseCommand { get; }

        /// <summary>
        /// Starts true, so the page can be dismissed until a selection request begins.
        /// </summary>
        private bool _allowPageToClose = true;

        public bool AllowPageToClose
        {
            get => _allowPageToClose;
            set
            {
                if (_allowPageToClose == value) return;

                _allowPageToClose = value;

                RaisePropertyChanged();
            }
        }

        private ObservableCollection<SelectableOrganization> _organizations;

        public ObservableCollection<SelectableOrganization> Organizations
        {
            get => _organizations;
            private set
            {
                if (Equals(_organizations, value)) return;

                _organizations = value;
                RaisePropertyChanged(nameof(Organizations));
            }
        }

        public override Task InitializeAsync(System.Collections.Generic.Dictionary<string, string> args)
        {
            return RunIsBusyTaskAsync(LoadOrganizationsAsync);
        }

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync(true);
        }

        private async Task SelectOrganizationAsync(Organization org)
        {
            // Only one selection may run at a time: a tap while any item is busy is dropped rather
            // than queued.
            if (Organizations.Any((SelectableOrganization o) => o.IsBusySelecting)) return;

            var selectedOrg = Organizations.FirstOrDefault((SelectableOrganization o) => o.ID == org.ID);

            try
            {
                // Choosing the organization that is already active skips the service call and goes
                // straight to the main route.
                if (selectedOrg.IsSelected)
                {
                    await FormsApp.Navigation.NavigateToAsync("///main", null, false);
                    return;
                }
                selectedOrg.IsBusySelecting = true;

                AllowPageToClose = false;

                OrganizationSelectionResult orgSelectionResult = await _authenticationService.SelectOrganizationAsync(org.ID);
                AuthenticationResultType authResult = orgSelectionResult.AuthenticationResultType;

                // Cleared before the result branch, so the item stops showing progress whether the
                // switch succeeded or not.
                selectedOrg.IsBusySelecting = false;

                if (authResult == AuthenticationResultType.Authenticated)
                {
                    foreach (SelectableOrganization selectableOrg in Organizations)
                    {
                        // Exactly one item ends up selected, the one whose ID matches; every other
                        // item is cleared.
                        selectableOrg.IsSelected = selectableOrg.ID == org.ID;
                    }

                    await FormsApp.Navigation.NavigateToAsync("///main", null, false);

                    MessengerInstance.Send(new LoggedInMessage());
                }
                else
                {
                    // After a failed switch no item is marked selected, including the one that was
                    // active before.
                    foreach (SelectableOrganization selectableOrg in Organizations)
                    {
                        selectableOrg.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, and the busy flag is reset so the list accepts
                // another tap.
                selectedOrg.IsBusySelecting = false;
                App.Logger().Error(ex, "Exception occurred selecting organization");
            }
            finally
            {
                AllowPageToClose = true;
            }
        }

        private async Task LoadOrganizationsAsync()
        {
            // Built in a fresh collection and assigned once, so the view sees a single
            // Organizations change rather than one per item. With no current account the list ends
            // up empty.
            var organizations = new ObservableCollection<SelectableOrganization>();

            if (AccountProvider.CurrentAccount != null)
            {
                // The available list is refreshed from the service only when an organization is
                // already selected; otherwise the account's cached list is used as it is.
                if (AccountProvider.CurrentAccount.SelectedOrganization != null) await _authenticationService.GetOrganizationsAsync();

                foreach (Organization org in AccountProvider.CurrentAccount.AvailableOrganizations)
                {
                    var isSelected = org.ID == AccountProvider.CurrentAccount.SelectedOrganization?.ID;
                    organizations.Add(SelectableOrganization.FromDomainModel(org, isSelected));
                }
                // When the account lists no organizations, the selected one is shown alone and
                // marked selected.
                if (organizations.Count == 0)
                    organizations.Add(SelectableOrganization.FromDomainModel(AccountProvider.CurrentAccount.SelectedOrganization, true));
            }

            Organizations = organizations;
        }
    }
}
