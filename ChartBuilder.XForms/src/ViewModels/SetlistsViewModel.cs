/*
 * Drives a screen listing the user's setlists: it loads them from local offline storage and then
 * from the setlist service, narrows them to an upcoming or past tab plus pinned items, applies
 * search text, and shows them ten at a time. FetchSetlistListAsync fills _allSetlistList,
 * FilterViewingSetlists reduces it into _currentOptionSetlistList for the selected tab, and Search
 * sorts and pages that into the bound SetlistList. When navigation args carry a cached song,
 * InitializeAsync switches to add-to-setlist mode, where tapping a setlist sends an add request
 * instead of opening its overview. A per-setlist menu is built on demand; most of its actions
 * check connectivity and the reported flag before navigating or calling the service. Messenger
 * messages and playback sync events trigger reloads or refresh the sync flags, and Dispose
 * detaches the sync events and the setlist update registrations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Pages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.ViewModels
{
  public class SetlistsViewModel : FormsViewModel, ISetlistsViewModel
  {
    private readonly ISetlistService _setlistService;
    /// <summary>
    /// Both of its events only refresh the IsSyncedToPlayback flags on the loaded setlists; they do
    /// not reload the list.
    /// </summary>
    private readonly IPlaybackSyncService _syncService;

    private int _selectedTabIndex;

    /// <summary>
    /// Navigation cache key of the song currently held for adding; InitializeAsync compares it on
    /// re-entry so the same song is not fetched from the cache again.
    /// </summary>
    private string _setlistSongContextId;
    /// <summary>
    /// Set when a fetch completes while the page is inactive; the next InitializeAsync then wraps
    /// SetlistList in a new collection so the view rebinds.
    /// </summary>
    private bool _refreshedWhileInactive;

    /// <summary>
    /// Setlists matching the selected tab's date range, or pinned, before search text and paging
    /// are applied.
    /// </summary>
    private List<SetlistLite> _currentOptionSetlistList;
    /// <summary>
    /// Every setlist from the most recent load; it is the source for tab filtering and decides
    /// CanSearchAndFilter.
    /// </summary>
    private List<SetlistLite> _allSetlistList;


    //filternames
    private List<SetlistFilterDropdownOption> _filterOptions;

    private IList<ISelectableOption> _setlistMenuOptions;
    private bool _isSetlistMenuOpen;
    private ObservableCollection<SetlistLite> _setlists;
    private SetlistLite _menuSetlist;
    private bool _isAddToSetlistMode;
    private bool _showSetlistEditMenuOptions;
    private bool _setlistUpdateFailed;
    private SetlistSong _setlistSongToAdd;
    private string _searchText;
    private string _lastUpdatedSetlistText;
    private ICommand _loadMoreCommand;

    public SetlistsViewModel(ISetlistService setlistService, IPlaybackSyncService syncService)
    {
      _setlistService = setlistService;
      _syncService = syncService;

      _syncService.ConnectivityChanged += PlaybackSyncService_ConnectivityOrSetlistChanged;
      _syncService.SetlistChanged += PlaybackSyncService_ConnectivityOrSetlistChanged;

      // Indexed by SelectedTabIndex, so the order must match SetlistFilterOptions: index 0 is
      // upcoming, from today to ten years ahead, and index 1 is past, from 1900 to today. Both
      // ranges include today.
      _filterOptions = new List<SetlistFilterDropdownOption>
            {
                new SetlistFilterDropdownOption(null, DateTime.Today, DateTime.Today.AddYears(10), Core.Analytics.SetlistFilterOption.Upcoming),
                new SetlistFilterDropdownOption(null, new DateTime(1900, 1, 1), DateTime.Today, Core.Analytics.SetlistFilterOption.AllPast)
            };

      // Tab titles shown by the view; position 0 is selected at start, which matches the default
      // SelectedTabIndex of 0.
      SetlistFilterOptions = new List<ISelectableOption>
            {
                new SelectableOption{ Title = AppResources.UpcomingText, IsSelected = true },
                new SelectableOption{ Title = AppResources.PastText}
            };

      // The async lambdas run without being awaited by the command, so any exception escaping them
      // is not seen by the caller.
      SetlistTappedCommand = new RelayCommand<SetlistLite>(async (setlist) => await SetlistSelectedAsync(setlist));

      // Pull-to-refresh calls FetchSetlistListAsync directly, so unlike TryAgainCommand it is not
      // blocked by the IsLoading guard.
      RefreshSetlistListCommand = new RelayCommand(async () => await FetchSetlistListAsync());

      CreateSetlistCommand = new RelayCommand(async () => await CreateSetlistAsync());

      CloseCommand = new RelayCommand(async () => await CloseAsync());

      SearchCommand = new RelayCommand<string>((string searchText) => SetSearchTextAndFilter(searchText));

      SetlistMenuOptionSelectedCommand = new RelayCommand<ISelectableOption>(SetlistMenuOptionSelected);
      ToggleSetlistMenuCommand = new RelayCommand<SetlistLite>(ToggleSetlistMenu);

      // Goes through LoadSetlistsAsync, so a tap while a load is already running is ignored.
      TryAgainCommand = new RelayCommand(async () => await LoadSetlistsAsync());
      LoadMoreSetlistCommand = new RelayCommand(LoadMoreSetlist);

      // Any setlist change, login or logout elsewhere in the app reaches this view model through
      // these registrations.
      MessengerInstance.Register<ModelUpdatedMessage<Setlist>>(this, HandleModelUpdatedMessage);
      MessengerInstance.Register<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);
      MessengerInstance.Register<LoggedInMessage>(this, HandleLoggedInMessage);
      MessengerInstance.Register<LoggedOutMessage>(this, HandleLoggedOutMessage);

    }

    public ICommand ToggleSetlistMenuCommand { get; }

    public IList<ISelectableOption> SetlistMenuOptions
    {
      get => _setlistMenuOptions;
      private set
      {
        if (Equals(_setlistMenuOptions, value)) return;
        _setlistMenuOptions = value;
        RaisePropertyChanged(nameof(SetlistMenuOptions));
      }
    }

    public bool IsSetlistMenuOpen
    {
      get => _isSetlistMenuOpen;
      set
      {
        if (_isSetlistMenuOpen == value) return;
        _isSetlistMenuOpen = value;
        RaisePropertyChanged(nameof(IsSetlistMenuOpen));
      }
    }

    /// <summary>
    /// ShowEmptyState and ShowBanner are derived from this collection's count, so they are
    /// re-raised together whenever it is replaced. Assigning null hides both.
    /// </summary>
    public ObservableCollection<SetlistLite> SetlistList
    {
      get => _setlists;
      set
      {
        if (Equals(_setlists, value)) return;
        _setlists = value;

        RaisePropertyChanged(nameof(ShowEmptyState));
        RaisePropertyChanged(nameof(ShowBanner));
        RaisePropertyChanged(nameof(SetlistList));
      }
    }

    public SetlistLite MenuSetlist
    {
      get => _menuSetlist;
      private set
      {
        if (Equals(_menuSetlist, value)) return;
        _menuSetlist = value;
        RaisePropertyChanged(nameof(MenuSetlist));
      }
    }

    /// <summary>
    /// TitleText depends on this mode, so it is notified along with it.
    /// </summary>
    public bool IsAddToSetlistMode
    {
      get => _isAddToSetlistMode;
      private set
      {
        if (_isAddToSetlistMode == value) return;
        _isAddToSetlistMode = value;

        RaisePropertyChanged(nameof(TitleText));
        RaisePropertyChanged(nameof(IsAddToSetlistMode));
      }
    }

    public bool ShowSetlistMenuOptions
    {
      get => _showSetlistEditMenuOptions;
      private set
      {
        if (_showSetlistEditMenuOptions == value) return;
        _showSetlistEditMenuOptions = value;
        RaisePropertyChanged(nameof(ShowSetlistMenuOptions));
      }
    }

    /// <summary>
    /// Both banner properties derive from this flag, so each change re-raises them.
    /// </summary>
    public bool SetlistUpdateFailed
    {
      get => _setlistUpdateFailed;
      private set
      {
        if (_setlistUpdateFailed == value) return;
        _setlistUpdateFailed = value;
        RaisePropertyChanged(nameof(ShowTryAgainBanner));
        RaisePropertyChanged(nameof(ShowLastUpdatedDate));
        RaisePropertyChanged(nameof(SetlistUpdateFailed));
      }
    }

    public SetlistSong SetlistSongToAdd
    {
      get => _setlistSongToAdd;
      private set
      {
        if (Equals(_setlistSongToAdd, value)) return;
        _setlistSongToAdd = value;

        RaisePropertyChanged(nameof(SetlistSongToAdd));
      }
    }

    public string TitleText => IsAddToSetlistMode ? AppResources.AddToSetlistText : AppResources.SetlistsText;

    public string SearchText
    {
      get => _searchText;
      set
      {
        if (string.Equals(_searchText, value, StringComparison.Ordinal)) return;
        _searchText = value;

        RaisePropertyChanged(nameof(SearchText));
      }
    }

    public string LastUpdatedSetlistText
    {
      get => _lastUpdatedSetlistText;
      private set
      {
        if (string.Equals(_lastUpdatedSetlistText, value, StringComparison.Ordinal)) return;
        _lastUpdatedSetlistText = value;

        RaisePropertyChanged(nameof(ShowLastUpdatedDate));
        RaisePropertyChanged(nameof(LastUpdatedSetlistText));
      }
    }

    public ICommand SearchCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand RefreshSetlistListCommand { get; }
    public ICommand SetlistTappedCommand { get; }
    public ICommand CreateSetlistCommand { get; }
    public ICommand SetlistMenuOptionSelectedCommand { get; }
    public ICommand TryAgainCommand { get; }

    public ICommand LoadMoreSetlistCommand
    {
      set
      {
        if (Equals(_loadMoreCommand, value)) return;
        _loadMoreCommand = value;
        RaisePropertyChanged(nameof(LoadMoreSetlistCommand));
      }
      get => _loadMoreCommand;
    }
    /// <summary>
    /// Paging state for Search: a fresh search resets the index to 0 and shows the first 10, then
    /// each call moves the index on. For example, after the first page the index is 1, so load-more
    /// skips 10 and takes the next 10, leaving the index at 2.
    /// </summary>
    int _setlistsBatchSize = 10;
    int _setlistsCurrentBatchIndex = 0;

    public List<ISelectableOption> SetlistFilterOptions { get; }

    public bool ShowEmptyState
    {
      // With a null list the lifted comparison is false, so the empty state stays hidden while a
      // fetch has cleared the list. It shows for an empty list when not busy, or when offline.
      get => SetlistList?.Count < 1 && (!IsBusy || IsOffline);
    }

    public bool ShowBanner
    {
      // Shown only when offline and at least one cached setlist is displayed; a null list counts
      // as none.
      get => IsOffline && SetlistList?.Count > 0;
    }

    public bool ShowTryAgainBanner
    {
      // When offline, the offline banner is used instead of the try-again banner.
      get => SetlistUpdateFailed && !IsOffline;
    }

    public bool ShowLastUpdatedDate
    {
      get => SetlistUpdateFailed && !string.IsNullOrWhiteSpace(LastUpdatedSetlistText);
    }
    public bool CanSearchAndFilter
    {
      // False until a load has produced at least one setlist, including while _allSetlistList is
      // null or empty.
      get => _allSetlistList?.Count > 0;
    }
    /// <summary>
    /// Limit used by UpdateSetlistTeamMembers when trimming member avatars; a new value only takes
    /// effect on the next load.
    /// </summary>
    public int MaxTeamMembers
    {
      get => _maxTeamMembers;
      set
      {
        if (_maxTeamMembers == value) return;
        _maxTeamMembers = value;
        RaisePropertyChanged(nameof(MaxTeamMembers));
      }
    }

    /// <summary>
    /// Guards LoadSetlistsAsync against overlapping loads.
    /// </summary>
    public bool IsLoading
    {
      get => _isLoading;
      set
      {
        if (_isLoading == value) return;
        _isLoading = value;
        RaisePropertyChanged(nameof(IsLoading));
      }
    }

    /// <summary>
    /// Appends the next batch of the current filtered and sorted results instead of replacing the
    /// list.
    /// </summary>
    private void LoadMoreSetlist()
    {
      Search(true);
    }

    /// <summary>
    /// Must stay 0 or 1, because it indexes _filterOptions directly; each change re-runs filtering
    /// for the new tab.
    /// </summary>
    public int SelectedTabIndex
    {
      get => _selectedTabIndex;
      set
      {
        if (_selectedTabIndex == value) return;
        _selectedTabIndex = value;
        RaisePropertyChanged(nameof(SelectedTabIndex));
        UpdateActiveTab();
      }
    }

    private int _maxTeamMembers = 6;
    private bool _isLoading;

    /// <summary>
    /// The presence of the cache key alone decides add-to-setlist mode; without it, any held song
    /// and its key are cleared.
    /// </summary>
    public override async Task InitializeAsync(Dictionary<string, string> args)
    {
      await base.InitializeAsync(args);

      IsAddToSetlistMode = args != null && args.ContainsKey("NavigationCacheContextID");
      ShowSetlistMenuOptions = !IsAddToSetlistMode;

      if (IsAddToSetlistMode)
      {
        var setlistSongContextID = args["NavigationCacheContextID"];

        // A matching key means the song was already read from the cache on an earlier visit.
        var alreadyHasSong = _setlistSongContextId == setlistSongContextID;
        if (!alreadyHasSong)
        {
          _setlistSongContextId = setlistSongContextID;
          SetlistSongToAdd = NavigationContextCache.GetItem<SetlistSong>(setlistSongContextID);
        }
      }
      else
      {
        SetlistSongToAdd = null;
        _setlistSongContextId = null;
      }

      // A non-empty list is reused instead of refetched. If a refresh happened while the page was
      // inactive, the items are copied into a new collection to force the view to rebind.
      if (SetlistList?.Count > 0)
      {
        if (_refreshedWhileInactive) SetlistList = SetlistList.AsObservableCollection();
        _refreshedWhileInactive = false;
        return;
      }

      await LoadSetlistsAsync();
    }

    /// <summary>
    /// The empty state layout depends on orientation, so its binding is refreshed.
    /// </summary>
    public override void OnPageOrientationUpdated()
    {
      RaisePropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// The LoggedIn and LoggedOut registrations are left as they are here.
    /// </summary>
    public override void Dispose()
    {
      base.Dispose();
      _syncService.ConnectivityChanged -= PlaybackSyncService_ConnectivityOrSetlistChanged;
      _syncService.SetlistChanged -= PlaybackSyncService_ConnectivityOrSetlistChanged;
      MessengerInstance.Unregister<ModelUpdatedMessage<Setlist>>(this, HandleModelUpdatedMessage);
      MessengerInstance.Unregister<SetlistUpdatedMessage>(this, HandleSetlistUpdatedMessage);

    }

    /// <summary>
    /// Each connectivity change reloads through the IsLoading guard, so a change during a running
    /// load is ignored.
    /// </summary>
    protected override async void OnConnectivityChanged()
    {
      await LoadSetlistsAsync();
    }

    /// <summary>
    /// Exceptions from the fetch are logged rather than rethrown, and IsLoading is always reset so
    /// later loads can run.
    /// </summary>
    private async Task LoadSetlistsAsync()
    {
      if (IsLoading) return;

      IsLoading = true;

      try
      {
        await FetchSetlistListAsync();
      }
      catch (Exception ex)
      {
        App.Logger().Error(ex, "Failed to load setlists");
      }
      finally
      {
        IsLoading = false;
      }
    }

    /// <summary>
    /// Loads in two stages. The offline result is filtered and shown first, then a successful
    /// network result replaces it completely. If the network call fails, the offline list stays and
    /// the failure banner data is set.
    /// </summary>
    private async Task FetchSetlistListAsync()
    {
      App.Logger().Trace("Fetching Setlists...");
      try
      {
        if (!IsActive) _refreshedWhileInactive = true;
        SetlistUpdateFailed = false;

        _allSetlistList = new List<SetlistLite>();
        _currentOptionSetlistList = new List<SetlistLite>();
        // Clearing the list during the fetch keeps ShowEmptyState false, because the count check
        // on null yields false.
        SetlistList = null;
        // One range from 1900 to ten years ahead covers both tabs, so switching tabs never needs a
        // new fetch.
        var startDate = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var endDate = DateTime.Today.AddYears(10);

        SetlistListResult offlineResult = await _setlistService.GetOfflineSetlistsAsync(startDate, endDate);
        if (offlineResult.IsSuccess && offlineResult.Payload != null)
        {
          // Only setlists flagged as available offline are kept from the local result.
          _allSetlistList = offlineResult.Payload.Where(x => x.IsSetlistOffline).ToList();
          UpdatePlaybackSyncState();
          UpdateSetlistTeamMembers();
          FilterViewingSetlists();
        }

        SetlistListResult result = await _setlistService.FetchSetlistsAsync(startDate, endDate);
        if (result.IsSuccess && result.Payload != null)
        {
          // Setlists deleted in the cloud are removed locally. They remain in the payload, but
          // FilterViewingSetlists excludes them by the same flag.
          var setlistsDeletedFromCloud = result.Payload.Where(x => x.SetlistDeletedInCloud);
          foreach (var setlist in setlistsDeletedFromCloud)
          {
            await _setlistService.DeleteLocalSetlistAsync(setlist.ID, true);
          }

          // The time of the last successful fetch, read back on failure to show how old the
          // displayed data is.
          Preferences.Set("SetlistUpdatedDateTimeKey", DateTime.Now);
          _allSetlistList = result.Payload;
          UpdatePlaybackSyncState();
          UpdateSetlistTeamMembers();
          FilterViewingSetlists();
        }
        else
        {
          SetlistUpdateFailed = true;

          // If no time was ever stored, the MinValue default leaves LastUpdatedSetlistText
          // unchanged, so ShowLastUpdatedDate stays false unless earlier text exists. Format "g"
          // gives the short date and short time in the current culture.
          var lastUpdatedTime = Preferences.Get("SetlistUpdatedDateTimeKey", DateTime.MinValue);
          if (lastUpdatedTime != DateTime.MinValue)
          {
            LastUpdatedSetlistText = string.Format(AppResources.LastUpdatedSetlistsText, lastUpdatedTime.ToString("g", System.Globalization.CultureInfo.CurrentCulture));
          }
        }

        
      }
      catch (Exception ex)
      {
        App.Logger().Error(ex, "Failed to fetch setlsits");
      }
      finally
      {
        // Reset here whatever the outcome, so the empty state can appear even after a failure.
        IsBusy = false;
      }

      // These properties derive from fields changed above without their own notifications, so they
      // are raised once at the end.
      RaisePropertyChanged(nameof(CanUpdateSetlists));
      RaisePropertyChanged(nameof(ShowEmptyState));
      RaisePropertyChanged(nameof(CanSearchAndFilter));
    }

    private void SetSearchTextAndFilter(string searchText)
    {
      SearchText = searchText;
      FilterViewingSetlists();
    }

    /// <summary>
    /// In add mode, reported setlists are removed from _allSetlistList itself, so they stay hidden
    /// until the next load. The date check compares date parts only and is inclusive, and pinned
    /// setlists pass regardless of date. For example, a pinned setlist dated 2010 also appears
    /// under Upcoming.
    /// </summary>
    private void FilterViewingSetlists()
    {
      var selectedOption = _filterOptions[SelectedTabIndex];
      ShowSetlistMenuOptions = !IsAddToSetlistMode;

      if (IsAddToSetlistMode)
        _allSetlistList = _allSetlistList.Where(s => !s.Reported).ToList();

      _currentOptionSetlistList = _allSetlistList.Where(s =>
          ((s.SetlistDate.Date >= selectedOption.StartDate.Date &&
          s.SetlistDate.Date <= selectedOption.EndDate.Date) ||
          s.IsPinned) &&
          !s.SetlistDeletedInCloud).ToList();


      Search();
    }

    /// <summary>
    /// The delayed second notification lets the view settle on the new tab before the empty state
    /// is re-evaluated. Being async void, callers cannot await it.
    /// </summary>
    private async void UpdateActiveTab()
    {

      FilterViewingSetlists();
      await Task.Delay(300);
      RaisePropertyChanged(nameof(ShowEmptyState));
    }

    /// <summary>
    /// Trims each member list in place. For example, with 9 members and a limit of 6, the first 6
    /// are kept and a "+3" entry is put in front, giving 7 items. Every list is then reversed, so
    /// the "+3" entry ends up last. Running it twice on the same objects would reverse them back,
    /// so it runs only right after _allSetlistList is replaced.
    /// </summary>
    private void UpdateSetlistTeamMembers()
    {
      if (_allSetlistList is null)
        return;

      foreach (var listItem in _allSetlistList)
      {
        if (listItem.TeamMembers.Count > MaxTeamMembers)
        {
          var moreCountForText = listItem.TeamMembers.Count - MaxTeamMembers;
          var moreTeamMember = new SetlistTeamMember() { IsMoreTeamMember = true, Name = $"+{moreCountForText}" };

          var limitedMembers = listItem.TeamMembers.Take(MaxTeamMembers).ToList();
          limitedMembers.Insert(0, moreTeamMember);

          listItem.TeamMembers.Clear();
          listItem.TeamMembers.AddRange(limitedMembers);
        }

        listItem.TeamMembers.Reverse();
      }
    }

    private async Task CloseAsync()
    {
      await FormsApp.Navigation.GoBackAsync(false);
    }

    /// <summary>
    /// In add mode the page is closed before the request is sent; the message carries the held song
    /// and the tapped setlist's ID, with the placeholder warning turned off. Otherwise it opens the
    /// overview with the setlist's summary fields.
    /// </summary>
    private async Task SetlistSelectedAsync(SetlistLite setlist)
    {
      if (IsAddToSetlistMode)
      {
        await CloseAsync();
        App.Messenger.Send(new AddSongToSetlistRequestMessage(SetlistSongToAdd, setlist.ID) { ShowPlaceholderWarningIfNecessary = false });
      }
      else
      {
        var args = new SetlistOverviewPageNavigationArgs(setlist.ID, setlist.Version, setlist.Title, setlist.SetlistDate, setlist.Duration, setlist.IsDemoSetlist);
        await FormsApp.Navigation.NavigateToAsync("setlistOverview", args.ToNavigationArgs(), false);
      }
    }

    /// <summary>
    /// Search text is matched as a case-insensitive substring of the title by upper-casing both
    /// sides. Pinned setlists come first in their existing order. Unpinned ones are then sorted
    /// nearest-first on the upcoming tab and most-recent-first on the past tab. For example, with
    /// 25 matches the pages hold items 0 to 9, 10 to 19 and 20 to 24; a further load-more adds
    /// nothing but still advances the index.
    /// </summary>
    private void Search(bool loadMore = false)
    {
      try
      {
        if (_currentOptionSetlistList != null)
        {
          var filteredList = new List<SetlistLite>();
          if (string.IsNullOrWhiteSpace(SearchText))
          {
            filteredList = _currentOptionSetlistList;
          }
          else
          {
            filteredList = _currentOptionSetlistList.Where(s => s.Title.ToUpperInvariant().Contains(SearchText.ToUpperInvariant())).ToList();
          }
          var selectedOption = _filterOptions[SelectedTabIndex];

          var pinnedSetlists = filteredList.Where(s => s.IsPinned).ToList();

          var unpinnedSetlists = filteredList.Where(s => !s.IsPinned);
          // _filterOptions never holds null entries, so the null-conditional always compares the
          // real option.
          if (selectedOption?.Option == Core.Analytics.SetlistFilterOption.Upcoming)
          {
            unpinnedSetlists = unpinnedSetlists.OrderBy(s => s.SetlistDate);
          }
          else
          {
            unpinnedSetlists = unpinnedSetlists.OrderByDescending(s => s.SetlistDate);
          }

          filteredList = pinnedSetlists.Concat(unpinnedSetlists).ToList();

          if (loadMore)
          {
            var items = filteredList.Skip(_setlistsBatchSize * _setlistsCurrentBatchIndex).
            Take(_setlistsBatchSize);
            foreach (var item in items)
            {
              SetlistList.Add(item);
            }
          }
          else
          {
            _setlistsCurrentBatchIndex = 0;
            var items = filteredList.Skip(_setlistsBatchSize * _setlistsCurrentBatchIndex).
          Take(_setlistsBatchSize);
            SetlistList = items?.AsObservableCollection();
          }

          _setlistsCurrentBatchIndex++;
        }
      }
      catch (Exception e)
      {
        App.Logger().Error(e, "Setlist search failed");
      }
    }

    /// <summary>
    /// Any setlist model update triggers a full reload through the IsLoading guard.
    /// </summary>
    private async void HandleModelUpdatedMessage(ModelUpdatedMessage<Core.Domain.Setlist> message)
    {
      await LoadSetlistsAsync();
    }

    private async void HandleSetlistUpdatedMessage(SetlistUpdatedMessage message)
    {
      // Reloads unless the sender asked to skip the rebuild, but a change to offline status always
      // reloads.
      if (!message.IgnoreSetlistRebuild || message.SetlistOfflineStatusUpdate) await LoadSetlistsAsync();
    }

    /// <summary>
    /// A null list makes the next InitializeAsync fetch again instead of reusing the previous
    /// user's setlists.
    /// </summary>
    private void HandleLoggedInMessage(LoggedInMessage message) => SetlistList = null;

    /// <summary>
    /// Creating needs a connection. In add mode the held song is put into the navigation cache
    /// under a new key, and that key's args are merged into the create args.
    /// </summary>
    private async Task CreateSetlistAsync()
    {
      if (App.Connectivity.IsConnected)
      {
        var args = new SetlistDetailsPageNavigationArgs(createSetlist: true).ToNavigationArgs();

        if (IsAddToSetlistMode)
        {
          var navContextId = NavigationContextCache.AddItem(SetlistSongToAdd);
          var addToSetlistArgs = new AddToSetlistNavigationArgs(navContextId).ToNavigationArgs();
          foreach (var arg in addToSetlistArgs)
          {
            args.Add(arg.Key, arg.Value);
          }
        }

        await FormsApp.Navigation.NavigateToAsync("setlistDetails", args, true);
      }
      else
      {
        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.InternetRequiredTitleText);
      }
    }

    /// <summary>
    /// The menu closes before the action runs. The option is cast to SetlistEditDropdownOption, so
    /// only options built by BuildMenuOptions can be passed here.
    /// </summary>
    private async void SetlistMenuOptionSelected(ISelectableOption option)
    {
      IsSetlistMenuOpen = false;

      var menuOption = (SetlistEditDropdownOption)option;

      switch (menuOption.Action)
      {
        case SetlistEditAction.Open:
          await OpenSetlistAsync();
          break;

        case SetlistEditAction.ViewNote:
          await LaunchSetlistNoteAsync(SetlistNoteMode.ReadOnly);
          break;

        case SetlistEditAction.NotifyTeam:
          await NotifyTeamAsync();
          break;

        case SetlistEditAction.Duplicate:
          await DuplicateSetlistAsync();
          break;

        case SetlistEditAction.SaveToCloud:
          await LaunchSetlistNoteAsync(SetlistNoteMode.Save);
          break;

        case SetlistEditAction.Delete:
          await DeleteSetlistAsync();
          break;
      }
    }

    /// <summary>
    /// When the menu is open, any call closes it and clears MenuSetlist whatever the argument. When
    /// it is closed, a null setlist is ignored.
    /// </summary>
    private void ToggleSetlistMenu(SetlistLite setlist)
    {
      if (IsSetlistMenuOpen)
      {
        MenuSetlist = null;
        IsSetlistMenuOpen = !IsSetlistMenuOpen;
      }
      else if (setlist != null)
      {
        MenuSetlist = setlist;
        BuildMenuOptions();
        IsSetlistMenuOpen = !IsSetlistMenuOpen;
      }
    }

    /// <summary>
    /// Open is enabled only for setlists with at least one song. The four editing actions are added
    /// only when CanUpdateSetlists holds, which is also the condition under which the First lookup
    /// below runs, so it always finds the save option.
    /// </summary>
    private void BuildMenuOptions()
    {
      var menuOptions = new List<ISelectableOption>()
            {
                new SetlistEditDropdownOption
                {
                    Title = AppResources.OpenSetlistText,
                    ImageResource = "res:openSetlist.svg",
                    Action = SetlistEditAction.Open,
                    IsEnabled = MenuSetlist != null && MenuSetlist.SongCount > 0
                },
                new SetlistEditDropdownOption
                {
                    Title = AppResources.ViewSetlistNoteText,
                    ImageResource = "res:comment.svg",
                    Action = SetlistEditAction.ViewNote
                }
            };

      if (CanUpdateSetlists)
      {
        menuOptions.Add(new SetlistEditDropdownOption
        {
          Title = AppResources.NotifyTeamText,
          ImageResource = "res:notifyTeam.svg",
          Action = SetlistEditAction.NotifyTeam
        });
        menuOptions.Add(new SetlistEditDropdownOption
        {
          Title = AppResources.DuplicateSetlistText,
          ImageResource = "res:copy.svg",
          Action = SetlistEditAction.Duplicate

        });
        menuOptions.Add(new SetlistEditDropdownOption
        {
          Title = AppResources.SaveToCloudText,
          ImageResource = "res:saveToCloud.svg",
          Action = SetlistEditAction.SaveToCloud
        });
        menuOptions.Add(new SetlistEditDropdownOption
        {
          Title = AppResources.DeleteSetlistText,
          ImageResource = "res:delete.svg",
          Action = SetlistEditAction.Delete
        });
      }

      if (MenuSetlist != null && CanUpdateSetlists)
      {
        var saveOption = menuOptions.First(m => ((SetlistEditDropdownOption)m).Action == SetlistEditAction.SaveToCloud);
        // Saving to the cloud is offered only when the setlist has local changes.
        saveOption.IsEnabled = MenuSetlist.HasLocalChanges;
      }

      SetlistMenuOptions = menuOptions;
    }

    /// <summary>
    /// A reported setlist gets the reported dialog instead, which offers saving as a new setlist.
    /// Only a successful notify shows a confirmation; a failed result shows nothing.
    /// </summary>
    private async Task NotifyTeamAsync()
    {
      if (MenuSetlist.Reported)
      {
        await ShowReportedDialogAsync();
        return;
      }

      if (MenuSetlist != null)
      {
        if (!App.Connectivity.IsConnected)
        {
          await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineMessageGenericActionText);
          return;
        }
        var result = await _setlistService.NotifyPeopleForSetlistAsync(MenuSetlist.ID);
        if (result.IsSuccess)
        {
          await App.UserNotifier.ShowOptionsDialogAsync(AppResources.NotifyTeamDetailText, AppResources.NotifyTeamTitleText);
        }
      }
    }

    /// <summary>
    /// A setlist with unsaved local changes is not duplicated: the user is asked to save it to the
    /// cloud first, which opens the save note page. Otherwise the details page opens in create
    /// mode, seeded from this setlist's ID.
    /// </summary>
    private async Task DuplicateSetlistAsync()
    {
      if (MenuSetlist != null)
      {
        if (!App.Connectivity.IsConnected)
        {
          await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.OfflineMessageGenericActionText);
          return;
        }

        if (MenuSetlist.HasLocalChanges)
        {
          var choice = await App.UserNotifier.ShowOptionsDialogAsync(AppResources.DuplicatingUnsavedSetlistText,
              AppResources.SaveSetlistToCloudText,
              AppResources.SaveToCloudText,
              "Cancel");

          if (choice == AppResources.SaveToCloudText)
          {
            await LaunchSetlistNoteAsync(SetlistNoteMode.Save);
          }
        }
        else
        {
          var args = new SetlistDetailsPageNavigationArgs(createSetlist: true, createFromSetlistID: MenuSetlist.ID).ToNavigationArgs();
          await FormsApp.Navigation.NavigateToAsync("setlistDetails", args, true);
        }
      }
    }

    /// <summary>
    /// Checks run in order: connectivity, a selected setlist, the reported flag with a dialog that
    /// has no save option, then a confirmation that shows the song count. Only a successful service
    /// delete changes the lists.
    /// </summary>
    private async Task DeleteSetlistAsync()
    {
      if (!App.Connectivity.IsConnected)
      {
        await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.InternetRequiredTitleText);
        return;
      }

      if (MenuSetlist is null)
      {
        return;
      }
      if (MenuSetlist.Reported)
      {
        await ShowReportedDialogAsync(isDeleting: true);
        return;
      }

      var confirmResult = await App.UserNotifier.ShowOptionsDialogAsync(string.Format(AppResources.ConfirmDeleteSetlistText, MenuSetlist?.SongCount),
          AppResources.AreYouSureText,
          AppResources.DeleteText, "Cancel");

      if (confirmResult != AppResources.DeleteText)
      {
        return;
      }

      var result = await _setlistService.DeleteSetlistAsync(MenuSetlist.ID);

      if (!result.IsSuccess)
      {
        await App.UserNotifier.ShowNotificationDialogAsync(AppResources.DeleteSetlistErrorText, "", 1000);
        return;
      }

      // The item is removed from all three lists, then filtering is re-run, which rebuilds the
      // shown page from the first batch.
      SetlistList.Remove(MenuSetlist);
      _currentOptionSetlistList.Remove(MenuSetlist);
      _allSetlistList.Remove(MenuSetlist);

      FilterViewingSetlists();
      MenuSetlist = null;
    }

    /// <summary>
    /// Only save mode is blocked for reported setlists; viewing the note stays allowed.
    /// </summary>
    private async Task LaunchSetlistNoteAsync(SetlistNoteMode mode)
    {
      if (mode == SetlistNoteMode.Save && MenuSetlist.Reported)
      {
        await ShowReportedDialogAsync();
        return;
      }

      var args = new SetlistNotePageNavigationArgs(mode, MenuSetlist.ID).ToNavigationArgs();
      await FormsApp.Navigation.NavigateToAsync("setlistNote", args, true);
    }

    /// <summary>
    /// When sync is disconnected or has no device, IDs are compared against 0. Each loaded
    /// setlist's flag is overwritten, so at most the connected device's setlist stays marked.
    /// </summary>
    private void UpdatePlaybackSyncState()
    {
      if (_allSetlistList != null)
      {
        var connectedSetlistID = _syncService.IsConnected && _syncService.ConnectedDevice != null ? _syncService.ConnectedDevice.SetlistID : 0;
        _allSetlistList?.ForEach(s => s.IsSyncedToPlayback = s.ID == connectedSetlistID);
      }
    }

    /// <summary>
    /// Shared handler for both sync service events, raised by that service.
    /// </summary>
    private void PlaybackSyncService_ConnectivityOrSetlistChanged(object sender, EventArgs e)
    {
      UpdatePlaybackSyncState();
    }

    /// <summary>
    /// When deleting, no confirm button is passed, so only Dismiss is offered. Otherwise choosing
    /// Save as new runs DuplicateSetlistAsync on the menu's setlist.
    /// </summary>
    private async Task ShowReportedDialogAsync(bool isDeleting = false)
    {

      string message, confirmText;
      if (isDeleting)
      {
        message = AppResources.SetlistReportedNoDeleteMessageText;
        confirmText = null;
      }
      else
      {
        message = AppResources.SetlistReportedMessageText;
        confirmText = AppResources.SaveAsNewText;
      }

      var response = await App.UserNotifier.ShowOptionsDialogAsync(message, AppResources.SetlistReportedMessageTitleText,
          confirmText, AppResources.DismissText);

      if (response == AppResources.SaveAsNewText)
      {
        await DuplicateSetlistAsync();
      }
    }

    /// <summary>
    /// Clears only the search text; the loaded setlists stay until the next login clears them.
    /// </summary>
    private void HandleLoggedOutMessage(LoggedOutMessage message) => SearchText = null;

    /// <summary>
    /// A reported setlist shows the reported dialog instead of opening; otherwise the setlist page
    /// opens with its ID, version and demo flag.
    /// </summary>
    private async Task OpenSetlistAsync()
    {
      if (MenuSetlist.Reported)
      {
        await ShowReportedDialogAsync();
        return;
      }

      var id = MenuSetlist.ID;
      var version = MenuSetlist.Version;
      var isDemo = MenuSetlist.IsDemoSetlist;
      var args = new SetlistPageNavigationArgs(id, version, showDemoSetlist: isDemo);
      await FormsApp.Navigation.NavigateToAsync("setlist", args.ToNavigationArgs(), false);
    }
  }
}
