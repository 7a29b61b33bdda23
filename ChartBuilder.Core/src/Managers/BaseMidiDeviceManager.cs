/*
 * Base for MIDI device managers: subclasses supply connect and disconnect and must assign Devices
 * before calling AddMidiDevices, because the property has no initializer. AddMidiDevices adds one
 * external MIDI entry under a fixed ID.
 */
namespace ChartBuilder.Core.Managers
{
    using System.Collections.Generic;
    using Domain;
    using Enum;
    using Interfaces;
    using Resources;

    public abstract class BaseMidiDeviceManager : IMidiDeviceManager
    {
        /// <summary>
        /// Fixed ID, so NavigationDeviceManager's ID-keyed catalogue matches this entry to a saved
        /// mapping with the same DeviceID.
        /// </summary>
        protected const string EXTERNAL_MIDI_DEVICE_ID = "5853883d-1804-4b2b-b79d-939055636acc";

        public List<NavigationDevice> Devices { get; protected set; }

        public abstract void ConnectToDevices();
        public abstract void DisconnectDevices();

        protected virtual void AddMidiDevices()
        {
            var device = new NavigationDevice
            {
                DeviceID = EXTERNAL_MIDI_DEVICE_ID,
                DeviceName = AppResources.ExternalMIDIText,
                AppCenterDeviceName = "External MIDI",
                Type = NavigationDeviceType.Midi,
            };
            // Appends without checking, so a second call adds a second entry with the same
            // DeviceID.
            Devices.Add(device);
        }
    }
}
