/*
 * Holds one playback sync device's connection details and its current setlist as bindable
 * properties. Each setter compares the incoming value with its backing field and returns early
 * when they match; otherwise it stores the value and raises PropertyChanged through
 * OnPropertyChanged with that property's name. Listeners therefore get one notification per real
 * change, and none when the same value is assigned again.
 */
using System;
using System.ComponentModel;

namespace ChartBuilder.Core.Services
{
    #region Playback Device Model

    /// <summary>
    /// Represents a playback sync device with setlist information
    /// </summary>
    public class PlaybackDevice : INotifyPropertyChanged
    {
        /// <summary>
        /// Writing these fields directly instead of through the properties raises no
        /// PropertyChanged event.
        /// </summary>
        private string _userName;
        private string _ipAddress;
        private int _port;
        private int _setlistID;
        private int _setlistDemoID;
        private string _setlistName;
        private DateTime? _setlistDate;
        private int _setlistVersion;
        private PlaybackSyncConnectionState _connectionStatus;
        private string _playbackHostDevice;

        public event PropertyChangedEventHandler PropertyChanged;

        public string UserName
        {
            get { return _userName; }
            set
            {
                // The ordinal comparison is case-sensitive, so changing "bob" to "Bob" counts as a
                // change and notifies, while assigning null over null stays silent.
                if (string.Equals(_userName, value, StringComparison.Ordinal))
                    return;
                _userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string IpAddress
        {
            get { return _ipAddress; }
            set
            {
                if (string.Equals(_ipAddress, value, StringComparison.Ordinal))
                    return;
                _ipAddress = value;
                OnPropertyChanged(nameof(IpAddress));
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                // An int field starts at 0, so setting Port to 0 on a new instance raises nothing.
                if (_port == value)
                    return;
                _port = value;
                OnPropertyChanged(nameof(Port));
            }
        }

        public int SetlistID
        {
            get { return _setlistID; }
            set
            {
                // Plain value equality; assigning the same setlist ID again after a reload
                // produces no event.
                if (_setlistID == value)
                    return;
                _setlistID = value;
                OnPropertyChanged(nameof(SetlistID));
            }
        }

        public int SetlistDemoID
        {
            get { return _setlistDemoID; }
            set
            {
                if (_setlistDemoID == value)
                    return;
                _setlistDemoID = value;
                OnPropertyChanged(nameof(SetlistDemoID));
            }
        }

        public string SetlistName
        {
            get { return _setlistName; }
            set
            {
                if (string.Equals(_setlistName, value, StringComparison.Ordinal))
                    return;
                _setlistName = value;
                OnPropertyChanged(nameof(SetlistName));
            }
        }

        public DateTime? SetlistDate
        {
            get { return _setlistDate; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the dates, so
                // clearing an already null date is silent while going from a date to null
                // notifies.
                if (Nullable.Equals(_setlistDate, value))
                    return;
                _setlistDate = value;
                OnPropertyChanged(nameof(SetlistDate));
            }
        }

        public int SetlistVersion
        {
            get { return _setlistVersion; }
            set
            {
                if (_setlistVersion == value)
                    return;
                _setlistVersion = value;
                OnPropertyChanged(nameof(SetlistVersion));
            }
        }

        public PlaybackSyncConnectionState ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                // Enum values compare by their underlying number.
                if (_connectionStatus == value)
                    return;
                _connectionStatus = value;
                OnPropertyChanged(nameof(ConnectionStatus));
            }
        }

        public string PlaybackHostDevice
        {
            get { return _playbackHostDevice; }
            set
            {
                // Same ordinal, case-sensitive rule as the other string properties.
                if (string.Equals(_playbackHostDevice, value, StringComparison.Ordinal))
                    return;
                _playbackHostDevice = value;
                OnPropertyChanged(nameof(PlaybackHostDevice));
            }
        }

        /// <summary>
        /// Being protected, this lets subclasses raise notifications for their own properties.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call does nothing when no handler is attached; handlers run
            // synchronously after the field is updated, so reading the property inside a handler
            // returns the new value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    #endregion
}
