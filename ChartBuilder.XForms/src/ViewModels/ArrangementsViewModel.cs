/*
 * Keeps two per-library caches of named arrangements, both keyed by library ID: one holds list
 * items that are broadcast to other views, the other holds option view models bound to the
 * selection popup. InitializeAsync fills both caches for a set of setlist charts through the
 * arrangements service, then completes a TaskCompletionSource that GetArrangementsForChartAsync
 * waits on. ChartSelectedAsync then picks the current library, and every later command (select,
 * duplicate, rename, delete, save, refresh, restore) works against _libraryID. Each command calls
 * the service and then keeps both caches, the visible ArrangementOptions collection and
 * SelectedArrangement in step before messages go out through App.Messenger. When offline, the
 * lists shown or sent are cut down to downloaded arrangements plus the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;

using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Domain.Arrangements;
using ArrangementSection = ChartBuilder.Core.Domain.Arrangements.ArrangementSection;
using Arrangement = ChartBuilder.Core.Domain.Arrangements.Arrangement;
using ChartBuilder.Core.LogicResults;
using GalaSoft.MvvmLight.Command;
using ChartBuilder.XForms.Pages;

namespace ChartBuilder.XForms.ViewModels
{
    public class ArrangementsViewModel : FormsViewModel, IArrangementsViewModel
    {
        /// <summary>
        /// ID 0 marks the built-in default arrangement; every library's cached list gets it at
        /// index 0, and its sections are never fetched from the service.
        /// </summary>
        public static int DEFAULT_ARRANGEMENT_OPTION_ID { get; } = 0;
        public static int DEFAULT_ARRANGEMENT_VERSION { get; } = 0;
        /// <summary>
        /// Static, so the counter is shared by all instances; it numbers the suggested name in
        /// SaveAsNewAsync, e.g. "{NewArrangementText} 1" and then "{NewArrangementText} 2".
        /// </summary>
        private static int TEMPID { get; set; } = 1;

        private IArrangementsService _arrangementsService { get; }
        private IUserNotifier _userNotifier { get; }
        /// <summary>
        /// Completed by SetArrangements on success and on exception alike, so awaiting callers are
        /// always released once a load ends; a fresh source replaces it only when the old one has
        /// already completed.
        /// </summary>
        private TaskCompletionSource<bool> _initializationTaskCompletionSource { get; set; } = new TaskCompletionSource<bool>();
        /// <summary>
        /// One-slot semaphore so overlapping SetArrangements calls rebuild the dictionaries one at
        /// a time rather than interleaving.
        /// </summary>
        private SemaphoreSlim _mutex { get; } = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Library of the current chart, set in ChartSelectedAsync and used as the dictionary key
        /// and service argument everywhere after; 0 means the chart has no saved setlist, which
        /// SaveAsNewAsync checks.
        /// </summary>
        private int _libraryID { get; set; }
        public event Action PopupOpenRequested;
        public event Action PopupCloseRequested;
        public event Action ShowLoadingRequested;
        public event Action HideLoadingRequested;

        /// <summary>
        /// Either the very collection instance stored in _arrangementOptions for the current
        /// library, or a new filtered copy when offline; removing or adding on a filtered copy does
        /// not change the cached one.
        /// </summary>
        public ObservableCollection<ArrangementOptionViewModel> ArrangementOptions { get; set; } = new ObservableCollection<ArrangementOptionViewModel>();
        //placing the ArrangementOptions(also used for UI) into the dictionary, but still storing older ArrangementOptions list
        private IDictionary<int, ObservableCollection<ArrangementOptionViewModel>> _arrangementOptions { get; set; } = new Dictionary<int, ObservableCollection<ArrangementOptionViewModel>>();
        //arrangement options will be lists and not observable objects.
        private IDictionary<int, List<ArrangementListItem>> _chartArrangements { get; set; } = new Dictionary<int, List<ArrangementListItem>>();
        /// <summary>
        /// Written inside SelectArrangement's main-thread action, so it holds the last arrangement
        /// whose selection has actually run; ArrangementSelectedAsync reverts to it when fetching
        /// sections fails.
        /// </summary>
        private ArrangementOptionViewModel _previouslySelectedArrangement { get; set; }

        public ICommand ToggleEditArrangementsCommand { get; }
        public ICommand OpenArrangementSelectionCommand { get; }
        public ICommand CloseArrangementSelectionCommand { get; }
        public ICommand DeleteArrangementCommand { get; }
        public ICommand SelectArrangementCommand { get; }
        public ICommand RefreshArrangementsCommand { get; }
        public ICommand DuplicateCommand { get; }
        public ICommand EditNameCommand { get; }
        public ICommand RestoreArrangementCommand { get; }
        /// <summary>
        /// These flags use Set so the UI is told about a change only when the stored value differs.
        /// </summary>
        public bool IsEditing { get; set => Set(ref field, value); }
        public bool IsArrangementSelectionShowing { get; set => Set(ref field, value); }
        public bool IsRefreshingArrangements { get; private set => Set(ref field, value); }
        public bool IsSavingToCloud { get; private set => Set(ref field, value); }
        public bool DidSaveToCloud { get; private set => Set(ref field, value); }
        
        public bool IsArrangementUpdateAvailable { get; private set => Set(ref field, value); }
        /// <summary>
        /// Assigned only through SelectArrangement; the two dependent flags are re-raised only when
        /// Set reports a real change.
        /// </summary>
        public ArrangementOptionViewModel SelectedArrangement { get; private set 
            {
                if (!Set(ref field, value))
                    return;
                
                RaisePropertyChanged(nameof(IsSelectedArrangementDefault));
                RaisePropertyChanged(nameof(IsSaveToCloudDisabled));
            }
        }
        /// <summary>
        /// A null selection counts as default, so saving over an existing arrangement stays
        /// disabled until a named one is chosen.
        /// </summary>
        public bool IsSelectedArrangementDefault => SelectedArrangement == null || SelectedArrangement.ID == DEFAULT_ARRANGEMENT_OPTION_ID;
        /// <summary>
        /// Set from InitializeAsync; the three cloud flags below derive from it and are re-raised
        /// with it.
        /// </summary>
        public bool IsDemoMode { get; private set 
            {
                if (!Set(ref field, value))
                    return;

                RaisePropertyChanged(nameof(IsRestoreFromCloudDisabled));
                RaisePropertyChanged(nameof(IsSaveToCloudDisabled));
                RaisePropertyChanged(nameof(IsSaveAsNewDisabled));
            }
        }

        public bool IsRestoreFromCloudDisabled => IsDemoMode;
        /// <summary>
        /// Example: default selected and not demo gives true; arrangement ID 5 selected in demo
        /// mode gives true; ID 5 outside demo mode gives false.
        /// </summary>
        public bool IsSaveToCloudDisabled => IsSelectedArrangementDefault || IsDemoMode;
        public bool IsSaveAsNewDisabled => IsDemoMode;

        public ArrangementsViewModel(IArrangementsService arrangementsService, IUserNotifier userNotifier)
        {
            _arrangementsService = arrangementsService;
            _userNotifier = userNotifier;

            ToggleEditArrangementsCommand = new RelayCommand(ToggleEditArrangements);
            OpenArrangementSelectionCommand = new RelayCommand(OpenArrangementSelection);
            CloseArrangementSelectionCommand = new RelayCommand(CloseArrangementSelection);
            // Parameterized commands receive the tapped ArrangementOptionViewModel; each async
            // lambda awaits the matching private method.
            DeleteArrangementCommand = new RelayCommand<ArrangementOptionViewModel>(async (a) => await DeleteArrangementAsync(a));
            SelectArrangementCommand = new RelayCommand<ArrangementOptionViewModel>(async (a) => await SelectArrangementAndNotifyAsync(a, ArrangementUpdatedMessage.ChangeType.Selected));
            RefreshArrangementsCommand = new RelayCommand(async() => await RefreshArrangementsAsync());
            DuplicateCommand = new RelayCommand<ArrangementOptionViewModel>(async (a) => await DuplicateAsync(a));
            EditNameCommand = new RelayCommand<ArrangementOptionViewModel>(async (a) => await EditArrangementNameAsync(a));
            RestoreArrangementCommand = new RelayCommand(async() => await RestoreArrangementAsync());
        }

        public override void RegisterEvents()
        {
            base.RegisterEvents();

            // Registered under the view-model token, so only ArrangementUpdatedMessage instances
            // sent with that token reach HandleArrangementUpdatedMessage.
            App.Messenger.Register<ArrangementUpdatedMessage>(this, ArrangementUpdatedMessage.ArrangementsViewModelToken, HandleArrangementUpdatedMessage);
        }

        public override void UnregisterEvents()
        {
            App.Messenger.Unregister<ArrangementUpdatedMessage>(this, ArrangementUpdatedMessage.ArrangementsViewModelToken, HandleArrangementUpdatedMessage);

            base.UnregisterEvents();
        }

        /// <summary>
        /// Switches the view model to the chart's library, chooses which options to show and
        /// selects the requested arrangement without fetching its sections.
        /// </summary>
        public async Task ChartSelectedAsync(Chart chart, int arrangementID = 0, int arrangementVersion = 1)
        {//this called when switching between songs in the practice and when logging in
            if (_arrangementOptions is null)
                return;

            _libraryID = chart.LibraryID; //set library ID for future requests

            if (_arrangementOptions.ContainsKey(_libraryID))
            {
                // Online the cached collection itself is shown; offline a filtered copy keeps
                // downloaded items plus the requested ID, e.g. IDs 0 (downloaded), 5 and 7 with
                // arrangementID 7 give 0 and 7.
                ArrangementOptions = App.Connectivity.IsConnected ? _arrangementOptions[_libraryID] :
                _arrangementOptions[_libraryID].Where(x => x.IsDownloaded || x.ID == arrangementID).AsObservableCollection();

                var selectedArrangement = ArrangementOptions.FirstOrDefault(x => x.ID == arrangementID);

                // Example: the cached option has version 3 and the chart holds version 2, giving
                // true; an arrangement that is not found gives false.
                IsArrangementUpdateAvailable = selectedArrangement != null && selectedArrangement.Version > arrangementVersion; 

                // SelectedAsOriginalVersion skips the already-selected shortcut and the section
                // fetch, but still sends an ArrangementUpdatedMessage.
                if (selectedArrangement != null)
                    await SelectArrangementAndNotifyAsync(selectedArrangement, ArrangementUpdatedMessage.ChangeType.SelectedAsOriginalVersion);
            }
            else
            {
                // Fallback path: shows only a fresh default option, which is not stored in either
                // dictionary.
                App.Logger().Error($"Arrangement options not found in dictionary for chart {chart.ID} ({chart.Title} by {chart.Artist}) with libraryID: {_libraryID}");

                //should never get here, we should create the default entry and dictionary entry when showing charts, etc.
                var defaultArrangement = CreateDefaultOption();

                ArrangementOptions = new ObservableCollection<ArrangementOptionViewModel>()
                {
                    defaultArrangement
                };

                SelectArrangement(defaultArrangement);
            }
        }

        public Task InitializeAsync(bool isDemoMode, params SetlistChart[] charts)
        {
            // Demo mode is set before loading so the cloud flags are correct while arrangements
            // arrive.
            IsDemoMode = isDemoMode;
            return SetArrangements(charts);
        }
        protected override void OnConnectivityChanged()
        {
            // Does nothing unless both caches hold the current library.
            if (!_chartArrangements.TryGetValue(_libraryID, out var arrangements) ||
                !_arrangementOptions.TryGetValue(_libraryID, out var options))
                return;

            if (!App.Connectivity.IsConnected)
            {
                // List items keep the selection by ID while options keep it by IsSelected flag;
                // both keep the current choice visible offline.
                arrangements = arrangements.Where(x => x.IsDownloaded || x.ID == SelectedArrangement?.ID).ToList();
                options = options.Where(x => x.IsDownloaded || x.IsSelected).AsObservableCollection();
            }

            // Online this restores the full cached collection instance that an earlier offline
            // filter replaced.
            ArrangementOptions = options;
            App.Messenger.Send(new ArrangementsUpdatedMessage(arrangements, SelectedArrangement?.ID ?? 0));
        }

        public async Task<IEnumerable<ArrangementListItem>> GetArrangementsForChartAsync(int libraryID, int selectedArrangementID)
        {
            // Waits for the current SetArrangements run, so callers never read half-built
            // dictionaries.
            await _initializationTaskCompletionSource.Task;

            // An unknown library still yields a one-item list holding only the default.
            if (_chartArrangements is null || !_chartArrangements.TryGetValue(libraryID, out var arrangements))
                arrangements = new List<ArrangementListItem>() {CreateDefaultListItem()};
            else if (!App.Connectivity.IsConnected)
#pragma warning disable IDE0008 // Use explicit type
                arrangements = arrangements.Where(x => x.IsDownloaded || x.ID == selectedArrangementID).ToList();
#pragma warning restore IDE0008 // Use explicit type

            return arrangements;
        }
 
        /// <summary>
        /// With no selection or the default selected, this saves as a new arrangement; otherwise it
        /// overwrites the selected arrangement with the given sections and, on success, reloads the
        /// list.
        /// </summary>
        public async Task<bool> SaveToCloudAsync(IList<SetlistSongSection> sections)
        {
            // Covers demo mode and the default selection; nothing is shown to the user in that
            // case.
            if (IsSaveToCloudDisabled)
                return false;
            
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return false;
            }

            IsSavingToCloud = true;

            bool success;

            if (SelectedArrangement is null || SelectedArrangement.ID == DEFAULT_ARRANGEMENT_OPTION_ID)
            {
                success = await SaveAsNewAsync(sections);
            }
            else
            {
                var result = await _arrangementsService.UpdateAsync(SelectedArrangement.ID, _libraryID, SelectedArrangement.Title, sections);

                success = result.IsSuccess;

                if (!success)
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ArrangementSyncFailureMessageText, AppResources.ArrangementSyncFailureTitleText, "OK");

                    App.Logger().Error($"Error updating arrangement id: {SelectedArrangement.ID}");
                }
                else
                {
                    // Reloads from the service so the cached versions and titles match what was
                    // just saved.
                    await RefreshArrangementsAsync();

                    IsSavingToCloud = false;

                    DidSaveToCloud = true;

                    // Not awaited: DidSaveToCloud drops back to false about 1000 ms later on a
                    // background task, giving a short confirmation state.
                    Task.Run(async() =>
                    {
                        await Task.Delay(1000);

                        DidSaveToCloud = false;
                    });
                }
            }

            IsSavingToCloud = false;

            return success;
        }

        /// <summary>
        /// Prompts for a name, creates the arrangement on the service, adds it to both caches,
        /// selects it and broadcasts Added.
        /// </summary>
        public async Task<bool> SaveAsNewAsync(IList<SetlistSongSection> sections)
        {
            if (SelectedArrangement is null || IsSaveAsNewDisabled)
                return false; //this shouldn't happen as the buttons should be disabled

            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return false;
            }

            //If there is a libraryID of 0, we don't actually have a setlist so we can't save the chord
            if (_libraryID == 0)
            {
                // Offers to save the setlist first; the arrangement is not saved whichever choice
                // is made.
                await PromptToSaveSetlistAsync();
                return false;
            }

            var arrangementName = await GetNameFromUser($"{AppResources.NewArrangementText} {TEMPID}");

            // An empty or cancelled name stops here, before the saving flag is set and before
            // TEMPID advances.
            if (string.IsNullOrWhiteSpace(arrangementName))
                return false;

            IsSavingToCloud = true;

            var createResult = await _arrangementsService.CreateAsync(_libraryID, arrangementName, sections);

            if (createResult.IsSuccess)
            {

                // Also points ArrangementOptions back at the cached collection, so an
                // offline-filtered view is replaced.
                var arrangementOption = AddArrangementToLists(createResult);

                SelectArrangement(arrangementOption);

                //Messaging to update setlist views
                App.Messenger.Send(new ArrangementUpdatedMessage(arrangementOption.ID, arrangementOption.Title, ArrangementUpdatedMessage.ChangeType.Added));

                await App.UserNotifier.ShowNotificationDialogAsync(AppResources.SavedText, "res:addedCheckmark.svg", 1000d);
            }
            else
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.ArrangementSyncFailureMessageText, AppResources.ArrangementSyncFailureTitleText, "OK");
                App.Logger().Error("Error saving new arrangement to cloud");
            }

            IsSavingToCloud = false;

            // Advances on both success and failure of the create call, so the next suggested name
            // differs either way.
            TEMPID++;

            return createResult.IsSuccess;
        }

        /// <summary>
        /// Copies an arrangement by fetching its sections and creating a new arrangement with them
        /// under a name the user enters.
        /// </summary>
        private async Task DuplicateAsync(ArrangementOptionViewModel arrangement)
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }

            // The default has no stored sections, so it cannot be duplicated.
            if (arrangement is null || arrangement.ID == DEFAULT_ARRANGEMENT_OPTION_ID)
                return;

            var name = await GetNameFromUser(arrangement.Title + " " + AppResources.CopyText);

            if (!string.IsNullOrWhiteSpace(name))
            {
                var detailResult = await _arrangementsService.GetAsync(arrangement.ID);

                if (detailResult.IsSuccess && detailResult.Payload is object) //create the new arrangement
                {
                    // Only SongSectionID and SectionID are carried over, in the order the service
                    // returns the sections.
                    var arrangementSections = detailResult.Payload.Sections.Select(s => new SetlistSongSection() { SongSectionID = s.SongSectionID, SectionID = s.SectionID }).ToList();

                    var createResult = await _arrangementsService.CreateAsync(_libraryID, name, arrangementSections);

                    // The cache check is needed because AddArrangementToLists indexes both
                    // dictionaries directly by _libraryID.
                    if (createResult.IsSuccess && createResult.Payload is object && _arrangementOptions.ContainsKey(_libraryID))
                    {
                        var arrangementOption = AddArrangementToLists(createResult);

                        SelectArrangement(arrangementOption);

                        //Messaging to update setlist views
                        App.Messenger.Send(new ArrangementUpdatedMessage(createResult.Payload.ID, createResult.Payload.Title, ArrangementUpdatedMessage.ChangeType.Added));

                        return;
                    }
                }

                // Reached when the fetch or the create fails; a cancelled name shows nothing.
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, "OK");
            }
        }

        /// <summary>
        /// Opens the shared name prompt with validation text and a save button, prefilled with
        /// initialValue.
        /// </summary>
        private Task<string> GetNameFromUser(string initialValue)
            => _userNotifier.GetInputFromUser(AppResources.NameYourArrangementText, initialValue, AppResources.ArrangementValidationText, AppResources.SaveText);

        /// <summary>
        /// Rebuilds both caches from scratch for the given charts; libraries from an earlier load
        /// are dropped.
        /// </summary>
        private async Task SetArrangements(SetlistChart[] charts)
        {
            // A source that is still pending is reused, so callers already waiting are released by
            // this run too.
            if (_initializationTaskCompletionSource.Task.IsCompleted)
                _initializationTaskCompletionSource = new TaskCompletionSource<bool>();

            try
            {
                await _mutex.WaitAsync();

                // New dictionaries are created rather than cleared, so collections handed out
                // earlier are left as they were.
                _chartArrangements = new Dictionary<int, List<ArrangementListItem>>();
                _arrangementOptions = new Dictionary<int, ObservableCollection<ArrangementOptionViewModel>>();

                foreach (var chart in charts)
                {
                    // Charts sharing a library ID are fetched once, using the first such chart's
                    // arrangement values.
                    if (_chartArrangements.ContainsKey(chart.LibraryID) || _arrangementOptions.ContainsKey(chart.LibraryID))
                        continue;

                    var arrangementsListResult = await _arrangementsService.GetListAsync(chart.LibraryID, chart.SetlistSong.ArrangementID, chart.SetlistSong.Arrangement, chart.SetlistSong.ArrangementVersion);

                    if (arrangementsListResult.IsSuccess)
                    {
                        var listItems = arrangementsListResult.Payload.ToList();

                        // The default always sits at index 0; DeleteArrangementAsync and
                        // RefreshArrangementsAsync rely on it being present.
                        listItems.Insert(0, CreateDefaultListItem());
                        
                        _chartArrangements.Add(chart.LibraryID, listItems);
                        _arrangementOptions.Add(chart.LibraryID, ConvertArrangementListItemsToArrangementOptionViewModels(listItems));
                    }
                    else
                    {
                        // A failed fetch still stores a default-only entry, so later lookups by
                        // this library ID find a key.
                        _chartArrangements.Add(chart.LibraryID, new List<ArrangementListItem>() { CreateDefaultListItem() });
                        _arrangementOptions.Add(chart.LibraryID, new ObservableCollection<ArrangementOptionViewModel>() { CreateDefaultOption() });
                    }
                }

                _initializationTaskCompletionSource.TrySetResult(true);
            }
            catch(Exception ex)
            {
                App.Logger().Error(ex, "Error setting Arrangements");
                // Completed here too so GetArrangementsForChartAsync never waits forever; the
                // dictionaries may hold only the libraries handled before the exception.
                _initializationTaskCompletionSource.TrySetResult(true);
            }
            finally
            {
                _mutex.Release();
            }
        }

        /// <summary>
        /// One new option per list item, in the same order, copying ID, title, version and
        /// downloaded state.
        /// </summary>
        private ObservableCollection<ArrangementOptionViewModel> ConvertArrangementListItemsToArrangementOptionViewModels(IEnumerable<ArrangementListItem> arrangementListItems) =>
            arrangementListItems.Select(a => new ArrangementOptionViewModel(a.ID, a.Title, a.Version, a.IsDownloaded)).AsObservableCollection();

        /// <summary>
        /// Deletes the arrangement on the service and, on success, removes it from both caches and
        /// the visible list, then broadcasts Removed.
        /// </summary>
        private async Task DeleteArrangementAsync(ArrangementOptionViewModel arrangement)
        {
            //should never happen because of UI button
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }
            var deleteResult = await _arrangementsService.DeleteAsync(arrangement.ID);

            if (deleteResult.IsSuccess)
            {
                // A deleted selection is first replaced by the first visible option, which is the
                // default at index 0 in an unfiltered list.
                if(arrangement.IsSelected)
                    await SelectArrangementAndNotifyAsync(ArrangementOptions.First(),ArrangementUpdatedMessage.ChangeType.Selected);
                
                // The list-item cache is matched by ID, while the options are removed by
                // reference; when ArrangementOptions is the cached instance, the second Remove
                // finds nothing and returns false.
                var currentArrangements = _chartArrangements[_libraryID];

                currentArrangements.Remove(currentArrangements.FirstOrDefault(x => x.ID == arrangement.ID));

                _arrangementOptions[_libraryID].Remove(arrangement);
                
                ArrangementOptions.Remove(arrangement);

                App.Messenger.Send(new ArrangementUpdatedMessage(arrangement.ID, arrangement.Title, ArrangementUpdatedMessage.ChangeType.Removed));
            }
        }

        /// <summary>
        /// Runs on the main thread because it changes UI-bound state: clears IsSelected on every
        /// visible option (ToList copies them first), marks the chosen one, makes it
        /// SelectedArrangement and closes the popup.
        /// </summary>
        private void SelectArrangement(ArrangementOptionViewModel arrangement)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _previouslySelectedArrangement = arrangement;
                
                ArrangementOptions.ToList().ForEach(a => a.IsSelected = false);

                arrangement.IsSelected = true;

                SelectedArrangement = arrangement;

                CloseArrangementSelection();
            });
        }

        /// <summary>
        /// Gatekeeper for a selection: checks demo mode and repeats, then either selects locally or
        /// loads sections, and sends ArrangementUpdatedMessage unless loading failed.
        /// </summary>
        private async Task SelectArrangementAndNotifyAsync(ArrangementOptionViewModel arrangement, ArrangementUpdatedMessage.ChangeType changeType = ArrangementUpdatedMessage.ChangeType.Selected, bool restoreFromCloud = false)
        {
            // In demo mode, once something is selected, user selections are refused;
            // SelectedAsOriginalVersion from ChartSelectedAsync still passes.
            if (SelectedArrangement is object && changeType == ArrangementUpdatedMessage.ChangeType.Selected && IsDemoMode)
            {
                await _userNotifier.ShowOptionsDialogAsync(AppResources.ArrangementsRestrictedTitleText, null, AppResources.GotItText);
                return;
            }
                

            // Re-tapping the current arrangement does nothing, unless this is a restore or an
            // original-version selection.
            if (arrangement.IsSelected && !restoreFromCloud && changeType != ArrangementUpdatedMessage.ChangeType.SelectedAsOriginalVersion)
                return; //no need to keep going, we didn't select anything

            var notify = true;

            if (changeType == ArrangementUpdatedMessage.ChangeType.SelectedAsOriginalVersion)
                SelectArrangement(arrangement);
            else
                notify = await ArrangementSelectedAsync(arrangement, restoreFromCloud);

            if(notify)
                App.Messenger.Send(new ArrangementUpdatedMessage(arrangement.ID, arrangement.Title, changeType, restoreFromCloud));
        }

        /// <summary>
        /// Reloads the current library's arrangements from the service, replaces both caches and
        /// the visible list, and keeps the selection valid.
        /// </summary>
        private async Task RefreshArrangementsAsync()
        {//no reason to retry this, if it doesn't work, it doesn't work
            // Guards against a second refresh starting while one is running; the finally block
            // resets the flag.
            if(IsRefreshingArrangements)
                return;
            
            if(IsOffline)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.OfflineMessageGenericActionText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }

            try
            {
                IsRefreshingArrangements = true;

                // With no selection, the default ID, title and version are sent instead.
                var arrangementListResult = await _arrangementsService.GetListAsync(_libraryID, SelectedArrangement?.ID ?? DEFAULT_ARRANGEMENT_OPTION_ID, SelectedArrangement?.Title ?? AppResources.DefaultText, SelectedArrangement?.Version ?? DEFAULT_ARRANGEMENT_VERSION, true);

                if(arrangementListResult.IsSuccess)
                {
                    var listItems = arrangementListResult.Payload.ToList();
                    
                    listItems.Insert(0, CreateDefaultListItem());
                    
                    _chartArrangements[_libraryID] = listItems;
                    
                    // The same new collection becomes both the cached and the visible one,
                    // replacing any offline-filtered view.
                    _arrangementOptions[_libraryID] = ArrangementOptions = ConvertArrangementListItemsToArrangementOptionViewModels(listItems);

                    App.Messenger.Send(new ArrangementsUpdatedMessage(listItems, SelectedArrangement?.ID ?? DEFAULT_ARRANGEMENT_OPTION_ID));

                    //This will cause us to reload our title from the cloud (it might have been changed).
                    //The version being off might mean this is newer than what we currently have, but the user can decide
                    //  if they want to use the current version (old) or newest version from cloud.
                    if(SelectedArrangement is object)
                    {
                        var arrangementToSelect = ArrangementOptions.FirstOrDefault(x => x.ID == SelectedArrangement.ID);

                        if (arrangementToSelect is object)
                        {
                            // The rebuilt options start as new instances, so the flag is set again
                            // on the match; SelectedArrangement still points at the old instance
                            // and only takes its title.
                            arrangementToSelect.IsSelected = true;
                            SelectedArrangement.Title = arrangementToSelect.Title;
                        }
                    }

                    //Check to see if the selected arrangement was deleted by sync (changed from setlist detail page)
                    if (SelectedArrangement is object && SelectedArrangement.ID != DEFAULT_ARRANGEMENT_OPTION_ID && 
                            !_chartArrangements[_libraryID].Exists(x => x.ID == SelectedArrangement.ID))
                    {
                        // Cannot fail to match, because the default list item was inserted at
                        // index 0 above.
                        var selectDefault = ArrangementOptions.First(x => x.ID == DEFAULT_ARRANGEMENT_OPTION_ID);

                        SelectArrangement(selectDefault);
                        
                        App.Messenger.Send(new ArrangementUpdatedMessage(selectDefault.ID, selectDefault.Title, ArrangementUpdatedMessage.ChangeType.Selected));
                    }
                }
            }
            catch(Exception ex)
            {
                App.Logger().Error(ex, "Error refreshing arrangements");
            }
            finally
            {
                IsRefreshingArrangements = false;
            }
        }

        /// <summary>
        /// true shows a new collection of downloaded options only; false restores the cached
        /// instance; a missing library entry throws KeyNotFoundException.
        /// </summary>
        private void ShowFilteredArrangements(bool shouldShowOffline)
        {
            if(shouldShowOffline)
                ArrangementOptions = _arrangementOptions[_libraryID].Where(x => x.IsDownloaded).AsObservableCollection();
            else
                ArrangementOptions = _arrangementOptions[_libraryID];
        }

        /// <summary>
        /// Reloads the selected arrangement with restoreFromCloud set, which bypasses the
        /// already-selected shortcut and is passed on to GetAsync.
        /// </summary>
        private async Task RestoreArrangementAsync()
        {
            if (IsRestoreFromCloudDisabled)
                return;
            
            // Only a non-default arrangement needs a connection; the default can be re-selected
            // offline.
            if(SelectedArrangement.ID != DEFAULT_ARRANGEMENT_OPTION_ID && 
                !App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }

            await SelectArrangementAndNotifyAsync(SelectedArrangement, ArrangementUpdatedMessage.ChangeType.Selected, true);
        }

        /// <summary>
        /// Renames by fetching the arrangement's current sections and sending them back through
        /// UpdateAsync under the new name.
        /// </summary>
        private async Task EditArrangementNameAsync(ArrangementOptionViewModel arrangement)
        {//This will update all of the arrangement titles for the library ID.
            if(!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineChartBuilderMessageText, "OK");
                return;
            }

            var name = await GetNameFromUser(arrangement.Title);

            if (!string.IsNullOrWhiteSpace(name))
            {
                var detailResult = await _arrangementsService.GetAsync(arrangement.ID);

                var sections = new List<SetlistSongSection>();
                

                if(detailResult.IsSuccess && detailResult.Payload is object)
                {
                    sections = detailResult.Payload.Sections.Select(s => new SetlistSongSection() { SongSectionID = s.SongSectionID, SectionID = s.SectionID }).ToList();

                    var updateResult = await _arrangementsService.UpdateAsync(arrangement.ID, _libraryID, name, sections);

                    if(updateResult.IsSuccess && updateResult.Payload is object)
                    {
                        // The option view model and the cached list item are separate objects, so
                        // the title is set on both.
                        arrangement.Title = name;

                        App.Messenger.Send(new ArrangementUpdatedMessage(arrangement.ID, arrangement.Title, ArrangementUpdatedMessage.ChangeType.Renamed));

                        var currentArrangement = _chartArrangements[_libraryID].FirstOrDefault(x => x.ID == arrangement.ID);

                        if(currentArrangement is object)
                            currentArrangement.Title = arrangement.Title;

                        return;
                    }
                }

                // Reached when the fetch or the update fails; a cancelled name shows nothing.
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, "OK");
            }
        }

        //add to list and cloud list, will be used if the user decides to save to cloud or save as new
        private ArrangementOptionViewModel AddArrangementToLists(ArrangementDetailResult arrangementDetailResult)
        {
            // Requires a non-null Payload and entries for _libraryID in both dictionaries;
            // indexing throws KeyNotFoundException when an entry is missing.
            var arrangementOption = new ArrangementOptionViewModel(arrangementDetailResult.Payload.ID, arrangementDetailResult.Payload.Title, arrangementDetailResult.Payload.Version, arrangementDetailResult.Payload.IsDownloaded);

            _arrangementOptions[_libraryID].Add(arrangementOption);
            _chartArrangements[_libraryID].Add(arrangementDetailResult.Payload.AsArrangementListItem());

            ArrangementOptions = _arrangementOptions[_libraryID];
            return arrangementOption;
        }

        private void ToggleEditArrangements() => IsEditing = !IsEditing;
        /// <summary>
        /// Without the subscription right, shows a dialog instead; that dialog task is not awaited,
        /// so the method returns at once.
        /// </summary>
        public void OpenArrangementSelection()
        {
            if (!CurrentAccount.SubscriptionState.CanSaveNamedArrangements)
            {
                App.UserNotifier.ShowOptionsDialogAsync(AppResources.NamedArrangementCloudSubscriptionText, null, AppResources.OKText);
                return;
            }

            IsArrangementSelectionShowing = true;
            PopupOpenRequested?.Invoke();
        }

        private void CloseArrangementSelection()
        {
            // Closing also leaves edit mode, so the popup always reopens in plain selection mode.
            IsEditing = false;
            IsArrangementSelectionShowing = false;
            PopupCloseRequested?.Invoke();
        }

        /// <summary>
        /// Handles only Selected changes sent under this view model's token, looking the ID up in
        /// the visible collection; an offline-filtered list can miss it, which is logged with every
        /// known ID.
        /// </summary>
        private async void HandleArrangementUpdatedMessage(ArrangementUpdatedMessage message)
        {
            if (message.Change != ArrangementUpdatedMessage.ChangeType.Selected)
                return;

            var option = ArrangementOptions.FirstOrDefault(a => a.ID == message.ID);

            if (option is null)
            {
                App.Logger().Error($"Unkown arrangement ({message.ID}) selected. Known arrangements: {string.Join(", ", ArrangementOptions.Select(a => a.ID))}");
                return;
            }

            // Calls ArrangementSelectedAsync directly, so no new Selected message is sent from
            // here except when a failed load reverts the selection.
            await ArrangementSelectedAsync(option, message.RestoreFromCloud);
        }

        /// <summary>
        /// Shows loading and closes the popup, then loads the arrangement's sections and sends
        /// ArrangementSectionsUpdatedMessage. Returns false after reverting to the previous
        /// selection when loading fails, so the caller skips its own notification.
        /// </summary>
        private async Task<bool> ArrangementSelectedAsync(ArrangementOptionViewModel arrangement, bool restoreFromCloud)
        {
            ShowLoadingRequested?.Invoke();
            CloseArrangementSelection();

            IEnumerable<ArrangementSection> arrangementSections = null;

            if (arrangement.ID == 0) //sections don't matter for the default version
            {
                arrangementSections = Enumerable.Empty<ArrangementSection>();

                SetArrangementSections();
            }
            else
            {
                var arrangementResult = await _arrangementsService.GetAsync(arrangement.ID, restoreFromCloud);

                if (arrangementResult.IsSuccess && arrangementResult.Payload is object)
                {
                    // Sorted by Order and copied into an array, so the message carries a fixed,
                    // ordered sequence.
                    arrangementSections = arrangementResult.Payload.Sections.OrderBy(s => s.Order).ToArray();

                    // Marked downloaded in both the option and the cached list item, so offline
                    // filters keep it afterwards.
                    arrangement.IsDownloaded = true;

                    var chartArrangement = _chartArrangements[_libraryID].FirstOrDefault(x => x.ID == arrangement.ID);

                    if (chartArrangement is object)
                        chartArrangement.IsDownloaded = true;

                    SetArrangementSections();
                }
                else
                {
                    // Reverts to the last selection that actually ran, and tells listeners so they
                    // follow the revert.
                    if (_previouslySelectedArrangement is object)
                    {
                        SelectArrangement(_previouslySelectedArrangement);

                        App.Messenger.Send(new ArrangementUpdatedMessage(_previouslySelectedArrangement.ID, _previouslySelectedArrangement.Title, ArrangementUpdatedMessage.ChangeType.Selected));
                    }

                    await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, "OK");

                    HideLoadingRequested?.Invoke();

                    return false;
                }
            }

            return true;

            // Selects the arrangement when it differs from the current one, handles a stale
            // offline entry, then sends the sections and hides loading.
            void SetArrangementSections()
            {
                if(SelectedArrangement?.ID != arrangement.ID)
                {
                    // Captured before SelectArrangement, whose queued main-thread action
                    // overwrites the field with the new arrangement.
                    var previouslySelectedArrangement = _previouslySelectedArrangement;

                    SelectArrangement(arrangement);

                    // Example: offline, previous ID 5 not downloaded, selecting 7: option 5 is
                    // removed from the visible list and listeners get only the downloaded items.
                    if(previouslySelectedArrangement is object && !previouslySelectedArrangement.IsDownloaded && !App.Connectivity.IsConnected)
                    {
                        Device.BeginInvokeOnMainThread(() => 
                        {
                            ArrangementOptions.Remove(previouslySelectedArrangement);
                        });

                        var filteredList = _chartArrangements[_libraryID].Where(x => x.IsDownloaded).ToList();

                        App.Messenger.Send(new ArrangementsUpdatedMessage(filteredList, arrangement.ID));
                    }
                }

                //tell everyone to update the sections to the selected arrangement
                App.Messenger.Send(new ArrangementSectionsUpdatedMessage( arrangement.ID, arrangement.Title, arrangement.Version, arrangementSections));

                HideLoadingRequested?.Invoke();
            }
        }

        private async Task PromptToSaveSetlistAsync()
        {
            var choice = await App.UserNotifier.ShowOptionsDialogAsync(AppResources.UnableToSaveArrangementMessageText, AppResources.UnableToSaveArrangementText, AppResources.SaveSetlistText, "Cancel");

            // The choice is matched by comparing the returned text with the save button's text.
            if (choice == AppResources.SaveSetlistText)
            {
                // Opens the setlist note page in save mode for the current setlist.
                var args = new SetlistNotePageNavigationArgs(SetlistNoteMode.Save, App.CurrentSetlist.ID, true).ToNavigationArgs();

                await FormsApp.Navigation.NavigateToAsync("setlistNote", args, true);
            }
        }

        /// <summary>
        /// Default option marked downloaded, so it survives every offline filter.
        /// </summary>
        private ArrangementOptionViewModel CreateDefaultOption() => new ArrangementOptionViewModel(DEFAULT_ARRANGEMENT_OPTION_ID, AppResources.DefaultText, DEFAULT_ARRANGEMENT_VERSION, true, true);

        /// <summary>
        /// A new instance on each call, so no two cached lists ever share the same default item.
        /// </summary>
        private ArrangementListItem CreateDefaultListItem() => new ArrangementListItem(DEFAULT_ARRANGEMENT_OPTION_ID, AppResources.DefaultText, true, DEFAULT_ARRANGEMENT_VERSION);
    }
}
