/*
 * Edits a single service time's start and end, then reports the result through the app messenger
 * instead of returning it. InitializeAsync fills the fields from navigation args when any are
 * given; otherwise the fields keep their current values. Save first checks that the start is
 * before the end, and only then sends an Update message carrying a new ServiceTime and navigates
 * back. Delete sends a Delete message with no model and navigates back. ServiceTimesViewModel
 * receives these messages and applies them to the entry it remembered when opening this page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Messages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Class ServiceTimeDetailsViewModel.
    /// Implements the <see cref="FormsViewModel" />
    /// Implements the <see cref="IServiceTimeDetailsViewModel" />
    /// </summary>
    /// <seealso cref="FormsViewModel" />
    /// <seealso cref="IServiceTimeDetailsViewModel" />
    public class ServiceTimeDetailsViewModel : FormsViewModel, IServiceTimeDetailsViewModel
    {
        #region Fields

        private bool _isEditing;
        private TimeSpan _startTime;
        private TimeSpan _endTime;
        private bool _canDelete;
        /// <summary>
        /// Starts true, so IsValid reads as valid until Validate first runs during a save.
        /// </summary>
        private bool _isValid = true;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceTimeDetailsViewModel"/> class.
        /// </summary>
        public ServiceTimeDetailsViewModel()
        {
            BackCommand = new RelayCommand(async () => await NavigateBackAsync());
            SaveCommand = new RelayCommand(async () => await SaveAsync());
            DeleteCommand = new RelayCommand(async () => await DeleteAsync());
        }

        #endregion

        #region IServiceTimeDetailsViewModel

        #region Properties

        public ICommand BackCommand { get; }

        public ICommand SaveCommand { get; }

        public ICommand DeleteCommand { get; }

        public bool IsEditing
        {
            get => _isEditing;
            private set
            {
                if (_isEditing == value) return;
                _isEditing = value;
                // TitleText is computed from IsEditing, so its change is raised here along with
                // IsEditing's own.
                RaisePropertyChanged(nameof(TitleText));
                RaisePropertyChanged();
            }
        }

        public string TitleText => IsEditing ? AppResources.EditServiceTimeText : AppResources.AddServiceTimeText;

        public TimeSpan StartTime
        {
            get => _startTime;
            set
            {
                // Equals compares the two TimeSpans by value, so setting the same time raises
                // nothing.
                if (Equals(_startTime, value)) return;
                _startTime = value;
                RaisePropertyChanged();
            }
        }

        public TimeSpan EndTime
        {
            get => _endTime;
            set
            {
                if (Equals(_endTime, value)) return;
                _endTime = value;
                RaisePropertyChanged();
            }
        }

        public bool CanDelete
        {
            get => _canDelete;
            private set
            {
                if (_canDelete == value) return;
                _canDelete = value;
                RaisePropertyChanged();
            }
        }

        public bool IsValid
        {
            get => _isValid;
            private set
            {
                if (_isValid == value) return;
                _isValid = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #endregion

        #region FormsViewModel

        #region Methods

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);
            // Null or empty args leave the fields unchanged. When args are present, all four keys
            // must exist and parse: a missing key throws KeyNotFoundException and a badly
            // formatted value throws FormatException.
            if (args?.Any() == true)
            {
                // The keys are the property names themselves. TimeSpan.Parse accepts values such
                // as "10:00:00".
                StartTime = TimeSpan.Parse(args[nameof(StartTime)]);
                EndTime = TimeSpan.Parse(args[nameof(EndTime)]);
                IsEditing = bool.Parse(args[nameof(IsEditing)]);
                CanDelete = bool.Parse(args[nameof(CanDelete)]);
            }
        }

        #endregion

        #endregion

        #region Private methods

        private async Task SaveAsync()
        {
            Validate();
            if (IsValid)
            {
                // Update is sent even for a new time; the list view model treats an Update with no
                // selected index as an add.
                Core.App.Messenger.Send(new ModelUpdatedMessage<ServiceTime>(
                    new ServiceTime { StartTime = StartTime, EndTime = EndTime }, ModelUpdateAction.Update));
                await NavigateBackAsync();
            }
        }

        private async Task DeleteAsync()
        {
            // The model is null because the receiver removes the entry at the index it stored
            // itself.
            Core.App.Messenger.Send(new ModelUpdatedMessage<ServiceTime>(null, ModelUpdateAction.Delete));
            await NavigateBackAsync();
        }

        private void Validate()
        {
            // The comparison is strict, so equal times are invalid. A span crossing midnight, such
            // as 23:00 to 01:00, also fails because 23:00 is greater than 01:00.
            IsValid = (StartTime < EndTime);
        }

        #endregion
    }
}
