/*
 * Routes MIDI messages from the first attached device to the app's MIDI notifier. Connecting asks
 * the system MIDI service to open that device. When the open listener fires, the manager opens the
 * device's output port 0 and attaches the note receiver, which filters out bursts and forwards
 * each remaining message to the notifier taken from the IoC container. Disconnecting detaches the
 * receiver from the port and closes the port and the device.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Media.Midi;
using Android.OS;

using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Managers;
using ChartBuilder.Core.Utility;

using GalaSoft.MvvmLight.Ioc;

using Java.Nio;

namespace ChartBuilder.XForms.Droid.Managers
{
	public class MidiDeviceManager : BaseMidiDeviceManager
    {
		MidiDevice _device;
		MidiOutputPort _outputPort;

		OpenListener _openListener = new OpenListener();
		NoteReceiver _noteReceiver = new NoteReceiver();

		public MidiDeviceManager()
		{
			Devices = new System.Collections.Generic.List<NavigationDevice>();
			AddMidiDevices();

			_openListener.DeviceOpened += HandleDeviceOpened;
		}

		public override void ConnectToDevices()
		{
			MidiManager m = (MidiManager)Application.Context.GetSystemService(Context.MidiService);
			MidiDeviceInfo[] infos = m.GetDevices();
			// Only the first device the system lists is opened; with none attached nothing
			// happens.
			if (infos.Count() > 0)
			{
				m.OpenDevice(infos[0], _openListener, null);
			}
		}

		public override void DisconnectDevices()
		{
			_outputPort?.Disconnect(_noteReceiver);
			_outputPort?.Close();
			_outputPort = null;
			_device?.Close();
			_device = null;
		}

		public void HandleDeviceOpened(MidiDevice device)
		{
			if (device == null)
			{
				return;
			}
			_device = device;
			_outputPort = (MidiOutputPort)_device.OpenOutputPort(0);
			_outputPort.Connect(_noteReceiver);
		}
    }

	class OpenListener : Java.Lang.Object, MidiManager.IOnDeviceOpenedListener
    {
		public Action<MidiDevice> DeviceOpened;

		public void OnDeviceOpened(MidiDevice device)
		{
			DeviceOpened?.Invoke(device);
		}
	}

	class NoteReceiver : MidiReceiver
    {
		readonly IMidiMessageNotifier _midiNotifier = SimpleIoc.Default.GetInstance<IMidiMessageNotifier>();
		private DateTime _lastMessageReceivedTimestamp;

        /// <summary>
        /// The timestamp is updated before the check, so every message, kept or dropped, restarts
        /// the 100 ms window; the first message compares against DateTime.MinValue and always
        /// passes.
        /// </summary>
        public override void OnSend(byte[] msg, int offset, int count, long timestamp)
        {
			// Android sends us multiple note up commands when a user releases a footswitch, so filter out commands
			// received within 100ms of an earlier one
			var thisMessageTimestamp = _lastMessageReceivedTimestamp;
			_lastMessageReceivedTimestamp = DateTime.UtcNow;

			if ((_lastMessageReceivedTimestamp - thisMessageTimestamp).TotalMilliseconds < 100)
			{
				return;
			}

			App.Logger().Trace("Received MIDI message");

			_midiNotifier.ProcessMidiMessage(msg, offset);
		}
	}
}
