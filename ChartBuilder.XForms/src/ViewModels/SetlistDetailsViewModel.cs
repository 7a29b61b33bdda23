/*
 * Backs the form that creates, edits or duplicates a setlist, or creates one that will then
 * receive a song waiting in the navigation cache. InitializeAsync reads the navigation arguments
 * to pick the mode. It fills the fields from the current setlist, from a fetched origin setlist,
 * or from defaults, and then loads the service types with a leading None entry. Changing the
 * service type or the date adjusts Projected, Streamed and the service times. The submit command
 * checks the name and then creates, updates or duplicates through ISetlistService, broadcasts
 * messenger updates and navigates away. Edited service times come back through a messenger
 * subscription that lasts from construction until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Navigation;
using ChartBuilder.XForms.Pages;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Setlist = ChartBuilder.Core.Domain.Setlist;
using SetlistSong = ChartBuilder.Core.Domain.SetlistSong;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.ViewModels.SelectionOptions;

namespace ChartBuilder.XForms.ViewModels
{
    public class SetlistDetailsViewModel : FormsViewModel, ISetlistDetailsViewModel
    {
        private readonly ISetlistService _setlistService;
        /// <summary>
        /// Song taken from NavigationContextCache when the page opens in add-to-setlist mode; after
        /// a successful create it is sent with the new setlist's ID.
        /// </summary>
        private SetlistSong _addToSetlistSong;
        /// <summary>
        /// Set only in InitializeAsync, when a nonzero CreateFromSetlistID argument is present; it
        /// sends submit to DuplicateSetlistAsync instead of UpdateSetlistAsync.
        /// </summary>
        private bool _isDuplicatingSetlist;

        /// <summary>
        /// Keeps CloseAsync from navigating back more than once, for example when a double tap on
        /// Cancel or Submit starts two closes.
        /// </summary>
        private bool _closeRequested = false;
        /// <summary>
        /// Service types that back the ServiceTypes options, with the None entry first.
        /// OnSelectedServiceTypeChanged and OnDateChanged look up the selected option's type here
        /// by ID.
        /// </summary>
        private IEnumerable<ServiceType> _serviceTypes;

        /// <summary>
        /// Makes InitializeAsync run its setup only once per instance. It also lets OnDateChanged
        /// react to date changes, because it is set before the fields are filled.
        /// </summary>
        private bool initialized;

        /// <summary>
        /// ID of the synthetic None service type. Selecting it clears the service times, and create
        /// falls back to it when no option is selected.
        /// </summary>
        private const int NONE_SERVICE_TYPE_ID = 0;
        /// <summary>
        /// True after loading an existing setlist, so the first service type selection during
        /// initialization keeps the setlist's own Projected and Streamed values instead of the
        /// type's defaults.
        /// </summary>
        private bool _hasProjectedAndStreamedBeenSet;
        /// <summary>
        /// Fixed once, when the view model is constructed, to 13 days before that day. A date 14
        /// days back falls below it, and a date 13 days back does not.
        /// </summary>
        private DateTime _cslReportingThresholdDate = DateTime.Today.AddDays(-13);

        public SetlistDetailsViewModel(ISetlistService setlistService)
        {
            _setlistService = setlistService;
            // Each async operation is wrapped in a RelayCommand lambda, so the view can bind the
            // commands without awaiting them.
            SubmitButtonCommand = new RelayCommand(async () => await UpdateOrCreateSetlistAsync());
            CancelCommand = new RelayCommand(async () => await CancelAsync());
            ServiceTimesSelectedCommand = new RelayCommand(async () => await ServiceTimesSelectedAsync());
            StreamingLearnMoreCommand = new RelayCommand(OpenStreamingLearnMore);

            // Balanced by the Unregister in Dispose. Without it, this instance would keep
            // receiving service time updates after the page closes.
            App.Messenger.Register<ModelUpdatedMessage<IEnumerable<ServiceTime>>>(this, HandleModelUpdatedMessage);
        }

        public bool IsAddToSetlistMode
        {
            get => _isAddToSetlistMode;
            private set
            {
                if (_isAddToSetlistMode == value)
                {
                    return;
                }

                _isAddToSetlistMode = value;
                RaisePropertyChanged();
            }
        }
        private bool _isAddToSetlistMode;

        public Setlist Setlist
        {
            get => _setlist;
            private set
            {
                if (Equals(_setlist, value))
                {
                    return;
                }

                _setlist = value;
                RaisePropertyChanged();
            }
        }
        private Setlist _setlist;

        public ObservableCollection<ServiceTypeOption> ServiceTypes
        {
            get => _serviceTypeOptions;
            set
            {
                if (Equals(_serviceTypeOptions, value))
                {
                    return;
                }

                _serviceTypeOptions = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<ServiceTypeOption> _serviceTypeOptions;

        public ServiceTypeOption SelectedServiceType
        {
            get => _selectedServiceType;
            set
            {
                if (Equals(_selectedServiceType, value))
                {
                    return;
                }

                _selectedServiceType = value;
                OnSelectedServiceTypeChanged();
                RaisePropertyChanged();
            }
        }
        private ServiceTypeOption _selectedServiceType;

        public ObservableCollection<ServiceTime> ServiceTimes
        {
            get => _serviceTimes;
            set
            {
                if (Equals(_serviceTimes, value))
                {
                    return;
                }

                _serviceTimes = value;
                RaisePropertyChanged();
            }
        }
        private ObservableCollection<ServiceTime> _serviceTimes;

        public string ServiceTimesText
        {
            get => _serviceTimesText;
            set
            {
                if (string.Equals(_serviceTimesText, value))
                {
                    return;
                }

                _serviceTimesText = value;
                RaisePropertyChanged();
            }
        }
        private string _serviceTimesText;

        public ICommand CancelCommand { get; }
        public ICommand SubmitButtonCommand { get; }
        public ICommand ServiceTimesSelectedCommand { get; }
        public ICommand StreamingLearnMoreCommand { get; }

        public string SetlistName
        {
            get => _setlistName;
            set
            {
                if (string.Equals(_setlistName, value))
                {
                    return;
                }

                _setlistName = value;
                RaisePropertyChanged();
            }
        }
        private string _setlistName;

        public bool SetlistIsPinned
        {
            get => _setlistIsPinned;
            set
            {
                if (_setlistIsPinned == value)
                {
                    return;
                }
                // The setter raises changes for the computed CSL and service-time visibility
                // properties, because each of them depends on the pinned state.
                _setlistIsPinned = value;
                RaisePropertyChanged(nameof(IsServiceTimesEmpty));
                RaisePropertyChanged(nameof(CSLSubscriptionInfoIsShowing));
                RaisePropertyChanged(nameof(CSLHeaderIsShowing));
                RaisePropertyChanged(nameof(CSLTogglesAreShowing));
                RaisePropertyChanged(nameof(SetlistIsPinned));
            }
        }
        private bool _setlistIsPinned;

        public string Description
        {
            get => _description;
            set
            {
                if (string.Equals(_description, value))
                {
                    return;
                }

                _description = value;
                RaisePropertyChanged();
            }
        }
        private string _description;

        public string Tags
        {
            get => _tags;
            set
            {
                if (string.Equals(_tags, value))
                {
                    return;
                }

                _tags = value;
                RaisePropertyChanged();
            }
        }
        private string _tags;

        /// <summary>
        /// Evaluates to false when there is no current account.
        /// </summary>
        public bool CanPinSetlist => AccountProvider.CurrentAccount?.AllowPinnedSetlist ?? false;

        public string SetlistNameValidationText
        {
            get => _setlistNameValidationText;
            set
            {
                if (string.Equals(_setlistNameValidationText, value))
                {
                    return;
                }

                _setlistNameValidationText = value;
                RaisePropertyChanged();
            }
        }
        private string _setlistNameValidationText;

        public string ServiceTimesValidationText
        {
            get => _serviceTimesValidationText;
            set
            {
                if (string.Equals(_serviceTimesValidationText, value))
                {
                    return;
                }

                _serviceTimesValidationText = value;
                // IsServiceTimesEmpty is computed from this text, so the view must be told to
                // re-read it too.
                RaisePropertyChanged(nameof(IsServiceTimesEmpty));
                RaisePropertyChanged();
            }
        }
        private string _serviceTimesValidationText;

        /// <summary>
        /// True only when a service times validation message exists and the setlist is not pinned.
        /// A pinned setlist therefore never shows this state.
        /// </summary>
        public bool IsServiceTimesEmpty
            => !string.IsNullOrWhiteSpace(ServiceTimesValidationText) &&
               !(SetlistIsPinned);

        public DateTime Date
        {
            get => _date;
            set
            {
                if (DateTime.Equals(_date, value))
                {
                    return;
                }

                _date = value;
                // OnDateChanged runs before the Date change is raised, so any Projected and
                // Streamed changes it makes are already in place when the view re-reads Date.
                OnDateChanged();
                RaisePropertyChanged();
            }
        }
        private DateTime _date;

        public bool HasStreamingLicense => AccountProvider.HasChurchStreamingLicenseSubscription;

        /// <summary>
        /// Shown only for unpinned setlists, without a streaming license, on accounts whose SiteID
        /// is 1 or 3. This getter reads CurrentAccount without a null check.
        /// </summary>
        public bool CSLSubscriptionInfoIsShowing =>
            !SetlistIsPinned &&
            !HasStreamingLicense &&
            (AccountProvider.CurrentAccount.SiteID == 1 || AccountProvider.CurrentAccount.SiteID == 3);

        /// <summary>
        /// The Projected and Streamed toggles appear only when the account has a streaming license
        /// and the setlist is not pinned.
        /// </summary>
        public bool CSLTogglesAreShowing
            => !SetlistIsPinned && (HasStreamingLicense);

        public bool ReportingThresholdExceeded
        {
            get => _reportingThresholdExceeded;
            set
            {
                if (_reportingThresholdExceeded == value)
                {
                    return;
                }

                _reportingThresholdExceeded = value;
                RaisePropertyChanged();
            }
        }
        private bool _reportingThresholdExceeded;

        /// <summary>
        /// The CSL header appears whenever the toggles or the subscription info is visible. All CSL
        /// UI is hidden for pinned setlists.
        /// </summary>
        public bool CSLHeaderIsShowing =>
            !SetlistIsPinned &&
            (CSLTogglesAreShowing ||
            CSLSubscriptionInfoIsShowing);

        public bool Projected
        {
            get => _projected;
            set
            {
                if (_projected == value)
                {
                    return;
                }

                _projected = value;
                RaisePropertyChanged();
            }
        }
        private bool _projected;

        public bool Streamed
        {
            get => _streamed;
            set
            {
                if (_streamed == value)
                {
                    return;
                }

                _streamed = value;
                RaisePropertyChanged();
            }
        }
        private bool _streamed;

        public bool IsFetchingServiceTimeAndType
        {
            get => _isFetchingServiceTimeAndType;
            set
            {
                if (_isFetchingServiceTimeAndType == value)
                {
                    return;
                }
                _isFetchingServiceTimeAndType = value;
                RaisePropertyChanged();
            }
        }
        private bool _isFetchingServiceTimeAndType;

        /// <summary>
        /// The base initialization runs on every call. The setup below runs only on the first call
        /// because of the initialized flag.
        /// </summary>
        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);

            if (initialized)
            {
                return;
            }

            // The flag is set before the fields are assigned, so the Date assignment below already
            // goes through OnDateChanged.
            initialized = true;

            var createSetlist = false;
            _closeRequested = false;
            SetlistNameValidationText = null;
            var originSetlistID = 0;
            if (args != null)
            {
                // The presence of NavigationCacheContextID alone switches on add-to-setlist mode,
                // whatever the CreateSetlist argument says.
                IsAddToSetlistMode = args.ContainsKey("NavigationCacheContextID");

                if (IsAddToSetlistMode)
                {
                    // Get the song(s) to add from the context cache
                    var navContextID = args["NavigationCacheContextID"];
                    _addToSetlistSong = NavigationContextCache.GetItem<SetlistSong>(navContextID);
                }
                if (args.ContainsKey("CreateSetlist"))
                {
                    // bool.Parse and int.Parse below throw if the arguments are not valid text for
                    // their types. CreateFromSetlistID is read only when CreateSetlist is also
                    // present.
                    createSetlist = bool.Parse(args["CreateSetlist"]);

                    if (args.ContainsKey("CreateFromSetlistID"))
                    {
                        originSetlistID = int.Parse(args["CreateFromSetlistID"]);
                        _isDuplicatingSetlist = originSetlistID != 0;
                    }
                }
            }

            // In create mode the form starts empty, even if a current setlist exists. Otherwise
            // the app's current setlist is edited.
            Setlist = createSetlist ? null : App.CurrentSetlist;

            if (_isDuplicatingSetlist && originSetlistID > 0)
            {
                // When duplicating, the origin setlist replaces Setlist. If the fetch fails,
                // Setlist stays as set above, which is null when CreateSetlist was true, and the
                // form falls through to new-setlist defaults.
                var originSetlistResult = await _setlistService.GetSetlistAsync(originSetlistID, false, true, null);
                if (originSetlistResult.IsSuccess)
                {
                    Setlist = originSetlistResult.Payload;
                    // The copy suffix is appended to the fetched object's Title, which then feeds
                    // SetlistName below.
                    Setlist.Title += " " + AppResources.CopyText;
                }                
            }

            // Set controls with Setlist values
            if (Setlist != null)
            {
                // If creating setlist and current setlist date is less than today, set the date to next Sunday
                var date = createSetlist && Setlist.SetlistDate.Date < DateTime.Now.Date
                    ? DateTime.Now.Next(DayOfWeek.Sunday).Date
                    : Setlist.SetlistDate.Date;

                SetlistName = Setlist.Title;
                SetlistIsPinned = Setlist.IsPinned;
                Description = Setlist.Description;
                Tags = Setlist.Tag;
                // Date is assigned before Projected and Streamed. If OnDateChanged clears them for
                // a past date, the setlist's stored values on the next two lines still win.
                Date = date;
                Projected = Setlist.Projected;
                Streamed = Setlist.Streamed;
                // The flag is set after the fields, so the service type selection made later in
                // this method keeps these values.
                _hasProjectedAndStreamedBeenSet = true;
            }
            else
            {
                SetlistName = string.Empty;
                Tags = string.Empty;
                Description = string.Empty;

                // New setlist is for next Sunday
                Date = DateTime.Now.Next(DayOfWeek.Sunday).Date;

                SetlistIsPinned = false;

                // New setlists default to projected and streamed only for accounts with a
                // streaming license.
                Projected = HasStreamingLicense;
                Streamed = HasStreamingLicense;
            }

            IsFetchingServiceTimeAndType = true;
            // The None entry is always first, whether or not the service type fetch succeeds. With
            // a failed fetch, it is the only option.
            _serviceTypes = new List<ServiceType>
            {
                new ServiceType
                {
                    ID = NONE_SERVICE_TYPE_ID,
                    Title =  AppResources.NoneText,
                }
            };
            try
            {
                var serviceTypeListResult = await _setlistService.GetServiceTypeListAsync();
                if (serviceTypeListResult.IsSuccess)
                    _serviceTypes = _serviceTypes.Concat(serviceTypeListResult.Payload).ToList();

                var serviceTypeOptions = _serviceTypes
                    .Select(s => new ServiceTypeOption(s))
                    .ToList();
                ServiceTypes = new ObservableCollection<ServiceTypeOption>(serviceTypeOptions);

                // Edit service type
                if (Setlist != null)
                {
                    // When the setlist's ServiceTypeID is not among the options, for example
                    // because the fetch failed, this falls back to the first option, None.
                    SelectedServiceType = ServiceTypes.FirstOrDefault(s => s.ServiceTypeID == Setlist.ServiceTypeID) ?? ServiceTypes.FirstOrDefault();
                    // Setting SelectedServiceType above already replaced ServiceTimes with the
                    // type's defaults. This line runs after it, so the setlist's own times win.
                    ServiceTimes = new ObservableCollection<ServiceTime>(Setlist.Times);
                    UpdateServiceTimesText();
                }
                // Create new setlist
                else
                {
                    ServiceTimes = new ObservableCollection<ServiceTime>();
                    // The first option is always None, so a new setlist starts with no service
                    // times, and OnSelectedServiceTypeChanged leaves Projected and Streamed alone.
                    SelectedServiceType = ServiceTypes.FirstOrDefault();
                    UpdateServiceTimesText();
                }

                SelectedServiceType.IsSelected = true;
            }
            catch(Exception ex)
            {
                App.Logger().Error(ex, "Failed to fetch service type list");
                // Empty times are filled in only when creating a new setlist. When editing,
                // ServiceTimes keeps whatever was assigned before the exception.
                if (ServiceTimes == null && Setlist == null)
                {
                    ServiceTimes = new ObservableCollection<ServiceTime>();
                    UpdateServiceTimesText();
                }
            }
            finally
            {
                // Clearing this flag re-enables submit, which UpdateOrCreateSetlistAsync ignores
                // while a fetch is running.
                IsFetchingServiceTimeAndType = false;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Matches the Register in the constructor with the same handler.
            App.Messenger.Unregister<ModelUpdatedMessage<IEnumerable<ServiceTime>>>(this, HandleModelUpdatedMessage);
        }

        /// <summary>
        /// Joins each start time, added to Date and formatted with the culture's short time
        /// pattern, with commas. For example, two times at 9:00 and 11:00 give "9:00 AM, 11:00 AM"
        /// under en-US. An empty list shows the None text. ServiceTimes must be non-null when this
        /// runs.
        /// </summary>
        private void UpdateServiceTimesText() => ServiceTimesText = ServiceTimes.Any()
            ? string.Join(", ", ServiceTimes.Select(t => (Date + t.StartTime).ToString("t")))
            : AppResources.NoneText;

        private async Task CancelAsync()
        {
            // Cancel is ignored while IsBusy is true.
            if (IsBusy)
            {
                return;
            }

            await CloseAsync();
        }

        private async Task CloseAsync(bool closeModalNavigation = true)
        {
            // The flag is reset only at the start of the first InitializeAsync, so a closed
            // instance never navigates back twice.
            if (!_closeRequested)
            {
                _closeRequested = true;
                await FormsApp.Navigation.GoBackAsync(closeModalNavigation);
            }
        }

        private async Task UpdateOrCreateSetlistAsync()
        {
            // Submitting is ignored until the service types and times have loaded.
            if(IsFetchingServiceTimeAndType) return;
            await RunIsBusyTaskAsync(async () =>
            {
                if (string.IsNullOrWhiteSpace(SetlistName))
                {
                    // A blank name stops submission here and shows the required-field text. A
                    // valid name clears that text with an empty string.
                    SetlistNameValidationText = AppResources.FieldRequiredText;
                    return;
                }
                else
                {
                    SetlistNameValidationText = string.Empty;
                }
              

                await ProcessSetlistAsync();               

            });
        }

        private async Task ProcessSetlistAsync()
        {
            // A null Setlist means create. A loaded setlist is either updated in place or, in
            // duplicate mode, copied.
            if (Setlist == null)
            {
                await CreateSetlistAsync();
            }
            else if(_isDuplicatingSetlist == false)
            {
                await UpdateSetlistAsync();
            }
            else
            {
                await DuplicateSetlistAsync();
            }
        }

        private async Task CreateSetlistAsync()
        {
            // With no service times, create returns silently, without saving or showing an error.
            if (ServiceTimes is null)
            {
                return;
            }

            // Falls back to the None ID when no service type option is selected.
            var serviceTypeID = SelectedServiceType?.ServiceTypeID ?? NONE_SERVICE_TYPE_ID;

            var result = await _setlistService.CreateSetlistAsync(SetlistName, Date, SetlistIsPinned, Projected, Streamed, serviceTypeID, ServiceTimes, Description, Tags);
            if (result != null && result.IsSuccess && result.Payload != null)
            {
                // Notify the setlist list that we have created a new setlist
                App.Messenger.Send(new ModelUpdatedMessage<Setlist>());

                // In add-to-setlist mode, the modals are popped first, and then the cached song is
                // sent together with the new setlist's ID.
                if (IsAddToSetlistMode)
                {                    
                    await FormsApp.Navigation.PopAllModalsAsync();

                    // Notify the setlist view model that we've created a new setlist and it should add the song
                    App.Messenger.Send(new AddSongToSetlistRequestMessage(_addToSetlistSong, result.Payload.ID)
                    {
                        ShowPlaceholderWarningIfNecessary = false
                    });
                }
                else
                {
                    // The form closes before the new setlist's overview opens, so the overview is
                    // not pushed onto the modal being dismissed.
                    await CloseAsync();
                    await OpenSetlistAsync(result.Payload);
                }
            }
            else
            {
                await App.UserNotifier.ShowOptionsDialogAsync(
                    AppResources.CreateSetlistErrorText,
                    AppResources.FailedText, "OK");
            }
        }

        private async Task OpenSetlistAsync(SetlistLite setlist)
        {
            // Builds the overview page arguments from the lightweight setlist that the create call
            // returned.
            var args = new SetlistOverviewPageNavigationArgs(
                setlist.ID,
                setlist.Version,
                setlist.Title,
                setlist.SetlistDate,
                setlist.Duration,
                setlist.IsDemoSetlist);
            await FormsApp.Navigation.NavigateToAsync("setlistOverview", args.ToNavigationArgs(), false);
        }

        private async Task UpdateSetlistAsync()
        {
            if(_setlistService == null)
            {
                App.Logger().Error("_setlistService is null at SetlistDetailsViewModel.UpdateSetlistAsync");
                return;
            }

            if(Setlist == null)
            {
                App.Logger().Error("Setlist is null at SetlistDetailsViewModel.UpdateSetlistAsync");
                return;
            }

            if(SelectedServiceType == null)
            {
                App.Logger().Error("SelectedServiceType is null at SetlistDetailsViewModel.UpdateSetlistAsync");
                return;
            }

            // When every field, including the ordered service time list, matches the stored
            // setlist, the form closes without calling the service.
            if (Setlist.Title == SetlistName &&
                Setlist.SetlistDate.Date == Date.Date &&
                Setlist.IsPinned == SetlistIsPinned &&
                Setlist.Description == Description &&
                Setlist.Tag == Tags &&
                Setlist.Projected == Projected &&
                Streamed == Setlist.Streamed &&
                Setlist.ServiceTypeID == SelectedServiceType.ServiceTypeID &&
                Setlist.Times.SequenceEqual(ServiceTimes))
            {
                await CloseAsync();
                return;
            }

            // SpecifyKind only tags the picked date as local time; it does not change the date's
            // value.
            var localDate = DateTime.SpecifyKind(Date, DateTimeKind.Local);

            var result = await _setlistService.EditSetlistAsync(Setlist.ID, SetlistName, localDate, SetlistIsPinned, Description, Tags, Projected, Streamed, SelectedServiceType.ServiceTypeID, ServiceTimes);
            // A null or failed result shows an error and leaves the form open, so the user can
            // retry.
            if (result == null || !result.IsSuccess)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(
                    AppResources.EditSetlistErrorText,
                    AppResources.FailedText, "OK");
            }
            else
            {
                App.Messenger.Send(new ModelUpdatedMessage<Setlist>());
                await CloseAsync();
            }
        }

        private async Task DuplicateSetlistAsync()
        {
            App.Logger().Trace($"Duplicate Setlist for [{SetlistName}] [{Date.ToString(System.Globalization.CultureInfo.InvariantCulture)}]");

            // A setlist that still exists in the cloud is copied by the service in a single call.
            // A setlist deleted in the cloud is rebuilt as a new setlist, and its songs are added
            // one at a time.
            if(!Setlist.SetlistDeletedInCloud)
            {
                // Create new setlist
                var copySetlistResult = await _setlistService.CopySetlistAsync(Setlist.ID, SetlistName, Date, SetlistIsPinned, Description, Tags, Projected, Streamed, SelectedServiceType.ServiceTypeID, ServiceTimes);
                // On failure the method returns before CloseAsync, so the form stays open after
                // the error dialog.
                if(copySetlistResult.IsSuccess)
                {
                    var copiedSetlist = copySetlistResult.Payload;
                    App.Messenger.Send(new SetlistUpdatedMessage(copiedSetlist));

                    await App.UserNotifier.ShowNotificationDialogAsync(AppResources.SetlistSavedText, "res:addedCheckmark.svg", 1000);
                }
                else
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(
                        AppResources.CreateSetlistErrorText,
                        AppResources.FailedText, "OK");
                    return;
                }

                await CloseAsync();
            }
            else
            {
                // The rebuilt setlist takes all of its fields from the form. It receives the
                // original's songs below.
                var newSetlistResult = await _setlistService.CreateSetlistAsync(SetlistName, Date, SetlistIsPinned, Projected, Streamed, SelectedServiceType.ServiceTypeID, ServiceTimes, Description, Tags);

                if (newSetlistResult.IsSuccess)
                {
                    var createdSetlist = newSetlistResult.Payload;

                    // Each original song is added locally in order, and then the new setlist is
                    // uploaded once. Without songs, the new setlist is fetched instead and
                    // broadcast.
                    if (Setlist.Songs.Count > 0)
                    {
                        foreach (var song in Setlist.Songs)
                        {
                            await _setlistService.AddSetlistSongAsync(createdSetlist.ID, song, false);
                        }
                        
                        await _setlistService.UploadModifiedSetlistAsync(createdSetlist.ID, string.Empty, false);
                    }
                    else
                    {
                        var setlistResult = await _setlistService.GetSetlistAsync(createdSetlist.ID, false, true, null);

                        if (setlistResult.IsSuccess)
                        {
                            App.Messenger.Send(new SetlistUpdatedMessage(setlistResult.Payload));
                        }
                    }
                }
                else
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(
                        AppResources.CreateSetlistErrorText,
                        AppResources.FailedText, "OK");
                    return;
                }

                await App.UserNotifier.ShowNotificationDialogAsync(AppResources.SetlistSavedText, "res:addedCheckmark.svg", 1000);

                // The local copy of the cloud-deleted origin setlist is removed only after the
                // replacement has been created.
                await _setlistService.DeleteLocalSetlistAsync(Setlist.ID, true);

                App.Messenger.Send(new ModelUpdatedMessage<Setlist>());
                await CloseAsync();
                // The form is closed and the navigation stack returns to the root, because the
                // origin setlist's pages no longer apply.
                await FormsApp.Navigation.PopToRootAsync();                
            }
        }

        private async Task ServiceTimesSelectedAsync()
        {
            // The current times are passed to the service times page through the navigation cache
            // under a new context ID. This view model takes new times only from a
            // ModelUpdatedMessage of service times, handled by HandleModelUpdatedMessage.
            var navContextID = NavigationContextCache.AddItem(ServiceTimes.AsEnumerable());
            var args = new ServiceTimesPageNavigationArgs(navContextID).ToNavigationArgs();

            await FormsApp.Navigation.NavigateToAsync("servicesTimes", args, true);            
        }

        /// <summary>
        /// Property changes are made on the main thread, because they raise change notifications
        /// for bound views. The message's list is copied into a new collection.
        /// </summary>
        private void HandleModelUpdatedMessage(ModelUpdatedMessage<IEnumerable<ServiceTime>> message)
            => MainThread.BeginInvokeOnMainThread(() =>
            {
                ServiceTimes = new ObservableCollection<ServiceTime>(message.Model);
                UpdateServiceTimesText();
            });

        private void OpenStreamingLearnMore()
        {
            // The streaming license link is resolved from the current account.
            var cslWeb = WebLinks.ResolveStreamingLicenseWebLink(CurrentAccount);
            App.UserNotifier.OpenUrl(cslWeb);
        }

        private void OnSelectedServiceTypeChanged()
        {
            // Any non-None selection replaces ServiceTimes with the type's default times,
            // discarding times the user entered. None clears them.
            if (SelectedServiceType != null)
            {
                if (SelectedServiceType.ServiceTypeID != NONE_SERVICE_TYPE_ID)
                {
                    // Single expects exactly one service type with the selected ID.
                    var serviceType = _serviceTypes.Single(s => s.ID == SelectedServiceType.ServiceTypeID);
                    if (!_hasProjectedAndStreamedBeenSet)
                    {
                        Streamed = serviceType.Streamed;
                        Projected = serviceType.Projected;
                    }
                    else
                    {
                        /** 
                          * Resetting this flag for next time the user selects a service type;
                          * By then the user would've had an opportunity to respond to the CSL Alert, 
                          * and we don't want to override what the user's response.
                        */
                        _hasProjectedAndStreamedBeenSet = false;
                    }
                    ServiceTimes = new ObservableCollection<ServiceTime>(serviceType.ServiceTimes);
                }
                else
                {
                    ServiceTimes = new ObservableCollection<ServiceTime>();
                }

                UpdateServiceTimesText();
            }
        }

        private void OnDateChanged()
        {
            if (!initialized) return;
            
            // Projected and Streamed change only when the date crosses the threshold, and
            // ReportingThresholdExceeded records which side the date is on. For example, moving
            // the date 20 days back turns both off. Moving it forward to next Sunday restores
            // them.
            if(Date < _cslReportingThresholdDate && !ReportingThresholdExceeded)
            {
                ReportingThresholdExceeded = true;
                Projected = false;
                Streamed = false;
            }
            else if(Date >= _cslReportingThresholdDate && ReportingThresholdExceeded)
            {
                ReportingThresholdExceeded = false;

                // When the date returns past the threshold, both flags are turned on for None or
                // no selection. For any other selection, they are restored from the selected
                // service type's defaults.
                if (SelectedServiceType == null || SelectedServiceType.ServiceTypeID == NONE_SERVICE_TYPE_ID)
                {
                    Projected = true;
                    Streamed = true;
                }
                else
                {
                    var serviceType = _serviceTypes.Single(s => s.ID == SelectedServiceType.ServiceTypeID);
                    Projected = serviceType.Projected;
                    Streamed = serviceType.Streamed;
                }
            }
        }
    }
}
