/*
 * Shows the people attached to a setlist as a paged, searchable list and lets editors switch each
 * person's viewer status on or off. FetchRecordsAsync merges each fetched page into _orgPeople,
 * sorted viewers first, and records the viewer team in _setlistTeam when no search is active.
 * UpdatePeople then shows either everyone or only that team, depending on CanEditTeam. A toggle
 * flips the person's flag, saves the whole team's IDs and flips the flag back if the save fails.
 * Demo setlists show only the signed-in account as a single page, and going offline clears every
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Logging;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Command;
using static ChartBuilder.Core.App;

namespace ChartBuilder.XForms.ViewModels
{
    public class SetlistTeamViewModel : BrowseViewModelBase, ISetlistTeamViewModel
    {
        /// <summary>
        /// It starts as an empty delegate, so raising it when nothing is subscribed does not throw.
        /// </summary>
        public event Action DuplicateSetlistRequested = () => { };

        private readonly ISetlistService _setlistService;

        /// <summary>
        /// Makes repeated InitializeAsync calls do nothing; Dispose clears it so the next
        /// initialization reloads.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// _orgPeople collects every page fetched for the current search, while _setlistTeam holds
        /// only viewers and is what gets saved.
        /// </summary>
        private List<SetlistPerson> _orgPeople;
        private List<SetlistPerson> _setlistTeam;

        private Setlist _setlist;
        private ObservableCollection<SetlistPerson> _people;
        
        public SetlistTeamViewModel(ISetlistService setlistService)
        {
            _setlistService = setlistService;

            ResetPeople();

            ToggleSetlistViewerCommand = new RelayCommand<SetlistPerson>(async (SetlistPerson person) => await ToggleSetlistViewerAsync(person));
        }


        public ICommand ToggleSetlistViewerCommand { get; }

        public Setlist Setlist
        {
            get => _setlist;
            set
            {
                if (Equals(_setlist, value)) return;

                _setlist = value;
                // CanEditTeam reads the setlist's demo flag, so it is raised whenever the setlist
                // changes.
                RaisePropertyChanged(nameof(CanEditTeam));
                RaisePropertyChanged(nameof(Setlist));
            }
        }

        public ObservableCollection<SetlistPerson> ViewingPeople
        {
            get => _people;
            private set
            {
                if (Equals(_people, value)) return;

                _people = value;
                // HasPeople and ShowEmptyState are computed from the collection, so they refresh
                // only when it is replaced; that is why the code assigns new collections instead
                // of adding to the old one.
                RaisePropertyChanged(nameof(HasPeople));
                RaisePropertyChanged(nameof(ShowEmptyState));
                RaisePropertyChanged(nameof(ViewingPeople));
            }
        }

        public bool HasPeople => ViewingPeople.Count > 0;

        public bool CanEditTeam => ResolveCanEditTeam();

        /// <summary>
        /// The empty state appears only offline, with no fetch running and nothing to show.
        /// </summary>
        public bool ShowEmptyState => !IsBusy && !HasPeople && IsOffline;

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            if (_isInitialized)
            {
                return;
            }

            ResetPeople();

            await base.InitializeAsync(args);

            _isInitialized = true;
        }

        public override void Dispose()
        {
            base.Dispose();

            SearchText = string.Empty;
            _isInitialized = false;
        }

        public void UpdateSetlist(Setlist setlist)
        {
            Setlist = setlist;

            OverrideInitializeCheck = true;
        }

        #region Helpers

        protected override async Task FetchRecordsAsync(string searchText = null, bool loadMore = true)
        {
            Logger(this).Trace($"Fetching Setlist Team list... page[{PageNumber}] Search[{searchText}]");

            // A fresh search drops the pages gathered so far, but _setlistTeam is kept so edits
            // still save against the full team.
            if (!loadMore)
            {
                _orgPeople = new List<SetlistPerson>();
                ViewingPeople = new ObservableCollection<SetlistPerson>();
            }

            // If we are dealing with a Demo Setlist, populate the ViewingPeople
            // with just the current logged in User
            if ((Setlist?.IsDemoSetlist ?? false) && CurrentAccount != null)
            {
                ViewingPeople = new ObservableCollection<SetlistPerson>
                {
                    new SetlistPerson
                    {
                        FirstName = CurrentAccount.FirstName,
                        AvatarURL = CurrentAccount.AvatarUrl,
                        IsAdmin = CurrentAccount.IsAdmin,
                        IsViewer = true,
                        Name = CurrentAccount.UserName,
                    }
                };

                TotalPages = 1; // Ensure we only ever build one page for this special case Setlist

                return;
            }

            // With no setlist there is nothing to fetch, and the lists stay as they were reset.
            if (Setlist == null)
            {
                return;
            }

            var peopleResult = await _setlistService.GetPeopleForSetlistAsync(Setlist.ID, PageNumber, searchText);

            if (peopleResult.IsSuccess)
            {
                TotalPages = peopleResult.TotalPages;

                // The merge is queued to the main thread, so this method can return before the new
                // page is added.
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var v in peopleResult.Payload)
                    {
                        _orgPeople.Add(v);
                    }

                    // Assign _orgPeople - Order it so that the viewers append to the top, then order them by name
                    _orgPeople = _orgPeople.OrderByDescending(p => p.IsViewer).ThenByDescending(p => p.IsAdmin).ThenBy(p => p.Name).ToList();

                    // The team is taken only from unfiltered results, because a search result
                    // could leave out viewers and saving that list would drop them.
                    if (String.IsNullOrEmpty(searchText))
                    {
                        _setlistTeam = _orgPeople.Where(p => p.IsViewer).OrderByDescending(p => p.IsAdmin).ToList();
                    }

                    UpdatePeople();
                });
            }
        }

        protected override void OnConnectivityChanged()
        {
            base.OnConnectivityChanged();

            if (IsOffline)
            {
                ResetPeople();
            }

            RaisePropertyChanged(nameof(ShowEmptyState));
        }

        private void UpdatePeople() => Device.BeginInvokeOnMainThread(() =>
        {
            // Editors see everyone so they can add people; other users see only the current
            // viewers.
            var listToFallbackTo = CanEditTeam ? _orgPeople : _setlistTeam;

            ViewingPeople = new ObservableCollection<SetlistPerson>(listToFallbackTo);
        });

        private async Task<bool> SaveUpdatedSetlistTeamAsync(List<SetlistPerson> setlistTeam)
        {
            var isSuccess = false;

            if (Setlist?.ID != null)
            {
                // Every remaining member's ID is sent, so the saved team is replaced as a whole
                // rather than changed one person at a time.
                var result = await _setlistService.UpdateSetlistPeopleAsync(Setlist.ID, setlistTeam.Select(v => v.ID).ToList());

                if (result.IsSuccess)
                {
                    isSuccess = true;

                    // Other listeners hear about the change only after the service reports
                    // success.
                    MessengerInstance.Send(new SetlistUpdatedMessage(Setlist, false));
                }
            }

            return isSuccess;
        }

        private Task ToggleSetlistViewerAsync(SetlistPerson person) => RunIsBusyTaskAsync(async () =>
        {
            if (!CanEditTeam)
            {
                return;
            }

            // A reported setlist cannot be changed in place; the only offered way forward is to
            // save it as a new setlist.
            if (Setlist.Reported)
            {
                var response = await UserNotifier.ShowOptionsDialogAsync(AppResources.SetlistReportedMessageText, AppResources.SetlistReportedMessageTitleText, AppResources.SaveAsNewText, AppResources.DismissText);

                if (response == AppResources.SaveAsNewText)
                {
                    this.DuplicateSetlistRequested();
                }

                return;
            }

            // Stops removal of the last admin viewer: if the team holds one admin and that admin
            // is toggled, the dialog shows and nothing changes.
            if (person.IsAdmin && person.IsViewer && _setlistTeam.Count(x => x.IsAdmin) <= 1)
            {
                await UserNotifier.ShowOptionsDialogAsync(AppResources.CantDeleteAdminDetailText, AppResources.CantDeleteAdminText, "OK");

                return;
            }

            // The shared person object is flipped first so the list shows the change at once; the
            // team is edited on a copy.
            person.IsViewer = !person.IsViewer;

            var setlistTeam = new List<SetlistPerson>(_setlistTeam);

            if (person.IsViewer)
            {
                // The ID check stops the same person being added twice.
                if (!setlistTeam.Any(x => x.ID == person.ID))
                {
                    setlistTeam.Add(person);
                }
            }
            else
            {
                setlistTeam.RemoveAll(x => x.ID == person.ID);
            }

            var wasSaved = await SaveUpdatedSetlistTeamAsync(setlistTeam);

            if (wasSaved)
            {
                // The copy replaces the team only after a successful save, so _setlistTeam matches
                // what was last stored; on failure the flag flip is undone.
                _setlistTeam = setlistTeam;
            }
            else
            {
                person.IsViewer = !person.IsViewer;
            }
        });

        private bool ResolveCanEditTeam()
        {
            // A missing setlist counts as a demo through "?? true", so editing stays off until a
            // setlist is set.
            var result = UserRole != UserRole.StaffMember && UserRole != UserRole.Viewer && !(Setlist?.IsDemoSetlist ?? true);

            return result;
        }

        private void ResetPeople()
        {
            // The constructor also calls this, so none of the lists is ever null.
            _orgPeople = new List<SetlistPerson>();
            _setlistTeam = new List<SetlistPerson>();
            ViewingPeople = new ObservableCollection<SetlistPerson>();
        }

        #endregion
    }
}
