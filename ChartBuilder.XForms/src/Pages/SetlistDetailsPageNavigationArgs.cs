/*
 * Carries the options for opening setlist details, a create flag and a source setlist ID, and
 * turns them into a string dictionary keyed by property names.
 */
using System.Collections.Generic;

namespace ChartBuilder.XForms.Pages
{
    public class SetlistDetailsPageNavigationArgs
    {
        public SetlistDetailsPageNavigationArgs(bool createSetlist, int createFromSetlistID = 0)
        {
            CreateSetlist = createSetlist;
            CreateFromSetlistID = createFromSetlistID;
        }
        public bool CreateSetlist { get; }
        public int CreateFromSetlistID { get; set; }

        public Dictionary<string, string> ToNavigationArgs()
        {
            // Keys come from nameof, so renaming a property changes the key. For example, true and
            // 5 give "True" and "5".
            var totalArgs = new Dictionary<string, string>
            {
                { nameof(CreateSetlist), CreateSetlist.ToString() },
                { nameof(CreateFromSetlistID), CreateFromSetlistID.ToString() }
            };

            return totalArgs;
        }
    }


}
