/*
 * Setlist variant whose OnCastAsSetlistLite hook marks the produced SetlistLite as having local
 * changes.
 */
namespace ChartBuilder.Core.Domain
{
    public class ModifiedSetlist : Setlist
    {
        protected override void OnCastAsSetlistLite(SetlistLite setlistLite)
        {
            setlistLite.HasLocalChanges = true;
        }
    }
}
