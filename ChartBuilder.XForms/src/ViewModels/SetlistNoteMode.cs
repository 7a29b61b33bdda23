/*
 * Modes for a setlist note. ReadOnly is the first member, so a default-initialized value is
 * ReadOnly.
 */
namespace ChartBuilder.XForms.ViewModels
{
    public enum SetlistNoteMode
    {
        ReadOnly,
        Save,
        Update
    }
}
