/*
 * Describes a navigation device and its four optional mappings for moving to the previous or next
 * page and the previous or next song. Its ID comes from the DeviceID string's hash. HasMappings
 * reports whether any mapping is set, ClearMappings empties all four, and UpdateFrom copies
 * another device's state onto this instance.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using System;

namespace ChartBuilder.Core.Domain
{
    public class NavigationDevice : IIdentity<int>
    {
        /// <summary>
        /// Computed on every read, so it changes whenever DeviceID changes; a null DeviceID throws
        /// here.
        /// </summary>
        public int ID => DeviceID.GetHashCode();
        public string DeviceID { get; set; }
        public string DeviceName { get; set; }
        public string AppCenterDeviceName { get; set; }
        public DateTime SaveDateTimeStamp { get; set; }

        public string PagePreviousMapping { get; set; }
        public string PageNextMapping { get; set; }
        public string SongPreviousMapping { get; set; }
        public string SongNextMapping { get; set; }

        public NavigationDeviceType Type { get; set; }

        public bool HasMappings => IsMappedToExternalDevice();

        private bool IsMappedToExternalDevice()
        {
            // True when at least one of the four mappings is non-null and non-empty; an empty
            // string counts as unmapped.
            return !string.IsNullOrEmpty(PagePreviousMapping)
                || !string.IsNullOrEmpty(PageNextMapping)
                || !string.IsNullOrEmpty(SongPreviousMapping)
                || !string.IsNullOrEmpty(SongNextMapping);
        }

        public void ClearMappings()
        {
            PagePreviousMapping = null;
            PageNextMapping = null;
            SongPreviousMapping = null;
            SongNextMapping = null;
        }
        /// <summary>
        /// Copies identity, type, timestamp and all four mappings, but not AppCenterDeviceName,
        /// which keeps its current value. A null argument throws on the first line.
        /// </summary>
        public void UpdateFrom(NavigationDevice device)
        {
            DeviceID = device.DeviceID;
            DeviceName = device.DeviceName;
            Type = device.Type;
            SaveDateTimeStamp = device.SaveDateTimeStamp;
            PagePreviousMapping = device.PagePreviousMapping;
            PageNextMapping = device.PageNextMapping;
            SongPreviousMapping = device.SongPreviousMapping;
            SongNextMapping = device.SongNextMapping;
        }
    }
}
