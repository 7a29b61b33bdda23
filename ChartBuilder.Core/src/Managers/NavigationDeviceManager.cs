/*
 * Keeps an ID-keyed catalogue of navigation devices built from saved mappings and the MIDI and
 * AirTurn managers, tracks the connected device, and turns device key messages into chart
 * navigation requests. RefreshDeviceList rebuilds the catalogue and runs before default connection
 * and after every save. ConnectToDeviceAsync disconnects the current device before connecting the
 * new one, and re-saves mapped devices with a fresh timestamp. The constructor subscribes to key
 * messages through App.Messenger.
 */
namespace ChartBuilder.Core.Managers
{
    using Domain;
    using Enum;
    using Interfaces;
    using Messages;
    using Data;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class NavigationDeviceManager : INavigationDeviceManager
    {
        private readonly INavigationDeviceRepository _repository;
        private readonly IAirTurnDeviceManager _airTurnDeviceService;
        private readonly IMidiDeviceManager _midiDeviceService;

        /// <summary>
        /// Static, so every instance shares it. It covers only the synchronous refill of Devices,
        /// not the Clear or the repository read before it.
        /// </summary>
        private static readonly object _addDevicesLock = new object();

        public NavigationDeviceManager(INavigationDeviceRepository repository, IAirTurnDeviceManager airturnDeviceService, IMidiDeviceManager midiDeviceService)
        {
            _repository = repository;
            _airTurnDeviceService = airturnDeviceService;
            _midiDeviceService = midiDeviceService;

            Devices = new Dictionary<string, NavigationDevice>();

            // Every instance receives key messages from construction onward.
            RegisterForMessages();
        }

        public Dictionary<string, NavigationDevice> Devices { get; private set; }
        /// <summary>
        /// While set to DeviceKeyMapping, key messages are not turned into navigation requests.
        /// </summary>
        public NavigationDeviceServiceMode Mode { get; set; }
        public NavigationDevice ConnectedDevice { get; private set; }

        public async Task ConnectToDefaultDevicesAsync()
        {
            await RefreshDeviceList();

            // Picks the most recently saved device that has mappings: of two mapped devices, the
            // one saved later wins. If none has mappings, device is null, and ConnectToDeviceAsync
            // only disconnects and clears ConnectedDevice.
            var device = Devices.Values.OrderByDescending(x => x.SaveDateTimeStamp).FirstOrDefault(x => x.HasMappings);
            await ConnectToDeviceAsync(device);
        }

        public Task<List<NavigationDevice>> GetMappedDevicesAsync()
        {
            return _repository.GetAllAsync(ContextType.Application);
        }

        public async Task SaveMappedDeviceAsync(NavigationDevice navigationDevice)
        {
            // A device left with no mappings is deleted from storage by ID instead of being saved.
            if (!navigationDevice.HasMappings)
            {
                await _repository.DeleteAsync(navigationDevice.ID, ContextType.Application);
            }
            else
            {
                await _repository.SaveAsync(navigationDevice, ContextType.Application);
            }

            // Rebuilds Devices so it reflects the stored change.
            await RefreshDeviceList();
        }

        public void OpenAirTurnDeviceSettings()
        {
            _airTurnDeviceService.ShowSettings();
        }

        public async Task ConnectToDeviceAsync(NavigationDevice device)
        {
            // Disconnects by type. AirTurn and Clicker disconnect through the AirTurn manager for
            // that device. MIDI disconnects all MIDI devices at once. Any other type is not
            // disconnected. Connecting the already connected device disconnects it first.
            if (ConnectedDevice != null)
            {
                App.Logger(@"D:\Repositories\chartbuilder\ChartBuilder.Core\Managers\NavigationDeviceManager.cs", nameof(ConnectToDeviceAsync)).Trace($"Attempt to disconnect from currently connected device {ConnectedDevice.Type}");
                switch (ConnectedDevice.Type)
                {
                    case NavigationDeviceType.AirTurn:
                    case NavigationDeviceType.Clicker:
                        _airTurnDeviceService.DisconnectDevice(ConnectedDevice);
                        break;
                    case NavigationDeviceType.Midi:
                        _midiDeviceService.DisconnectDevices();
                        break;
                }
            }

            if (device != null)
            {
                App.Logger(@"D:\Repositories\chartbuilder\ChartBuilder.Core\Managers\NavigationDeviceManager.cs", nameof(ConnectToDeviceAsync)).Trace($"Attempt to connect to device {device.Type}");
                switch (device.Type)
                {
                    case NavigationDeviceType.AirTurn:
                    case NavigationDeviceType.Clicker:
                        _airTurnDeviceService.ConnectToDevice(device);
                        break;
                    case NavigationDeviceType.Midi:
                        _midiDeviceService.ConnectToDevices();
                        break;
                }

                // Only mapped devices get a new timestamp and are persisted, which makes them the
                // pick of ConnectToDefaultDevicesAsync next time. The save also rebuilds Devices.
                if (device.HasMappings)
                {
                    device.SaveDateTimeStamp = System.DateTime.Now;
                    await SaveMappedDeviceAsync(device);
                }
            }

            // Assigned last, and even when device is null, so a null argument leaves no device
            // connected. The key-message handler reads mappings from this.
            ConnectedDevice = device;
        }

        private async Task RefreshDeviceList()
        {
            // Cleared before the await, so other callers see an empty catalogue until the refill
            // finishes.
            Devices.Clear();

            var mappedDevices = await GetMappedDevicesAsync();

            lock (_addDevicesLock)
            {
                // Saved mapped devices go in first. When a live MIDI or AirTurn device shares a
                // DeviceID with one, the stored entry with its mappings is kept.
                foreach (var mappedDevice in mappedDevices)
                {
                    if (mappedDevice.HasMappings)
                    {
                        AddDevice(mappedDevice);
                    }
                }

                foreach (var midiDevice in _midiDeviceService.Devices)
                {
                    AddDevice(midiDevice);
                }

                foreach (var airTurnDevice in _airTurnDeviceService.Devices)
                {
                    AddDevice(airTurnDevice);
                }
            }
        }

        /// <summary>
        /// A duplicate DeviceID never throws: the first entry stays and only takes the newer
        /// AppCenterDeviceName.
        /// </summary>
        private void AddDevice(NavigationDevice device)
        {
            if (!Devices.ContainsKey(device.DeviceID))
            {
                Devices.Add(device.DeviceID, device);
            }
            else
            {
                Devices[device.DeviceID].AppCenterDeviceName = device.AppCenterDeviceName;
            }
        }

        private void RegisterForMessages()
        {
            App.Messenger.Register<NavigationDeviceActionMessage>(this, HandleNavigationDeviceActionMessage);
        }

        private void HandleNavigationDeviceActionMessage(NavigationDeviceActionMessage message)
        {
            // Drops the message while mapping keys, when nothing is connected, or when it comes
            // from a different device type than the connected one.
            if (Mode != NavigationDeviceServiceMode.DeviceKeyMapping && ConnectedDevice != null && ConnectedDevice.Type == message.DeviceType)
            {
                var action = NavigationDeviceAction.None;
                // Checked in fixed order: song next, song previous, page next, page previous. A
                // key mapped to two actions takes the earlier one, and an unmapped key leaves
                // None, so nothing is sent.
                if (message.ActionKey == ConnectedDevice.SongNextMapping)
                {
                    action = NavigationDeviceAction.SongNext;
                }
                else if (message.ActionKey == ConnectedDevice.SongPreviousMapping)
                {
                    action = NavigationDeviceAction.SongPrevious;
                }
                else if (message.ActionKey == ConnectedDevice.PageNextMapping)
                {
                    action = NavigationDeviceAction.PageNext;
                }
                else if (message.ActionKey == ConnectedDevice.PagePreviousMapping)
                {
                    action = NavigationDeviceAction.PagePrevious;
                }

                if (action != NavigationDeviceAction.None)
                {
                    App.Logger(@"D:\Repositories\chartbuilder\ChartBuilder.Core\Managers\NavigationDeviceManager.cs", nameof(HandleNavigationDeviceActionMessage)).Trace($"Requesting Chart to navigate from external device message {action}");
                    App.Messenger.Send(new NavigationDeviceChartActionRequestMessage(action));
                }
            }
        }
    }
}
