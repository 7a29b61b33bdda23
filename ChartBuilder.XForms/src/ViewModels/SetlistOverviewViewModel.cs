/*
 * Drives a setlist overview screen. It loads a setlist, or the account's demo setlist, from
 * navigation arguments, exposes its songs for display and one-step reordering, and routes menu
 * actions (note, notify team, duplicate, save, restore, delete, chart-update check) to dialogs,
 * services and page navigation. Loading runs through LoadSetlistAsync and ApplyLoadedSetlist into
 * the base UpdateSetlist, whose OnSetlistUpdated override refreshes the song collection, the menu
 * options and the team view model. A save-then-close flow spans a trip to the note page and back,
 * tracked by _closeRequested and _saveCompleted. Playback-sync events only re-raise
 * IsPlaybackSyncSetlist, and Dispose detaches the event handlers attached in the constructor.
 */
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels
{
	public class SetlistOverviewViewModel : SetlistEditingViewModelBase, ISetlistOverviewViewModel
	{
		public SetlistOverviewViewModel(ISetlistService setlistService, IChartService chartService, 
			IPlaybackSyncService syncService)
			: base(setlistService)
		{
			SyncService = syncService;
			SyncService.SetlistChanged += SyncService_SetlistChanged;
			SyncService.ConnectivityChanged += SyncService_ConnectivityChanged;

			_chartService = chartService;
			// The team view model is resolved without caching, so each overview gets its own
			// instance. Its duplicate request is routed to this class's DuplicateSetlistAsync.
			SetlistTeamViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistTeamViewModel>();
			SetlistTeamViewModel.DuplicateSetlistRequested += SetlistTeamViewModel_DuplicateSetlistRequested;
			AddSongsCommand = new RelayCommand(AddSongsAsync);
			ViewSetlistCommand = new RelayCommand<SetlistSong>(async (setlistSong) => await ViewSetlistAsync(setlistSong));
			ViewSetlistWithPlaybackSyncCommand = new RelayCommand(ViewSetlistWithPlaybackSync);
			SetlistMenuOptionSelectedCommand = new RelayCommand<ISelectableOption>(SetlistMenuOptionSelected);
			ToggleSetlistMenuCommand = new RelayCommand(ToggleSetlistMenu);
			ToggleEditModeCommand = new RelayCommand(async () => await ToggleEditModeAsync());
			RefreshSetlistSongsCommand = new RelayCommand(async () => await RefreshSetlistSongsAsync());
			NotifyTeamCommand = new RelayCommand(async () => await NotifyTeamAsync());
			UpdateSetlistCommand = new RelayCommand(UpdateSetlistFromCloudAsync);

			// The menu captures HasLocalChanges when it is built. It is rebuilt in
			// OnSetlistUpdated and OnHasLocalChangesUpdated so the Save and Restore entries track
			// that flag.
			UpdateSetlistMenuOptions();

			// The edit entry is kept out of SetlistMenuOptions. Selecting it still goes through
			// SetlistMenuOptionSelected, which maps its EditDetails action to EditDetailsAsync.
			EditSetlistMenuOption = new SetlistEditDropdownOption
			{
				Title = AppResources.EditSetlistDetailsText,
				ImageResource = "res:editSetlist.svg",
				Action = SetlistEditAction.EditDetails,
			};

			// The handler only reacts when the message's setlist ID matches the loaded setlist;
			// other setlists' messages are ignored.
			MessengerInstance.Register<SetlistNotFoundMessage>(this,
				async (m) =>
				{
					await HandleSetlistNotFoundMessageAsync(m);
				});

			MoveSongDownCommand = new Command<SetlistSong>
			(
				async (setlistSong) => await MoveSongDownCommandExecute(setlistSong)
			);

			MoveSongUpCommand = new Command<SetlistSong>
			(
				async (setlistSong) => await MovesongUpCommandExecute(setlistSong)
			);
		}

		/// <summary>
		/// Moves a song one place toward the top, and does nothing for the first song. Example: a
		/// song at index 3 calls ReOrderSetlistSongAsync(3, 2).
		/// </summary>
		async Task MovesongUpCommandExecute(SetlistSong setlistSong)
		{
			var firstListItem = SetlistSongs.FirstOrDefault();

			if (firstListItem == setlistSong)
			{
				return;
			}

			var oldIndex = SetlistSongs.IndexOf(setlistSong);
			var newIndex = oldIndex - 1;

			await ReOrderSetlistSongAsync(oldIndex, newIndex);
		}

		/// <summary>
		/// Mirror of the move-up step: the last song stays put, and a song at index 2 calls
		/// ReOrderSetlistSongAsync(2, 3).
		/// </summary>
		async Task MoveSongDownCommandExecute(SetlistSong setlistSong)
		{
			var lastListItem = SetlistSongs.LastOrDefault();

			if (lastListItem == setlistSong)
			{
				return;
			}

			var oldIndex = SetlistSongs.IndexOf(setlistSong);
			var newIndex = oldIndex + 1;

			await ReOrderSetlistSongAsync(oldIndex, newIndex);
		}

		public IPlaybackSyncService SyncService { get; }

		/// <summary>
		/// True when the loaded setlist's ID equals the connected device's setlist ID. Demo
		/// setlists always count as a match.
		/// </summary>
		bool SetlistMatchesConnectedDevice
			=> Setlist?.ID == SyncService.ConnectedDevice?.SetlistID || Setlist?.IsDemoSetlist == true;

		/// <summary>
		/// All three conditions are needed: no pending cloud update, a live sync connection, and a
		/// matching setlist. It is re-raised on sync events and after every setlist update.
		/// </summary>
		public bool IsPlaybackSyncSetlist
		{
			get
			{
				return
					!SetlistUpdateAvailable &&
					SyncService.IsConnected &&
					SetlistMatchesConnectedDevice;
			}
		}

		public ICommand UpdateSetlistCommand
		{
			get => _updateSetlistCommand;
			set
			{
				if (Equals(_updateSetlistCommand, value)) return;
				_updateSetlistCommand = value;
				RaisePropertyChanged(nameof(UpdateSetlistCommand));
			}
		}

		public ICommand NotifyTeamCommand
		{
			get => _notifyTeamCommand;
			private set
			{
				if (Equals(_notifyTeamCommand, value)) return;
				_notifyTeamCommand = value;
				RaisePropertyChanged(nameof(NotifyTeamCommand));
			}
		}

		public ISetlistTeamViewModel SetlistTeamViewModel
		{
			get => _setlistTeamViewModel;
			set
			{
				if (Equals(_setlistTeamViewModel, value)) return;
				_setlistTeamViewModel = value;
				RaisePropertyChanged(nameof(SetlistTeamViewModel));
			}
		}

		public ICommand AddSongsCommand { get; }
		public ICommand ViewSetlistCommand { get; }
		public ICommand ViewSetlistWithPlaybackSyncCommand { get; }
		public ICommand SetlistMenuOptionSelectedCommand { get; }
		public ICommand ToggleSetlistMenuCommand { get; }
		public ICommand ToggleEditModeCommand { get; }
		public ICommand RefreshSetlistSongsCommand { get; }

		public ICommand MoveSongUpCommand
		{
			get => _moveSongUpCommand;
			set
			{
				if (Equals(_moveSongUpCommand, value)) return;
				_moveSongUpCommand = value;
				RaisePropertyChanged(nameof(MoveSongUpCommand));
			}
		}

		public ICommand MoveSongDownCommand
		{
			get => _moveSongDownCommand;
			set
			{
				if (Equals(_moveSongDownCommand, value)) return;
				_moveSongDownCommand = value;
				RaisePropertyChanged(nameof(MoveSongDownCommand));
			}
		}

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

		public ISelectableOption EditSetlistMenuOption
		{
			get => _editSetlistMenuOption;
			private set
			{
				if (Equals(_editSetlistMenuOption, value)) return;
				_editSetlistMenuOption = value;
				RaisePropertyChanged(nameof(EditSetlistMenuOption));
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

		public bool IsRefreshingSetlistSongs
		{
			get => _isRefreshingSetlistSongs;
			set
			{
				if (_isRefreshingSetlistSongs == value) return;
				_isRefreshingSetlistSongs = value;
				RaisePropertyChanged(nameof(IsRefreshingSetlistSongs));
			}
		}

		public string HeaderImage
		{
			get => _headerImage;
			set
			{
				if (string.Equals(_headerImage, value, StringComparison.Ordinal)) return;
				_headerImage = value;
				RaisePropertyChanged(nameof(HeaderImage));
			}
		}

		public bool IsEditing
		{
			get => _isEditing;
			set
			{
				if (_isEditing == value) return;
				_isEditing = value;
				RaisePropertyChanged(nameof(IsEditing));
			}
		}

		/// <summary>
		/// ShowOpenSetlistButton is raised on every change because its value depends on the tab.
		/// Selecting tab 1 also starts team initialization through OnTabIndexChanged.
		/// </summary>
		public int TabIndex
		{
			get => _tabIndex;
			set
			{
				if (_tabIndex == value) return;
				_tabIndex = value;
				RaisePropertyChanged(nameof(ShowOpenSetlistButton));
				OnTabIndexChanged();
				RaisePropertyChanged(nameof(TabIndex));
			}
		}

		/// <summary>
		/// False with no songs or a null collection. On tab 1 it is also false for a demo setlist.
		/// Example: 3 demo songs give true on tab 0 and false on tab 1.
		/// </summary>
		public bool ShowOpenSetlistButton
		{
			get => SetlistSongs?.Count > 0 && (TabIndex != 1 || !IsDemoSetlist);
		}

		/// <summary>
		/// Null args are logged and rejected. A call while IsEditing is true leaves all state as it
		/// is. Accepted args are stored for later team initialization. ShowDemoSetlist must parse
		/// as a bool, and SetlistID requires a parsable Version entry as well, or the parse throws.
		/// Args with neither key return without raising any properties.
		/// </summary>
		public override async Task InitializeAsync(Dictionary<string, string> args)
		{
			if (args == null)
			{
				App.Logger().Warn("Rejecting setlist init");
				return;
			}
			if (IsEditing) return;

			_navigationArgs = args;

			var showDemoSetlist = args.ContainsKey("ShowDemoSetlist") &&
				bool.Parse(args["ShowDemoSetlist"]);

			if (showDemoSetlist)
			{
				await LoadDemoSetlistAsync();
			}
			else if (args.ContainsKey("SetlistID"))
			{
				var setlistID = int.Parse(args["SetlistID"]);
				var version = int.Parse(args["Version"]);

				// Name, Date and Duration are optional and fill the header before the load
				// finishes. Duration is parsed with the invariant culture, so "2.5" reads as 2.5
				// in any locale, while Date uses the current culture.
				if (args.TryGetValue("Name", out var title))
					Title = title;

				if (args.TryGetValue("Date", out var date) &&
					DateTime.TryParse(date, out DateTime parsedDate))
					Date = parsedDate;

				if (args.TryGetValue("Duration", out var duration) &&
					double.TryParse(duration, NumberStyles.Any, CultureInfo.InvariantCulture, out double parsedDuration))
					Duration = parsedDuration;

				await RunIsBusyTaskAsync(() => LoadSetlistAsync(setlistID, version));
				UpdateSetlist(Setlist);
			}
			else
			{
				return;
			}

			// _didDuplicateSetlist suppresses the deleted-in-cloud prompt once, on the first
			// initialization after a duplicate was started, and is then cleared.
			if ((Setlist?.SetlistDeletedInCloud == true) && !_didDuplicateSetlist)
			{
				ShowSetlistDeletedPrompt();
			}

			_didDuplicateSetlist = false;
			RaisePropertyChanged(nameof(ShowOpenSetlistButton));
			RaisePropertyChanged(nameof(ShowEmptyState));
			RaisePropertyChanged(nameof(IsDemoSetlist));
			RaisePropertyChanged(nameof(CanUpdateSetlists));
		}

		public override void Dispose()
		{
			base.Dispose();

			MessengerInstance.Unregister<SetlistNotFoundMessage>(this,
				async (m) =>
				{
					await HandleSetlistNotFoundMessageAsync(m);
				});

			SetlistTeamViewModel.DuplicateSetlistRequested -= SetlistTeamViewModel_DuplicateSetlistRequested;

			SyncService.SetlistChanged -= SyncService_SetlistChanged;
			SyncService.ConnectivityChanged -= SyncService_ConnectivityChanged;

			SetlistTeamViewModel.Dispose();
		}

		/// <summary>
		/// The team view model always mirrors this one's active state. When the page becomes active
		/// after a save-and-close request, it leaves only if OnSetlistUpdated saw a setlist update
		/// meanwhile. The request is cleared either way.
		/// </summary>
		protected override async void OnIsActiveChanged()
		{
			SetlistTeamViewModel.IsActive = IsActive;

			if (_closeRequested && IsActive)
			{
				if (_saveCompleted)
				{
					await NavigateBackAsync();
				}

				_closeRequested = false;
			}
		}

		/// <summary>
		/// Does nothing while inactive. With unsaved local changes and a connection, it offers to
		/// save. Choosing save opens the note page in Save mode and postpones leaving until
		/// OnIsActiveChanged. Any other answer falls through to the base navigation.
		/// </summary>
		protected override async Task NavigateBackAsync()
		{
			if (!IsActive) return;

			if (HasLocalChanges && !IsOffline)
			{
				var response =
					await App.UserNotifier.ShowOptionsDialogAsync(
						AppResources.SaveChangesDetailText,
						AppResources.SaveChangesText,
						AppResources.SaveToCloudText,
						AppResources.NotNowText);

				if (response == AppResources.SaveToCloudText)
				{
					_closeRequested = true;
					await LaunchSetlistNoteAsync(SetlistNoteMode.Save);
					return;
				}
			}

			await base.NavigateBackAsync();
		}

		/// <summary>
		/// Rebuilds the bound song list from the new setlist. A setlist arriving while a close is
		/// pending marks the save as completed. The team view model is updated even when the
		/// setlist is null.
		/// </summary>
		protected override void OnSetlistUpdated()
		{
			base.OnSetlistUpdated();

			RaisePropertyChanged(nameof(IsPlaybackSyncSetlist));

			UpdateSetlistMenuOptions();

			if (Setlist != null)
			{
				SetlistSongs = Setlist.Songs.AsObservableCollection();

				if (_closeRequested)
				{
					_saveCompleted = true;
				}
			}

			SetlistTeamViewModel.UpdateSetlist(Setlist);
			RaisePropertyChanged(nameof(ShowOpenSetlistButton));
		}

		protected override void OnHasLocalChangesUpdated()
		{
			base.OnHasLocalChangesUpdated();

			UpdateSetlistMenuOptions();
		}

		async void SetlistTeamViewModel_DuplicateSetlistRequested()
		{
			await DuplicateSetlistAsync();
		}

		/// <summary>
		/// A fresh list of seven entries is built on every call, in display order. Save and Restore
		/// are enabled only with local changes, and Save also shows a notification dot then.
		/// </summary>
		void UpdateSetlistMenuOptions()
		{
			var menuOptions = new List<ISelectableOption>();

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.ViewSetlistNoteText,
				ImageResource = "res:setlistNote.svg",
				Action = SetlistEditAction.ViewNote,
			});

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.NotifyTeamText,
				ImageResource = "res:notifyTeam.svg",
				Action = SetlistEditAction.NotifyTeam,
			});

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.DuplicateSetlistText,
				ImageResource = "res:copy.svg",
				Action = SetlistEditAction.Duplicate,
			});

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.SaveToCloudText,
				ImageResource = "res:saveToCloud.svg",
				Action = SetlistEditAction.SaveToCloud,
				IsEnabled = HasLocalChanges,
				NotificationDotVisible = HasLocalChanges,
			});

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.RestoreFromCloudText,
				ImageResource = "res:cloudDownload.svg",
				Action = SetlistEditAction.Restore,
				IsEnabled = HasLocalChanges,
			});

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.DeleteSetlistText,
				ImageResource = "res:delete.svg",
				Action = SetlistEditAction.Delete,
			});

			menuOptions.Add(new SetlistEditDropdownOption
			{
				Title = AppResources.CheckForChartUpdatesText,
				ImageResource = "res:checkForChartUpdates.svg",
				Action = SetlistEditAction.CheckForChartUpdates,
			});

			SetlistMenuOptions = menuOptions;
		}
		/// <summary>
		/// Same effect as the Restore menu action: it opens the note page in Update mode.
		/// </summary>
		async void UpdateSetlistFromCloudAsync()
		{
			await LaunchSetlistNoteAsync(SetlistNoteMode.Update);
		}

		/// <summary>
		/// &amp;&amp; binds tighter than ||, so the load is skipped when the same ID and version
		/// are already loaded, when the ID is 0, or when a demo setlist is shown. A different ID
		/// clears the old setlist and songs before fetching. The same ID with another version keeps
		/// the current data visible during the reload. A failed fetch shows a dialog and navigates
		/// back.
		/// </summary>
		async Task LoadSetlistAsync(int setlistID, int version)
		{
			if (Setlist?.ID == setlistID && Setlist?.Version == version ||
				(setlistID == 0 || Setlist?.IsDemoSetlist == true))
			{
				return;
			}
			else if (Setlist?.ID != setlistID)
			{
				UpdateSetlist(null);
				SetlistSongs = null;
			}

			var setlistResult = await SetlistService.GetSetlistAsync(setlistID);

			if (setlistResult.IsSuccess)
			{
				ApplyLoadedSetlist(setlistResult.Payload);

				// A setlist not fetched from the server, and not deleted in the cloud, gets an
				// update check. The possibly changed Setlist is then applied again to refresh the
				// songs and header.
				if (!Setlist.SetlistDeletedInCloud && !setlistResult.FetchedFromServer)
				{
					await SetlistService.CheckForSetlistUpdatesAsync(Setlist);
					ApplyLoadedSetlist(Setlist);
				}
			}
			else
			{
				await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.SetlistNotAvailableNotAdminText, AppResources.SetlistNotFoundText, "OK");

				await NavigateBackAsync();
				return;
			}
		}

		/// <summary>
		/// Keeps songs in the order the setlist stores them, takes the header from the first song's
		/// full-size image, and publishes the setlist as App.CurrentSetlist.
		/// </summary>
		void ApplyLoadedSetlist(Setlist setlist)
		{
			UpdateSetlist(setlist);
			SetlistSongs = Setlist.Songs.AsObservableCollection();

			if (SetlistSongs?.Count > 0)
			{
				HeaderImage = SetlistSongs[0].ImageUrlFull;
			}

			App.CurrentSetlist = Setlist;
		}

		/// <summary>
		/// Without a current account nothing loads. A failed demo fetch leaves state unchanged.
		/// Demo songs are sorted by Order, and the header uses the first song's thumbnail.
		/// </summary>
		async Task LoadDemoSetlistAsync()
		{
			if (CurrentAccount == null)
			{
				return;
			}

			var demoSetlistResult = await SetlistService.GetDemoSetlistAsync(CurrentAccount.SiteID);
			if (demoSetlistResult.IsSuccess)
			{
				UpdateSetlist(demoSetlistResult.Payload);
				SetlistSongs = Setlist.Songs.OrderBy(s => s.Order).ToList().AsObservableCollection();

				if (SetlistSongs?.Count > 0)
				{
					HeaderImage = SetlistSongs[0].ImageUrlThumb;
				}

				App.CurrentSetlist = demoSetlistResult.Payload;
			}
		}

		/// <summary>
		/// The dialog is posted to the main thread. Delete leads to DeleteSetlistAsync and Save as
		/// new to DuplicateSetlistAsync; any other answer keeps the setlist as it is.
		/// </summary>
		void ShowSetlistDeletedPrompt()
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				var result = await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.SetlistDeletedMessageText, AppResources.SetlistDeletedTitleText,
						AppResources.SaveAsNewText, null, AppResources.DeleteText);

				if (result == AppResources.DeleteText)
				{
					await DeleteSetlistAsync();
				}
				else if (result == AppResources.SaveAsNewText)
				{
					await DuplicateSetlistAsync();
				}
			});
		}

		/// <summary>
		/// A demo setlist on an account that cannot update setlists gets an explanation dialog
		/// instead of the builder page.
		/// </summary>
		async void AddSongsAsync()
		{
			if (!CanUpdateSetlists && IsDemoSetlist)
			{
				await App.UserNotifier.ShowOptionsDialogAsync(
					AppResources.DemoModeAddingSongsMessageText,
					AppResources.DemoModeAddingSongsText,
					AppResources.GotItText);

				return;
			}

			await FormsApp.Navigation.NavigateToAsync("setlistBuilder", null, true);
		}

		/// <summary>
		/// _isNavigatingToSetlist blocks a second tap until the first navigation completes.
		/// Reported setlists show the reported dialog instead. A null song opens the setlist
		/// without a starting song.
		/// </summary>
		async Task ViewSetlistAsync(SetlistSong song)
		{
			if (!IsActive || _isNavigatingToSetlist) return;

			if (Setlist.Reported)
			{
				await ShowReportedDialogAsync();
			}
			else
			{
				_isNavigatingToSetlist = true;
				var args = new SetlistPageNavigationArgs(Setlist.ID, Setlist.Version, song?.ID, false, false, IsDemoSetlist, false);
				await FormsApp.Navigation.NavigateToAsync("setlist", args.ToNavigationArgs(), false);
				_isNavigatingToSetlist = false;
			}
		}

		/// <summary>
		/// Opens the setlist at the song currently playing on the synced device, with the sync flag
		/// set. Nothing happens without a connected device.
		/// </summary>
		async void ViewSetlistWithPlaybackSync()
		{
			if (SyncService.IsConnected && SyncService.ConnectedDevice != null)
			{
				var args = new SetlistPageNavigationArgs(Setlist.ID, Setlist.Version,
						SyncService.PlaybackSetlistSongID, true, false, IsDemoSetlist, false);

				await FormsApp.Navigation.NavigateToAsync("setlist", args.ToNavigationArgs(), false);
			}
		}

		/// <summary>
		/// Version 0 keeps LoadSetlistAsync from skipping the reload unless the stored version is
		/// also 0. A null Setlist gives ID 0, which returns at once. The refresh indicator is
		/// cleared even if loading throws.
		/// </summary>
		async Task RefreshSetlistSongsAsync()
		{
			try
			{
				await LoadSetlistAsync(Setlist?.ID ?? 0, 0);
			}
			finally
			{
				IsRefreshingSetlistSongs = false;
			}
		}

		/// <summary>
		/// The menu closes before the action runs. Actions without a case, if any, do nothing.
		/// </summary>
		async void SetlistMenuOptionSelected(ISelectableOption option)
		{
			IsSetlistMenuOpen = false;

			switch ((option as SetlistEditDropdownOption).Action)
			{
				case SetlistEditAction.EditDetails:
					await EditDetailsAsync();
					break;
				case SetlistEditAction.NotifyTeam:
					await NotifyTeamAsync();
					break;
				case SetlistEditAction.Duplicate:
					await DuplicateSetlistAsync();
					break;
				case SetlistEditAction.Delete:
					await DeleteSetlistAsync();
					break;
				case SetlistEditAction.ViewNote:
					await LaunchSetlistNoteAsync(SetlistNoteMode.ReadOnly);
					break;
				case SetlistEditAction.SaveToCloud:
					await LaunchSetlistNoteAsync(SetlistNoteMode.Save);
					break;
				case SetlistEditAction.Restore:
					await LaunchSetlistNoteAsync(SetlistNoteMode.Update);
					break;
				case SetlistEditAction.CheckForChartUpdates:
					await CheckForChartUpdates();
					break;
			}
		}

		/// <summary>
		/// Offline, it only shows a message. Online, each song's cached chart version is compared
		/// with the API version. Example: cached 3 and API 4 counts as an update, and songs with no
		/// cached chart never count. Only the no-updates case shows a dialog here. Any exception is
		/// logged and reported in an error dialog.
		/// </summary>
		async Task CheckForChartUpdates()
		{
			try
			{
				if (!App.Connectivity.IsConnected)
				{
					await App.UserNotifier
						.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
							AppResources.OfflineSupportMessageText, "OK");
				}
				else
				{
					var updatesFound = false;

					await RunIsBusyTaskAsync(async () =>
					{
						foreach (var song in SetlistSongs)
						{
							var cachedChart = await _chartService.GetChartFromRepositoryAsync(song.ChartID, song.ID);

							var chartResult = await _chartService
								.GetChartFromApiAsync(song.ContentType, false, song.ChartID);

							if (cachedChart != null && cachedChart.Version < chartResult.Payload.Version)
								updatesFound = true;
						}
					}, null, true);

					if (!updatesFound)
						await App.UserNotifier.ShowOptionsDialogAsync(
							AppResources.NoChartUpdatesAvailableText, AppResources.CheckForChartUpdatesText, AppResources.OKText);
				}
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex, "Error checking for chart updates.");
				await App.UserNotifier.ShowOptionsDialogAsync(
					AppResources.ErrorCheckingForChartUpdatesText, AppResources.CheckForChartUpdatesText, AppResources.OKText);
			}
		}

		async Task EditDetailsAsync()
		{
			if (Setlist.Reported)
			{
				await ShowReportedDialogAsync();
			}
			else
			{
				await FormsApp.Navigation.NavigateToAsync("setlistDetails", null, true);
			}
		}

		/// <summary>
		/// Needs a connection. A ModifiedSetlist carries unsaved changes, so the user is offered a
		/// save rather than a duplicate in the same call. Otherwise the details page opens in
		/// duplicate mode, and the flag is set after that navigation returns.
		/// </summary>
		async Task DuplicateSetlistAsync()
		{
			if (!App.Connectivity.IsConnected)
			{
				await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
						AppResources.OfflineMessageGenericActionText, "OK");

				return;
			}

			if (Setlist is ModifiedSetlist)
			{
				var choice = await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.DuplicatingUnsavedSetlistText,
						AppResources.SaveSetlistToCloudText, AppResources.SaveToCloudText, "Cancel");

				if (choice == AppResources.SaveToCloudText)
				{
					await LaunchSetlistNoteAsync(SetlistNoteMode.Save);
				}
			}
			else
			{
				var args = new SetlistDetailsPageNavigationArgs(true, Setlist.ID);
				await FormsApp.Navigation.NavigateToAsync("setlistDetails", args.ToNavigationArgs(), true);
				_didDuplicateSetlist = true;
			}
		}

		/// <summary>
		/// Skipped for a null setlist. Reported or offline setlists get a dialog instead. Only a
		/// successful result is confirmed to the user, and a failure shows nothing here.
		/// </summary>
		async Task NotifyTeamAsync()
		{
			if (Setlist == null) return;

			if (Setlist.Reported)
			{
				await ShowReportedDialogAsync();
				return;
			}

			if (!App.Connectivity.IsConnected)
			{
				await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
						AppResources.OfflineMessageGenericActionText, "OK");

				return;
			}

			var result = await SetlistService.NotifyPeopleForSetlistAsync(Setlist.ID);

			if (result?.IsSuccess == true)
				await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.NotifyTeamDetailText, AppResources.NotifyTeamTitleText,
						"OK");
		}

		/// <summary>
		/// Runs its checks in order: connectivity first, then reported state, which uses the
		/// no-delete variant of the dialog, then a confirmation that includes the song count. A
		/// successful delete broadcasts a setlist model-updated message and goes back.
		/// </summary>
		async Task DeleteSetlistAsync()
		{
			if (!App.Connectivity.IsConnected)
			{
				await App.UserNotifier
					.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
						AppResources.InternetRequiredTitleText, "OK");

				return;
			}

			if (Setlist.Reported)
			{
				await ShowReportedDialogAsync(isDeleting: true);
				return;
			}

			string confirmResult = await App.UserNotifier.ShowOptionsDialogAsync(
				string.Format(AppResources.ConfirmDeleteSetlistText, Setlist?.SongCount),
				AppResources.AreYouSureText, AppResources.DeleteText, "Cancel");

			if (confirmResult != AppResources.DeleteText)
			{
				return;
			}

			LogicResultBase result = await SetlistService.DeleteSetlistAsync(Setlist.ID);
			if (!result.IsSuccess)
			{
				await App.UserNotifier.ShowNotificationDialogAsync(AppResources.DeleteSetlistErrorText, "");
			}
			else
			{
				App.Messenger.Send(new ModelUpdatedMessage<Setlist>());
				await FormsApp.Navigation.GoBackAsync(false);
			}
		}

		void ToggleSetlistMenu()
		{
			IsSetlistMenuOpen = !IsSetlistMenuOpen;
		}

		/// <summary>
		/// When leaving edit mode with unsaved changes and a connection, a save is offered. Edit
		/// mode toggles whatever the answer, and also after the note page is launched.
		/// </summary>
		async Task ToggleEditModeAsync()
		{
			if (Setlist == null)
			{
				return;
			}

			if (Setlist.Reported)
			{
				await ShowReportedDialogAsync();
				return;
			}

			if (IsEditing && HasLocalChanges && !IsOffline)
			{
				var response =
					await App.UserNotifier.ShowOptionsDialogAsync(
						AppResources.SaveChangesDetailText,
						AppResources.SaveChangesText,
						AppResources.SaveToCloudText,
						AppResources.NotNowText);

				if (response == AppResources.SaveToCloudText)
				{
					await LaunchSetlistNoteAsync(SetlistNoteMode.Save);
				}
			}

			IsEditing = !IsEditing;
		}

		/// <summary>
		/// Only Save mode is blocked for reported setlists; read-only and update modes still open
		/// the note page.
		/// </summary>
		async Task LaunchSetlistNoteAsync(SetlistNoteMode mode)
		{
			if (mode == SetlistNoteMode.Save && Setlist.Reported)
			{
				await ShowReportedDialogAsync();
				return;
			}

			var args = new SetlistNotePageNavigationArgs(mode, Setlist.ID);
			await FormsApp.Navigation.NavigateToAsync("setlistNote", args.ToNavigationArgs(), true);
		}

		async Task HandleSetlistNotFoundMessageAsync(SetlistNotFoundMessage message)
		{
			if (Setlist?.ID == message.SetlistID)
			{
				await App.UserNotifier.ShowOptionsDialogAsync(
					AppResources.SetlistDeletedText, 
					AppResources.SetlistUnavailableText, AppResources.OKText);
				await NavigateBackAsync();
			}
		}

		void SyncService_ConnectivityChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged(nameof(IsPlaybackSyncSetlist));
		}

		void SyncService_SetlistChanged(object sender, EventArgs e)
		{
			RaisePropertyChanged(nameof(IsPlaybackSyncSetlist));
		}

		/// <summary>
		/// When deleting, the confirm button is null, so only Dismiss is offered. Otherwise Save as
		/// new leads to DuplicateSetlistAsync.
		/// </summary>
		async Task ShowReportedDialogAsync(bool isDeleting = false)
		{
			string message;
			string confirmText;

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

			var response =
				await App.UserNotifier.ShowOptionsDialogAsync(
					message,
					AppResources.SetlistReportedMessageTitleText,
					confirmText,
					AppResources.DismissText);

			if (response == AppResources.SaveAsNewText)
			{
				await DuplicateSetlistAsync();
			}
		}

		/// <summary>
		/// Runs on every switch to tab 1, initializing the team view model again with the arguments
		/// stored by the last accepted InitializeAsync. The TabIndex setter does not wait for it.
		/// </summary>
		async void OnTabIndexChanged()
		{
			if (TabIndex == 1)
			{
				await SetlistTeamViewModel.InitializeAsync(_navigationArgs);
			}
		}

		/// <summary>
		/// Null until InitializeAsync accepts non-null args.
		/// </summary>
		Dictionary<string, string> _navigationArgs;
		bool _didDuplicateSetlist;
		/// <summary>
		/// Set when a save is chosen while navigating back, and cleared on the next activation of
		/// the page.
		/// </summary>
		bool _closeRequested;
		/// <summary>
		/// Set by OnSetlistUpdated while a close is pending; it lets OnIsActiveChanged finish the
		/// navigation back.
		/// </summary>
		bool _saveCompleted;
		bool _isNavigatingToSetlist;
		IChartService _chartService;

		ICommand _updateSetlistCommand;
		ICommand _notifyTeamCommand;
		ISetlistTeamViewModel _setlistTeamViewModel;
		ICommand _moveSongUpCommand;
		ICommand _moveSongDownCommand;
		IList<ISelectableOption> _setlistMenuOptions;
		ISelectableOption _editSetlistMenuOption;
		bool _isSetlistMenuOpen,
			 _isRefreshingSetlistSongs,
			_isEditing;
		string _headerImage;
		int _tabIndex;
	}
}
