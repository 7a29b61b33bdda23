/*
 * Lets the user pick a navigation device, view and remap the key that triggers each of four
 * actions, and save those mappings through the navigation device manager. InitializeAsync builds
 * the device list from the manager, merges saved mappings into it, registers for device action
 * messages and picks an initial device. Dispose unregisters the messages and allows initialization
 * to run again. Selecting a device copies its four mappings into bindable properties and starts a
 * background connection. While the manager is in key-mapping mode, each key press from a device of
 * the selected type is assigned to SelectedAction and saved, and each device name is reported to
 * analytics once.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Analytics;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels
{
    public class ExternalControllerViewModel : FormsViewModel, IExternalControllerViewModel
    {
        #region - Fields -

        readonly INavigationDeviceManager _navigationDeviceManager;
        readonly IAccountSettingsService _accountSettingsService;
        NavigationDeviceDropdownOption _selectedDevice;
        /// <summary>
        /// Saved device records from the manager, replaced on each FetchMappedDevicesAsync; they
        /// are used only to copy mappings onto the listed devices.
        /// </summary>
        IList<NavigationDevice> _mappedDevices;
        /// <summary>
        /// Makes InitializeAsync run once; only Dispose clears it.
        /// </summary>
        bool _initialized;
        string _pageTitle;
        NavigationDeviceAction _selectedAction;
        string _pageNextMapping;
        string _pagePreviousMapping;
        string _songNextMapping;
        string _songPreviousMapping;
        bool _showAirTurnDirectSettings;
        System.Collections.ObjectModel.ObservableCollection<NavigationDeviceDropdownOption> _devices;
        /// <summary>
        /// Set by the first CloseAsync so that repeated close taps go back only once;
        /// InitializeAsync clears it again.
        /// </summary>
        bool _closeRequested = false;

        #endregion

        #region - Constructor -

        public ExternalControllerViewModel(INavigationDeviceManager navigationDeviceManager, IAccountSettingsService accountSettingsService)
        {
            _navigationDeviceManager = navigationDeviceManager;
            _accountSettingsService = accountSettingsService;
            _mappedDevices = new List<NavigationDevice>();

            PageTitle = AppResources.NavigationDevicesMenuOptionText;
            Devices = new System.Collections.ObjectModel.ObservableCollection<NavigationDeviceDropdownOption>();
            CloseCommand = new RelayCommand(async () => await CloseAsync());
            ResetMappingCommand = new RelayCommand(ResetMapping);
        }

        #endregion

        #region - properties -

        public ICommand CloseCommand { get; }
        public ICommand ResetMappingCommand { get; }

        public string PageTitle
        {
            get => _pageTitle;
            private set
            {
                if (string.Equals(_pageTitle, value, System.StringComparison.Ordinal)) return;               
                _pageTitle = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Each read creates a new command instance; the SelectedDevice setter raises a change for
        /// this property so bindings fetch a fresh one.
        /// </summary>
        public RelayCommand ResetSelectedDeviceMappingCommand => new RelayCommand(ResetSelectedDeviceMapping);

        public RelayCommand OpenAirTurnDeviceSettingsViewCommand => new RelayCommand(OpenAirTurnDeviceSettingsView);

        /// <summary>
        /// Reads and writes the manager's Mode directly and keeps no copy here, so a change made
        /// elsewhere on the manager shows on the next read but raises no notification from this
        /// class.
        /// </summary>
        public NavigationDeviceServiceMode NavigationDeviceServiceMode
        {
            get => _navigationDeviceManager.Mode;
            set
            {
                if (NavigationDeviceServiceMode == value) return;

                _navigationDeviceManager.Mode = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This class replaces Devices rather than adding to it, so the Devices setter and
        /// RefreshDeviceListAsync raise the change for this property.
        /// </summary>
        public bool HasDevices => Devices.Count > 0;

        public NavigationDeviceAction SelectedAction
        {
            get => _selectedAction;
            set
            {
                if (_selectedAction == value) return;
                
                _selectedAction = value;
                RaisePropertyChanged();
            }
        }

        public string PageNextMapping
        {
            get => _pageNextMapping;
            private set
            {
                if (string.Equals(_pageNextMapping, value, System.StringComparison.Ordinal)) return;
                
                _pageNextMapping = value;
                RaisePropertyChanged();
            }
        }

        public string PagePreviousMapping
        {
            get => _pagePreviousMapping;
            private set
            {
                if (string.Equals(_pagePreviousMapping, value, System.StringComparison.Ordinal)) return;
                
                _pagePreviousMapping = value;
                RaisePropertyChanged();
            }
        }

        public string SongNextMapping
        {
            get => _songNextMapping;
            private set
            {
                if (string.Equals(_songNextMapping, value, System.StringComparison.Ordinal)) return;
                
                _songNextMapping = value;
                RaisePropertyChanged();
            }
        }

        public string SongPreviousMapping
        {
            get => _songPreviousMapping;
            private set
            {
                if (string.Equals(_songPreviousMapping, value, System.StringComparison.Ordinal)) return;
                
                _songPreviousMapping = value;
                RaisePropertyChanged();
            }
        }

        public bool ShowAirTurnDirectSettings
        {
            get => _showAirTurnDirectSettings;
            private set
            {
                if (_showAirTurnDirectSettings == value) return;
                
                _showAirTurnDirectSettings = value;
                RaisePropertyChanged();
            }
        }

        public NavigationDeviceDropdownOption SelectedDevice
        {
            get => _selectedDevice;
            set
            {
                // Assigning the option that is already selected returns here, so
                // UpdateSelectedDevice does not run and no new connection is started.
                if (Equals(_selectedDevice, value)) return;

                UpdateSelectedDevice(value);

                RaisePropertyChanged(nameof(ResetSelectedDeviceMappingCommand));
                RaisePropertyChanged();
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<NavigationDeviceDropdownOption> Devices
        {
            get => _devices;
            private set
            {
                if (Equals(_devices, value)) return;
                
                _devices = value;
                RaisePropertyChanged(nameof(HasDevices));
                RaisePropertyChanged();
            }
        }
        #endregion

        #region - Overrides -

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            _closeRequested = false;
            RegisterForMessages();
            // The order matters: the list must exist before FetchMappedDevicesAsync can merge
            // saved mappings into it, and both must finish before the selection below reads
            // SaveDateTimeStamp.
            await RefreshDeviceListAsync();
            await FetchMappedDevicesAsync();

            // the most recently added or paired device should be shown first
            if (Devices.Count > 0)
            {
                // The newest save wins, but a connected device found in the list overrides it.
                // Example: A saved at t1 and B at t2 > t1 gives B; if A is the connected device, A
                // is chosen; if the connected device is not listed, B stays.
                NavigationDeviceDropdownOption selectedDevice = Devices.OrderByDescending(x => x.Device.SaveDateTimeStamp).FirstOrDefault();

                if (_navigationDeviceManager.ConnectedDevice != null)
                {
                    NavigationDeviceDropdownOption connectedDevice = Devices.FirstOrDefault(x => x.Device.DeviceID == _navigationDeviceManager.ConnectedDevice.DeviceID);
                    selectedDevice = connectedDevice ?? selectedDevice;
                }

                // Goes through the setter, so the option is marked selected, its mappings are
                // shown and a connection is started.
                SelectedDevice = selectedDevice;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            
            // Clearing _initialized lets a later InitializeAsync rebuild the list and register for
            // messages again.
            UnRegisterMessages();
            _initialized = false;
        }

        #endregion

        #region - Private Methods -

        async Task FetchMappedDevicesAsync()
        {
            _mappedDevices = await _navigationDeviceManager.GetMappedDevicesAsync();
            foreach (NavigationDeviceDropdownOption item in Devices)
            {
                // Matches by DeviceID. A listed device with no saved record keeps its current
                // mappings, and saved records that are not in the list are ignored.
                NavigationDevice match = _mappedDevices.FirstOrDefault(x => x.DeviceID == item.Device.DeviceID);
                if (match != null)
                {
                    item.Device.UpdateFrom(match);
                }
            }
        }

        void ResetMapping()
        {
            if (SelectedDevice != null)
            {
                Core.App.Logger().Trace($"Reset device mapping for {SelectedDevice.Device.DeviceName}");
                SongNextMapping = null;
                SongPreviousMapping = null;
                PagePreviousMapping = null;
                PageNextMapping = null;
                // Clears the device's own mappings as well as the properties, then saves, so the
                // cleared state is stored and the device's save time stamp is updated.
                SelectedDevice.Device.ClearMappings();
                SaveSelectedDeviceMapping();
            }
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task.
        /// </summary>
        Task RefreshDeviceListAsync()
        {
            List<NavigationDeviceDropdownOption> list = new List<NavigationDeviceDropdownOption>();
            // Add devices
            foreach (KeyValuePair<string, NavigationDevice> device in _navigationDeviceManager.Devices)
            {
                NavigationDeviceDropdownOption navDevice = new NavigationDeviceDropdownOption(device.Value);
                list.Add(navDevice);
            }

            // On Android a fixed placeholder device with preset mappings is added, unless the
            // manager already lists a device with the same DeviceID.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
            {
                NavigationDevice dummyDevice = new NavigationDevice
                {
                    DeviceID = "6A5F964D-1CD1-4079-9ED1-EE867DC5F441",
                    DeviceName = "Dummy Device",
                    AppCenterDeviceName = "This device does not exist",
                    Type = NavigationDeviceType.Unknown,                    
                    PageNextMapping = "1",
                    SongPreviousMapping = "3" 
                };
                NavigationDeviceDropdownOption dummyNavDevice = new NavigationDeviceDropdownOption(dummyDevice);

                if (!list.Any(x => x.Device.DeviceID == dummyDevice.DeviceID))
                {
                    list.Add(dummyNavDevice);
                }
            }

            // Sorted by DeviceName for display; this order is separate from the save-time order
            // that InitializeAsync uses to pick the initial selection.
            Devices = new System.Collections.ObjectModel.ObservableCollection<NavigationDeviceDropdownOption>(list.OrderBy(d => d.Device.DeviceName));

            RaisePropertyChanged(nameof(HasDevices));
            return Task.CompletedTask;
        }

        async Task CloseAsync()
        {
            if (_closeRequested)
            {
                return;
            }

            _closeRequested = true;
            await FormsApp.Navigation.GoBackAsync(false);
        }

        void RegisterForMessages()
        {
            Core.App.Messenger.Register<NavigationDeviceActionMessage>(this, HandleNavigationDeviceActionMessage);
        }

        void UnRegisterMessages()
        {
            Core.App.Messenger.Unregister<NavigationDeviceActionMessage>(this, HandleNavigationDeviceActionMessage);
        }

        /// <summary>
        /// Acts only when a device is selected, the manager is in key-mapping mode and the
        /// message's DeviceType equals the selected device's Type; messages are matched by type,
        /// not by DeviceID.
        /// </summary>
        async void HandleNavigationDeviceActionMessage(NavigationDeviceActionMessage message)
        {
            if (SelectedDevice != null && NavigationDeviceServiceMode == NavigationDeviceServiceMode.DeviceKeyMapping && SelectedDevice.Device.Type == message.DeviceType)
            {
                // The property updates and the save are queued to the main thread, and the logging
                // below does not wait for them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Each line gives the key to the action named by SelectedAction and removes it
                    // from any other action that held it, so a key maps to at most one action.
                    // Example: SelectedAction SongNext, key "3", PagePreviousMapping "3" gives
                    // SongNext "3" and PagePrevious null; the other two stay. If SelectedAction is
                    // none of the four, the key is only removed.
                    SongPreviousMapping = (SelectedAction == NavigationDeviceAction.SongPrevious ? message.ActionKey : SongPreviousMapping == message.ActionKey ? null : SongPreviousMapping);
                    SongNextMapping = (SelectedAction == NavigationDeviceAction.SongNext ? message.ActionKey : SongNextMapping == message.ActionKey ? null : SongNextMapping);
                    PagePreviousMapping = (SelectedAction == NavigationDeviceAction.PagePrevious ? message.ActionKey : PagePreviousMapping == message.ActionKey ? null : PagePreviousMapping);
                    PageNextMapping = (SelectedAction == NavigationDeviceAction.PageNext ? message.ActionKey : PageNextMapping == message.ActionKey ? null : PageNextMapping);
                    SaveSelectedDeviceMapping();
                });
                await LogAppCenterBluetoothDeviceEventAsync();
            }
        }

        private async Task LogAppCenterBluetoothDeviceEventAsync()
        {
            if (SelectedDevice != null)
            {
                AccountSettings accountSettings = await _accountSettingsService.GetSettingsAsync(ContextType.Application);
                // BluetoothDeviceAppCenterLog records the names already reported, so the event is
                // sent once for each AppCenterDeviceName as long as the saved settings keep the
                // name.
                if (!accountSettings.BluetoothDeviceAppCenterLog.Contains(SelectedDevice.Device.AppCenterDeviceName))
                {
                    Core.App.Analytics.TrackEventWithProperty(ChartBuilderEvents.BLUETOOTH_DEVICE_MAPPED, "DeviceName", SelectedDevice.Device.AppCenterDeviceName);
                    accountSettings.BluetoothDeviceAppCenterLog.Add(SelectedDevice.Device.AppCenterDeviceName);
                    //save locally
                    await _accountSettingsService.SaveSettingsAsync(accountSettings, ContextType.Application);
                }
            }
        }

        void UpdateSelectedDevice(NavigationDeviceDropdownOption device)
        {
            // Clears the flag on the previous option before setting it on the new one, so this
            // class leaves at most one option marked as selected.
            if (_selectedDevice != null)
            {
                _selectedDevice.IsSelected = false;
            }
            if (device != null)
            {
                device.IsSelected = true;
            }
            _selectedDevice = device;

            // When the device is null, the mapping properties and ShowAirTurnDirectSettings keep
            // their previous values.
            if (_selectedDevice != null)
            {
                SongNextMapping = _selectedDevice.Device.SongNextMapping;
                SongPreviousMapping = _selectedDevice.Device.SongPreviousMapping;
                PageNextMapping = _selectedDevice.Device.PageNextMapping;
                PagePreviousMapping = _selectedDevice.Device.PagePreviousMapping;

                ShowAirTurnDirectSettings = _selectedDevice.Device.Type == NavigationDeviceType.AirDirect;

                // The connection runs in the background, so the setter returns before it finishes.
                // The lambda reads _selectedDevice when it runs, which may already be a later
                // selection.
                Core.App.Platform.RunTask(async () =>
                {
                    await _navigationDeviceManager.ConnectToDeviceAsync(_selectedDevice.Device);
                });
            }
        }

        void SaveSelectedDeviceMapping()
        {
            if (SelectedDevice != null)
            {
                Core.App.Logger().Trace($"Saving navigation device mapping for {SelectedDevice.Device.DeviceName}");
                // The lambda reads SelectedDevice and the four properties when it runs, not at the
                // time of this call. Setting SaveDateTimeStamp to now makes this device the first
                // pick on the next InitializeAsync, unless another listed device is connected.
                Core.App.Platform.RunTask(async () =>
                {
                    SelectedDevice.Device.SongNextMapping = SongNextMapping;
                    SelectedDevice.Device.SongPreviousMapping = SongPreviousMapping;
                    SelectedDevice.Device.PageNextMapping = PageNextMapping;
                    SelectedDevice.Device.PagePreviousMapping = PagePreviousMapping;
                    SelectedDevice.Device.SaveDateTimeStamp = System.DateTime.Now;

                    await _navigationDeviceManager.SaveMappedDeviceAsync(SelectedDevice.Device);
                });
            }
        }

		private void ResetSelectedDeviceMapping()
		{
			// Clears the same four mappings as ResetMapping but does not call
			// SaveSelectedDeviceMapping, so only the in-memory device and the properties change
			// here.
			if (SelectedDevice != null)
			{
                Core.App.Logger().Trace($"Reset device mapping for {SelectedDevice.Device.DeviceName}");
				SongNextMapping = null;
				SongPreviousMapping = null;
				PagePreviousMapping = null;
				PageNextMapping = null;
				SelectedDevice.Device.ClearMappings();
			}
		}

        void OpenAirTurnDeviceSettingsView()
        {
            _navigationDeviceManager.OpenAirTurnDeviceSettings();
        }

		#endregion	
	}
}
