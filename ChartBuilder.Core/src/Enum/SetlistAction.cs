/*
 * Setlist actions: creation from three starting points, or an edit.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum SetlistAction
    {
        CreateFromSetlistList,
        CreateFromAddSongToSetlist,
        CreateFromSetlist,
        Edit
    }
}
