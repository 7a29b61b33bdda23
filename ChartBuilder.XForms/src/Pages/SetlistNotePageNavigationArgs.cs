/*
 * Holds a setlist note mode, setlist ID and force-update flag as read-only values and flattens
 * them into a string dictionary keyed by property name, for use as navigation parameters.
 */
using ChartBuilder.XForms.ViewModels;
using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
    public class SetlistNotePageNavigationArgs
    {
        public SetlistNotePageNavigationArgs(SetlistNoteMode mode, int setlistID, bool shouldForceUpdate = false)
        {
            Mode = mode;
            SetlistID = setlistID;
            ShouldForceUpdate = shouldForceUpdate;
        }

        public SetlistNoteMode Mode { get; }
        public int SetlistID { get; }
        public bool ShouldForceUpdate { get; }

        /// <summary>
        /// Values go through ToString, so the flag becomes "True" or "False" and the receiver must
        /// parse each entry back.
        /// </summary>
        public Dictionary<string, string> ToNavigationArgs() =>
            new Dictionary<string, string>()
            {
                { nameof(SetlistID), SetlistID.ToString() },
                { nameof(Mode), Mode.ToString() },
                { nameof(ShouldForceUpdate), ShouldForceUpdate.ToString() }
            };
    }
}
