/*
 * Holds the editable state of one setlist for screens that show and change it, and keeps that
 * state in step with the setlist service. Subclasses load a setlist through UpdateSetlist, which
 * copies title, date and duration into bindable properties, sets the two change flags and then
 * calls the OnSetlistUpdated hook. Reordering and song removal change the bound song collection
 * first and then ask the service to store the change. SetlistUpdatedMessage broadcasts reach the
 * instance from construction until Dispose, and the one that follows a reorder only refreshes
 * HasLocalChanges.
 */
using System;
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
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Extensions;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
	public abstract class SetlistEditingViewModelBase : FormsViewModel
	{
		#region Fields

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string _title;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		DateTime? _date;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		double? _duration;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Setlist _setlist;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool _hasLocalChanges;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool _setlistUpdateAvailable;

		ObservableCollection<SetlistSong> _setlistSongs;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool _hasSongs = true;

		/// <summary>
		/// Set just before the reorder call to the service so the next SetlistUpdatedMessage is
		/// handled as the result of that reorder; the message handler clears it again.
		/// </summary>
		bool _ignoreSetlistUpdate;

		#endregion

		#region Properties

		public ICommand RemoveSetlistSongCommand { get; }

		/// <summary>
		/// Editing needs a loaded setlist and either update permission from the base class or a
		/// demo setlist.
		/// </summary>
		public bool CanEditSetlist => Setlist is object && (CanUpdateSetlists || IsDemoSetlist);

		public bool IsDemoSetlist => Setlist?.IsDemoSetlist ?? false;

		public string Title
		{
			get { return _title; }

			protected set
			{
				if (string.Equals(_title, value, StringComparison.Ordinal))
					return;

				_title = value;
				RaisePropertyChanged();
			}
		}

		public DateTime? Date
		{
			get { return _date; }

			protected set
			{
				if (_date == value)
					return;

				_date = value;
				// HasDateAndDuration depends on both Date and Duration, so each setter raises it
				// too.
				RaisePropertyChanged(nameof(HasDateAndDuration));
				RaisePropertyChanged();
			}
		}

		public double? Duration
		{
			get { return _duration; }

			protected set
			{
				if (_duration == value)
					return;

				_duration = value;
				RaisePropertyChanged(nameof(HasDateAndDuration));
				RaisePropertyChanged();
			}
		}

		public bool HasDateAndDuration => Date.HasValue && Duration.HasValue;

		public Setlist Setlist
		{
			get => _setlist;
			private set
			{
				if (Equals(_setlist, value))
					return;

				_setlist = value;
				// CanEditSetlist and IsDemoSetlist are computed from Setlist, so they are notified
				// whenever it is replaced.
				RaisePropertyChanged(nameof(CanEditSetlist));
				RaisePropertyChanged(nameof(IsDemoSetlist));
				RaisePropertyChanged();
			}
		}

		public bool HasLocalChanges
		{
			get => _hasLocalChanges;

			set
			{
				if (_hasLocalChanges == value)
					return;

				_hasLocalChanges = value;

				RaisePropertyChanged();
			}
		}

		public bool SetlistUpdateAvailable
		{
			get => _setlistUpdateAvailable;

			set
			{
				if (_setlistUpdateAvailable == value)
					return;

				_setlistUpdateAvailable = value;

				RaisePropertyChanged();
			}
		}

		public bool HasSongs
		{

			get => _hasSongs;

			private set
			{
				if (_hasSongs == value)
					return;

				_hasSongs = value;
				// ShowEmptyState is computed from HasSongs and IsBusy, so it is raised by name
				// whenever HasSongs changes.
				RaisePropertyChanged("ShowEmptyState");
				RaisePropertyChanged();
			}
		}

		public bool ShowEmptyState => !IsBusy && !HasSongs;


		public ObservableCollection<SetlistSong> SetlistSongs
		{
			get
			{
				return _setlistSongs;
			}

			protected set
			{
				if (Equals(_setlistSongs, value))
					return;

				_setlistSongs = value;
				RaisePropertyChanged();
				// Recomputed only when the whole collection is replaced; a null collection or one
				// with zero items gives false.
				HasSongs = _setlistSongs?.Count > 0;
			}
		}

		#endregion

		#region Construction

		public SetlistEditingViewModelBase(ISetlistService setlistService)
		{
			SetlistService = setlistService;

			RemoveSetlistSongCommand = new RelayCommand<SetlistSong>(async setlistSong => await RemoveSetlistSongAsync(setlistSong));
			// The registration lasts until Dispose, which unregisters the same handler.
			App.Messenger.Register<SetlistUpdatedMessage>(this, OnSetlistUpdated);
		}

		#endregion

		#region Implementation

		public override void Dispose()
		{
			base.Dispose();

			App.Messenger.Unregister<SetlistUpdatedMessage>(this, OnSetlistUpdated);
		}

		protected ISetlistService SetlistService { get; }

		/// <summary>
		/// Moves one song and renumbers every song 1..n by its new position; for example, moving
		/// index 2 to 0 in [A,B,C] gives C=1, A=2, B=3. For a setlist that is not a demo, the new
		/// order goes to the service, and if that fails the saved items and their former Order
		/// values are put back. A demo setlist is reordered in memory only.
		/// </summary>
		internal async Task ReOrderSetlistSongAsync(int oldIndex, int newIndex)
		{
			// Snapshot taken before Move so the previous list and Order values can be restored.
			var previousItems = SetlistSongs.ToList();
			var previousOrders = previousItems.Select(x => x.Order).ToList();

			SetlistSongs.Move(oldIndex, newIndex);
			for (var i = 1; i <= SetlistSongs.Count; i++)
			{
				SetlistSongs.First(x => x.ID == SetlistSongs[i - 1].ID).Order = i;
			}

			if (!IsDemoSetlist)
			{
				// Ignore the next update
				_ignoreSetlistUpdate = true;

				var result = await SetlistService.ReorderSetlistAsync(Setlist.ID, SetlistSongs.ToList());
				if (!result.IsSuccess)
				{
					for (var i = 0; i < previousItems.Count; i++)
					{
						previousItems[i].Order = previousOrders[i];
					}
					// Replacing the collection through the setter also recomputes HasSongs.
					SetlistSongs = previousItems.AsObservableCollection();
				}
			}
		}

		protected virtual void OnHasLocalChangesUpdated()
		{
		}

		/// <summary>
		/// Title, date and duration are copied only for a non-null setlist, so passing null keeps
		/// the old values but clears Setlist and sets both flags to false.
		/// </summary>
		protected void UpdateSetlist(Setlist setlist)
		{
			if (setlist is object)
			{
				Title = setlist.Title;
				Date = setlist.SetlistDate;
				Duration = setlist.Duration;
			}

			Setlist = setlist;
			HasLocalChanges = Setlist is ModifiedSetlist;
			SetlistUpdateAvailable = Setlist?.NewVersionAvailable ?? false;
			OnSetlistUpdated();
		}

		protected virtual void OnSetlistUpdated()
		{
		}

		async Task RemoveSetlistSongAsync(SetlistSong setlistSong)
		{
			// Only a song found in the loaded setlist's Songs is removed, and it leaves the bound
			// collection before the service call is awaited.
			if (Setlist.Songs.Contains(setlistSong))
			{
				App.Logger().Trace($"Remove setlist[{Setlist.Title}_{Setlist.ID}] song [{setlistSong.Title}_{setlistSong.ID}]");

				SetlistSongs.Remove(setlistSong);

				await SetlistService.RemoveSetlistSongAsync(Setlist.ID, setlistSong.ID);

			}
		}

		/// <summary>
		/// The message that follows a reorder only refreshes HasLocalChanges and runs the
		/// OnHasLocalChangesUpdated hook. Any other message becomes App.CurrentSetlist and, when
		/// its ID matches the shown setlist, is loaded through UpdateSetlist.
		/// </summary>
		void OnSetlistUpdated(SetlistUpdatedMessage message)
		{
			if (_ignoreSetlistUpdate)
			{
				HasLocalChanges = message.Setlist is ModifiedSetlist;
				OnHasLocalChangesUpdated();
				_ignoreSetlistUpdate = false;
			}
			else
			{
				App.CurrentSetlist = message.Setlist;

				if (Setlist is object && message.Setlist.ID == Setlist.ID)
				{
					UpdateSetlist(message.Setlist);
				}
			}
		}

		#endregion
	}
}
