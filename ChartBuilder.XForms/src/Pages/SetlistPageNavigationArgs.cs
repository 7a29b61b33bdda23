/*
 * Carries the parameters for opening a setlist and flattens them into a string dictionary keyed by
 * property name, for use as navigation arguments. All values are fixed at construction except the
 * optional song ID, which stays settable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ChartBuilder.XForms.Pages
{
    public class SetlistPageNavigationArgs
    {
        public SetlistPageNavigationArgs(int setlistID, int version, int? setlistSongID = null, bool syncWithPlayback = false,
            bool forceInitialize = false, bool showDemoSetlist = false, bool autoUpdate = false)
        {
            SetlistID = setlistID;
            Version = version;
            SetlistSongID = setlistSongID;
            SyncWithPlayback = syncWithPlayback;
            ForceInitialize = forceInitialize;
            ShowDemoSetlist = showDemoSetlist;
            AutoUpdate = autoUpdate;
        }

        public int SetlistID { get; }
        public int Version { get; }
        public int? SetlistSongID { get; set; }
        public bool SyncWithPlayback { get; }
        public bool ShowDemoSetlist { get; }
        public bool ForceInitialize { get; }
        public bool AutoUpdate { get; }

        /// <summary>
        /// Numbers use the invariant culture so they format the same on any device, and booleans
        /// become "True" or "False". For example, setlist 42, version 3 and no song give six
        /// entries, with SetlistID "42" and Version "3".
        /// </summary>
        public Dictionary<string, string> ToNavigationArgs()
        {
            var def = new Dictionary<string, string>
            {
                { nameof(SetlistID), SetlistID.ToString(CultureInfo.InvariantCulture) },
                { nameof(Version), Version.ToString(CultureInfo.InvariantCulture) },
                { nameof(SyncWithPlayback), SyncWithPlayback.ToString() },
                { nameof(ForceInitialize), ForceInitialize.ToString() },
                { nameof(ShowDemoSetlist), ShowDemoSetlist.ToString() },
                { nameof(AutoUpdate), AutoUpdate.ToString() },
            };

            // A null song ID leaves this key out entirely rather than storing an empty value.
            if (SetlistSongID != null)
            {
                def.Add(nameof(SetlistSongID), SetlistSongID.Value.ToString(CultureInfo.InvariantCulture));
            }

            return def;
        }
    }
}
