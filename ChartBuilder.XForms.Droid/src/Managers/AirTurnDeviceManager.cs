/*
 * Satisfies the pedal-manager interface without doing any device work: the device list starts
 * empty and is never filled here, and the connect, disconnect and settings calls only write a
 * trace log line.
 */
using System.Collections.Generic;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.XForms.Droid.Managers
{
    public class AirTurnDeviceManager : IAirTurnDeviceManager
    {
        public AirTurnDeviceManager()
        {
            // Set once here so callers reading Devices get an empty list rather than null.
            Devices = new List<NavigationDevice>();
        }

        public List<NavigationDevice> Devices { get; private set; }

        public void ConnectToDevice(NavigationDevice device)
        {
            App.Logger().Trace("THESE ARE NOT THE DEVICES YOU ARE LOOKING FOR!");
        }

        public void DisconnectDevice(NavigationDevice device)
        {
            App.Logger().Trace("THESE ARE NOT THE DEVICES YOU ARE LOOKING FOR!");
        }

        public void ShowSettings()
        {
            App.Logger().Trace("THESE ARE NOT THE DEVICES YOU ARE LOOKING FOR!");
        }
    }
}
