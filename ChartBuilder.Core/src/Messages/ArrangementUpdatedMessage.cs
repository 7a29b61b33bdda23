/*
 * Reports one change to an arrangement by ID and title, with ChangeType naming the kind of change.
 * RestoreFromCloud defaults to false and, unlike the other properties, stays settable.
 * ArrangementsViewModelToken is a shared object usable as a reference-matched token.
 */
namespace ChartBuilder.Core.Messages
{
    public class ArrangementUpdatedMessage
    {
        public static readonly object ArrangementsViewModelToken = new object();

        public enum ChangeType
        {
            Added,
            Selected,
            Initialized,
            Renamed,
            Removed,
            Reordered,
            SelectedAsOriginalVersion,
        }

        public ArrangementUpdatedMessage(int id, string title, ChangeType change, bool restoreFromCloud = false)
        {
            ID = id;
            Title = title;
            Change = change;
            RestoreFromCloud = restoreFromCloud;
        }

        public int ID { get; }
        public string Title { get; }
        public ChangeType Change { get; }
        public bool RestoreFromCloud { get; set; } = false;
    }
}
