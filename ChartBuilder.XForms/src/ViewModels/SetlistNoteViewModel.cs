/*
 * Backs a dialog that shows or collects a change note for one setlist and, depending on its mode,
 * saves local changes to the cloud, pulls a newer version, or only closes. InitializeAsync reads
 * Mode, ShouldForceUpdate and SetlistID from the navigation arguments, loads the setlist and, in
 * ReadOnly and Update modes, fills Note from it. The action button stays disabled until that
 * setlist is loaded. Pressing the button runs the action for the current mode inside a busy task
 * and reports the outcome through the user notifier. It then navigates back and clears the note,
 * unless the app is offline or the user backs out of the conflict prompt.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
	public class SetlistNoteViewModel : FormsViewModel, ISetlistNoteViewModel
	{
		readonly ISetlistService _setlistService;

		Setlist _setlist;

		public SetlistNoteViewModel(ISetlistService setlistService)
		{
			_setlistService = setlistService;

			CloseCommand = new RelayCommand(async () => await CloseAsync());

			ButtonCommand = new RelayCommand(
				async () => await ButtonClicked(),
				CanExecuteButtonCommand);
		}

		/// <summary>
		/// CanExecute for ButtonCommand; it becomes true only after InitializeAsync stores the
		/// setlist and raises CanExecuteChanged.
		/// </summary>
		bool CanExecuteButtonCommand() => _setlist is object;

		#region Properties

		public ICommand CloseCommand { get; }

		public ICommand ButtonCommand { get; }

		public SetlistNoteMode Mode
		{
			get;
			private set
			{
				// IsReadOnly, Title, DetailText and ButtonText are all computed from Mode, so each
				// is notified along with it.
				if (field == value) return;

				field = value;

				RaisePropertyChanged(nameof(IsReadOnly));
				RaisePropertyChanged(nameof(Title));
				RaisePropertyChanged(nameof(DetailText));
				RaisePropertyChanged(nameof(ButtonText));
				RaisePropertyChanged();
			}
		}

        /// <summary>
        /// Every mode other than Save counts as read-only.
        /// </summary>
        public bool IsReadOnly => Mode is not SetlistNoteMode.Save;

		public string Title => string.Equals(IsReadOnly, true) ? AppResources.SetlistNoteText : AppResources.SaveToCloudText;

		public string DetailText => IsReadOnly ? AppResources.ChangesHaveBeenMadeText : AppResources.DescribeChangesText;

		/// <summary>
		/// Save maps to the save label, Update to the update label, and any other mode to dismiss,
		/// each upper-cased.
		/// </summary>
		public string ButtonText => Mode == SetlistNoteMode.Save ? AppResources.SaveText.ToUpper() : Mode == SetlistNoteMode.Update ? AppResources.UpdateText.ToUpper() : AppResources.DismissText.ToUpper();

		public string Note
		{
			get;
			set
			{
				if (string.Equals(field, value, StringComparison.Ordinal))
					return;

				field = value;

				RaisePropertyChanged();
			}
		}

		/// <summary>
		/// Passed to UploadModifiedSetlistAsync on the plain save and overwrite path; the
		/// save-as-new path passes false instead.
		/// </summary>
		public bool ShouldForceUpdate
		{
			get;

			set
			{
				if (field == value)
					return;

				field = value;

				RaisePropertyChanged();
			}
		}

		#endregion

		#region Overrides

		public override async Task InitializeAsync(Dictionary<string, string> args)
		{
			await base.InitializeAsync(args);

			// Without arguments no mode, flag or setlist is set, so the button stays disabled.
			if (args is null) return;

			if (args.ContainsKey("Mode")) Mode = (SetlistNoteMode)Enum.Parse(typeof(SetlistNoteMode), args["Mode"]);
			if (args.ContainsKey("ShouldForceUpdate")) ShouldForceUpdate = bool.Parse(args["ShouldForceUpdate"]);

			await Task.Delay(250);

			await RunIsBusyTaskAsync(async () =>
			{
				// SetlistID is read with no key check, so a missing key or non-numeric text throws
				// inside the busy task.
				var setlistId = int.Parse(args["SetlistID"]);
				var result = await _setlistService.GetSetlistAsync(setlistId);

				if (result.IsSuccess)
				{
					_setlist = result.Payload;

					// Save mode leaves Note unchanged; ReadOnly shows the stored change note and
					// Update shows the note of the newer version.
					switch(Mode)
					{
						case SetlistNoteMode.ReadOnly:
							Note = _setlist.ChangeNote;
							break;
						case SetlistNoteMode.Update:
							Note = _setlist.NewVersionChangeNote;
							break;
					}

					// CanExecuteChanged is raised on the main thread so the bound button queries
					// CanExecuteButtonCommand again.
					Device.BeginInvokeOnMainThread(() => ((RelayCommand)ButtonCommand).RaiseCanExecuteChanged());
				}
			});
		}

		#endregion

		#region Implementation

		async Task CloseAsync()
		{
			await FormsApp.Navigation.GoBackAsync(false);

			// Cleared after navigation so the note does not carry over into a later use of this
			// instance.
			Note = string.Empty;
		}

		async Task ButtonClicked()
		{
			await RunIsBusyTaskAsync(async () =>
			{
				// When offline only a notice is shown, and the dialog is not closed.
				if (IsOffline)
				{
					await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText, AppResources.InternetRequiredTitleText, "OK");
				}
				else
				{
					if (Mode == SetlistNoteMode.Save)
					{
						// When a newer version exists, the user chooses between saving as a new
						// setlist, overwriting, or backing out. Backing out returns before
						// CloseAsync, and any response that matches none of the three saves
						// nothing but still closes.
						if (_setlist is object && _setlist.NewVersionAvailable)
						{
							var response = await App.UserNotifier.ShowOptionsDialogAsync(AppResources.SetlistSavedFromAnotherDeviceWarningText, AppResources.AreYouSureText,
								AppResources.SaveAsNewText, AppResources.NevermindText, AppResources.OverwriteText);

							if (response == AppResources.NevermindText)
							{
								return;
							}

							if (response == AppResources.SaveAsNewText)
							{
								await SaveAsNewSetlistAsync();
							}
							else if (response == AppResources.OverwriteText)
							{
								await SaveSetlistAsync();
							}
						}
						else
						{
							await SaveSetlistAsync();
						}
					}
					else if (Mode == SetlistNoteMode.Update)
					{
						await UpdateSetlistAsync();
					}

					// Reached in every mode once the app is online, so ReadOnly mode only closes.
					await CloseAsync();
				}
			});
		}

		async Task SaveSetlistAsync()
		{
			if (_setlist is null)
			{
				return;
			}

			ChartBuilderEvents.TrackSetlistAction(AnalyticsSetlistAction.SaveSetlistToCloud);

			var result = await _setlistService.UploadModifiedSetlistAsync(_setlist.ID, Note, ShouldForceUpdate);
			if (result.IsSuccess)
				await App.UserNotifier.ShowNotificationDialogAsync(AppResources.SetlistSavedText, "res:addedCheckmark.svg", 1000);
			else
				await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, AppResources.OKText, "");
		}

		/// <summary>
		/// Copies the setlist's metadata into a newly created setlist, adds each song to it and
		/// uploads it with the note. A failure at creation or upload shows the generic error
		/// dialog.
		/// </summary>
		async Task SaveAsNewSetlistAsync()
		{
			if (_setlist is null)
			{
				return;
			}

			var newSetlistResult = await _setlistService.CreateSetlistAsync(
				_setlist.Title,
				_setlist.SetlistDate,
				_setlist.IsPinned,
				_setlist.Projected,
				_setlist.Streamed,
				_setlist.ServiceTypeID,
				_setlist.Times,
				_setlist.Description,
				_setlist.Tag);

			if (newSetlistResult.IsSuccess)
			{
				var newSetlist = newSetlistResult.Payload;

				foreach (var song in _setlist.Songs)
				{
					await _setlistService.AddSetlistSongAsync(newSetlist.ID, song, false);
				}

				var result = await _setlistService.UploadModifiedSetlistAsync(newSetlist.ID, Note, false);
				if (result.IsSuccess)
				{
					// The local copy of the original is deleted only after the new setlist has
					// uploaded successfully.
					await _setlistService.DeleteLocalSetlistAsync(_setlist.ID, true);

					await App.UserNotifier.ShowNotificationDialogAsync(AppResources.SetlistSavedText, "res:addedCheckmark.svg", 1000);
				}
				else
					await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, AppResources.OKText, "");
			}
			else
				await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, AppResources.OKText, "");
		}

		async Task UpdateSetlistAsync()
		{
			if (_setlist is null)
			{
				return;
			}

			// Asks the service to update this setlist from the API by its ID; success and failure
			// each show their own dialog.
			var result = await _setlistService.UpdateSetlistFromApiAsync(_setlist.ID);
			if (result.IsSuccess)
			{
				await App.UserNotifier.ShowNotificationDialogAsync(AppResources.SetlistUpdatedText, "res:addedCheckmark.svg", 1000);
			}
			else
				await App.UserNotifier.ShowOptionsDialogAsync(AppResources.GenericErrorMessageText, AppResources.GenericErrorTitleText, AppResources.OKText, "");
		}

		#endregion
	}
}
