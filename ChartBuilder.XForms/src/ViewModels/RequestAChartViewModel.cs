/*
 * Backs a form for requesting a chart for a song. The two commands route into CloseAsync and
 * SendAsync, the text properties hold the user's entries, and the two validation texts carry
 * per-field error messages. Reset clears every field except IssueText, and it runs both when the
 * view model is constructed and each time InitializeAsync is called, so a reused instance starts
 * empty. SendAsync checks connectivity first, then validates title and artist. Only when both pass
 * does it hand the three values to the chart service inside RunIsBusyTaskAsync, navigate back and
 * show a confirmation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    /// <summary>
    /// Class RequestAChartViewModel.
    /// Implements the <see cref="FormsViewModel" />
    /// Implements the <see cref="IRequestAChartViewModel" />
    /// </summary>
    /// <seealso cref="FormsViewModel" />
    /// <seealso cref="IRequestAChartViewModel" />
    public class RequestAChartViewModel : FormsViewModel, IRequestAChartViewModel
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and used only by SendAsync to submit the request.
        /// </summary>
        private readonly IChartService _chartService;
        private string _issueText;
        private string _songTitle;
        private string _artist;
        private string _album;
        private string _songTitleValidationText;
        private string _artistValidationText;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestAChartViewModel"/> class.
        /// </summary>
        /// <param name="chartService">The chart service.</param>
        public RequestAChartViewModel(IChartService chartService)
        {
            _chartService = chartService;

            // Each command wraps an async lambda, so the command returns to its caller at the
            // first await inside CloseAsync or SendAsync.
            CloseCommand = new RelayCommand(async () => await CloseAsync());
            SendCommand = new RelayCommand(async () => await SendAsync());

            Reset();
        }

        #endregion

        #region IRequestAChartViewModel

        #region Properties

        public ICommand CloseCommand { get; }

        public ICommand SendCommand { get; }

        public string IssueText
        {
            get => _issueText;
            set
            {
                // The ordinal comparison skips the assignment and notification when the text is
                // unchanged, so a binding that writes back the same value raises no
                // PropertyChanged. The other setters follow the same pattern.
                if (string.Equals(_issueText, value, StringComparison.Ordinal)) return;
                _issueText = value;
                RaisePropertyChanged();
            }
        }

        public string SongTitle
        {
            get => _songTitle;
            set
            {
                if (string.Equals(_songTitle, value, StringComparison.Ordinal)) return;
                _songTitle = value;
                RaisePropertyChanged();
            }
        }

        public string Artist
        {
            get => _artist;
            set
            {
                if (string.Equals(_artist, value, StringComparison.Ordinal)) return;
                _artist = value;
                RaisePropertyChanged();
            }
        }

        public string Album
        {
            get => _album;
            set
            {
                if (string.Equals(_album, value, StringComparison.Ordinal)) return;
                _album = value;
                RaisePropertyChanged();
            }
        }

        public string SongTitleValidationText
        {
            get => _songTitleValidationText;
            set
            {
                if (string.Equals(_songTitleValidationText, value, StringComparison.Ordinal)) return;
                _songTitleValidationText = value;
                RaisePropertyChanged();
            }
        }

        public string ArtistValidationText
        {
            get => _artistValidationText;
            set
            {
                if (string.Equals(_artistValidationText, value, StringComparison.Ordinal)) return;
                _artistValidationText = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #endregion

        #region FormsViewModel

        #region Methods

        /// <summary>
        /// Clears the form each time the page is initialized; args are not read.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            Reset();
        }

        #endregion

        #endregion

        #region Private methods

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync();
        }

        private async Task SendAsync()
        {
            // Connectivity is checked before validation, so an offline attempt shows the dialog
            // and leaves the field error texts as they were.
            if (!Core.App.Connectivity.IsConnected)
            {
                await Core.App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
                    AppResources.OfflineMessageGenericActionText, "OK");
                return;
            }

            // Both fields are checked even when the first fails, so every missing field is flagged
            // at once, and whitespace-only input counts as empty. For example, title "  " with
            // artist "Adele" sets SongTitleValidationText to the required message, clears
            // ArtistValidationText and sends nothing.
            var valid = true;

            if (string.IsNullOrWhiteSpace(SongTitle))
            {
                SongTitleValidationText = AppResources.FieldRequiredText;
                valid = false;
            }
            else
            {
                // Clearing the message on success removes an error left by an earlier failed
                // attempt.
                SongTitleValidationText = string.Empty;
            }

            if (string.IsNullOrWhiteSpace(Artist))
            {
                ArtistValidationText = AppResources.FieldRequiredText;
                valid = false;
            }
            else
            {
                ArtistValidationText = string.Empty;
            }

            if (valid)
            {
                // The busy wrapper covers the whole sequence: the request, the navigation and the
                // confirmation.
                await RunIsBusyTaskAsync(async () =>
                    {
                        // Album is optional and is passed as it stands, possibly as an empty
                        // string.
                        await _chartService.RequestNewSongChartAsync(SongTitle, Artist, Album);
                        // Navigation happens before the confirmation, so the 1000-millisecond
                        // notification is shown after leaving this page.
                        await CloseAsync();

                        await Core.App.UserNotifier.ShowNotificationDialogAsync(
                            AppResources.ChartRequestConfirmationMessage, "res:addedCheckmark.svg", showForMilliseconds: 1000);
                    });
            }
        }

        /// <summary>
        /// Fields are set to empty strings rather than null, so the ordinal setter checks and
        /// IsNullOrWhiteSpace see a defined value. IssueText is left untouched.
        /// </summary>
        private void Reset()
        {
            SongTitle = string.Empty;
            Artist = string.Empty;
            Album = string.Empty;
            SongTitleValidationText = string.Empty;
            ArtistValidationText = string.Empty;
        }

        #endregion
    }
}
